/*
 * Routes UI command names to the code that opens windows, flyouts and order tickets, exports grids
 * and audit trails, deletes positions and reads the server clock. One lazily created instance
 * holds a logger and an AutoMapper mapper from Position to PositionDTO. PerformActionCommand and
 * PerformAction pass each CommandInfo through a single switch on its Command string to a private
 * handler. Handlers read values by position from CommandInfo.Args, so every caller must put each
 * value at the index its handler reads. Many handlers first ask PackageManager whether the target
 * window is allowed, then build a view model and hand it to WindowManager or FlyoutManager; order
 * creation and recreation are passed on to OrderManager.
 */
using AutoMapper;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.DataProviders;
using Client.UI.Data;
using Client.UI.Windows;
using Client.UI.Interfaces;
using Client.UI.Services;
using Client.UI.Settings;
using Client.UI.ViewModels;
using Client.UI.ViewModels.Complex;
using Client.UI.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using NLog;
using ReportExporter.Model;
using ReportExporter.ReportModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.Managers
{
    /// <summary>
    /// Singleton: the constructor is private, so the Instance property is the only way to get an
    /// ActionManager, and every command shares the same logger and mapper.
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Backing field for Instance; stays null until the first read of Instance creates the
        /// object.
        /// </summary>
        private static ActionManager actionManager;
        /// <summary>
        /// Auto mapper instance for conversion of data objects - object1 to object2 etc.
        /// </summary>
        private static Mapper mapper { get; set; }

        /// <summary>
        /// Guards only the creation step inside Instance, so two threads reading Instance for the
        /// first time cannot both build an ActionManager.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a second thread that also saw null, while the first held the lock,
        /// from creating another instance.
        /// </summary>
        public static ActionManager Instance
        {
            get
            {
                if (actionManager == null)
                {
                    lock (_lock)
                    {
                        if (actionManager == null)
                        {
                            actionManager = new ActionManager();
                        }
                    }
                }
                return actionManager;
            }
        }

        /// <summary>
        /// Instance of logger object
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Command to invoke an action.
        /// </summary>
        public DelegateCommand<CommandInfo> PerformActionCommand { get; private set; } = new DelegateCommand<CommandInfo>((x) => { Instance.PerformAction(x); });

        /// <summary>
        /// Runs once, through Instance. It also assigns the static mapper, so the mapper only
        /// exists after Instance has been read; DeletePosition relies on this, and it is reached
        /// through Instance.PerformAction.
        /// </summary>
        private ActionManager()
        {
            // Gets the logger by name, so these entries share that named logger's configuration
            // with any other code that asks for the same name.
            _logger = LogManager.GetLogger("ClientUILogger");

            // Only the Position to PositionDTO map is configured; DeletePosition is the only
            // caller here, and mapping any other pair of types would need its own CreateMap call
            // in this block.
            mapper = new Mapper(new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Position, PositionDTO>();
            }));
        }

        /// <summary>
        /// Dispatches one command. A null CommandInfo is ignored. The Command string is matched
        /// exactly and case-sensitively. Several aliases reach the same handler, for example
        /// "OpenOrderTicket", "OpenEquityTicketWindow", "PopulateOE" and "OpenOrderTicketWindow"
        /// all call OpenOE. Exceptions thrown by a handler, such as the ArgumentException from
        /// DeletePosition, are not caught here and reach the caller.
        /// </summary>
        public void PerformAction(CommandInfo commandInfo)
        {
            if (commandInfo == null) return;

            // Logged before dispatch, so an unknown command produces this info entry and then the
            // error entry from the default case.
            _logger.Info("{Class} : {Method}, Perform action command : {commandInfo.Command}.", nameof(ActionManager), nameof(PerformAction), commandInfo.Command);

            switch (commandInfo.Command)
            {
                // Rebuilds a complex ticket in its own window from the message, legs and flags
                // that the caller passes in Args.
                case "DetachOptionOrComplexTicketWindow":
                    DetachComplexOrderTicketWindow(commandInfo);
                    break;
                // Opens an equity, option or complex audit trail window, chosen by the type of the
                // order passed in Args.
                case "PopulateFlyoutOAT":
                    OpenOrderAuditTrail(commandInfo);
                    break;
                case "OpenPlanDetails":
                    OpenPlanDetails(commandInfo);
                    break;
                // The equity and option variants differ only in how they compute the permission
                // flag; both end in FlyOutUpdatePosition.
                case "PopulateFlyoutEquityMP":
                    FlyOutUpdateEquityPosition(commandInfo);
                    break;
                case "PopulateFlyoutOptionMP":
                    FlyOutUpdateOptionPosition(commandInfo);
                    break;
                // Opens the modify-position window in add mode with a new, empty Position.
                case "OpenEquityMPForAdd":
                    OpenModifyEquityPosForAdd(commandInfo);
                    break;
                case "OpenOptionMPForAdd":
                    OpenModifyOptionPosForAdd(commandInfo);
                    break;
                // Both delete commands end in DeletePosition; only the permission test on Args[6]
                // and Args[7] differs.
                case "DeleteEquityPosition":
                    DeleteEquityPosition(commandInfo);
                    break;
                case "DeleteOptionPosition":
                    DeleteOptionPosition(commandInfo);
                    break;
                // "OpenQOE" lets OpenQOE open the window even when no ticket details can be built
                // from Args.
                case "OpenQOE":
                    OpenQOE(commandInfo);
                    break;
                // Both names go through OpenQOE with allowNullCommandDetails set to false, so the
                // quick entry window opens only when OpenTicketCommandDetails can be built from
                // Args.
                case "PopulateQOE":
                case "ModifyQOE":
                    PopulateQOE(commandInfo);
                    break;
                // Shows the quick entry view as a flyout next to a UI element instead of opening a
                // separate window.
                case "PopulateFlyoutQOE":
                case "ModifyFlyoutQOE":
                    FlyoutQOE(commandInfo);
                    break;
                case "PopulateHBSettings":
                    FlyoutHBSettings(commandInfo);
                    break;
                // Like PopulateQOE, these open Level II only when ticket details can be built from
                // Args; "OpenLevel-IIWindow" below opens it even without them.
                case "PopulateL2":
                case "ModifyL2":
                    PopulateLevelII(commandInfo);
                    break;
                case "OpenLevel-IIWindow":
                    OpenLevelII(commandInfo);
                    break;
                case "OpenOrderTicket":
                case "OpenEquityTicketWindow":
                case "PopulateOE":
                case "OpenOrderTicketWindow":
                    OpenOE(commandInfo);
                    break;
                // Modify commands check the order type separately: ModifyOptionOE passes complex
                // orders on to ModifyComplexOE.
                case "ModifyOE":
                    ModifyOE(commandInfo);
                    break;
                case "ModifyOptionOE":
                    ModifyOptionOE(commandInfo);
                    break;
                case "ModifyComplexOE":
                    ModifyComplexOE(commandInfo);
                    break;
                case "OpenOptionTicketWindow":
                    OpenOptionTicket(commandInfo);
                    break;
                // Both window-state commands act on every window WindowManager tracks and ignore
                // the CommandInfo.
                case "MinimizeAll":
                    MinimizeAll();
                    break;
                case "RestoreAll":
                    RestoreAll();
                    break;
                case "PopulateChart":
                case "OpenChartsWindow":
                    OpenChart(commandInfo);
                    break;
                case "OpenMarketWatch":
                case "OpenMarketWatchWindow":
                    OpenMktWatch(commandInfo);
                    break;
                case "OpenTime&Series":
                case "OpenTimeSeriesWindow":
                    OpenTnSWindow(commandInfo);
                    break;
                case "OpenTopPerformingWindow":
                    OpenTopPerforming(commandInfo);
                    break;
                case "OpenPositionWindow":
                case "OpenPositionsWindow":
                case "OpenEquityPositionsWindow":
                    OpenPositionWindow(commandInfo);
                    break;
                case "OpenOptionPositionsWindow":
                    OpenOptionPositionWindow(commandInfo);
                    break;
                case "OpenOrderWindow":
                case "OpenEquityOrdersWindow":
                case "OpenOrdersWindow":
                    OpenBlotter(commandInfo);
                    break;
                case "OpenOptionOrdersWindow":
                case "OpenOrdersOptionTradeWindow":
                    OpenBlotterOptionTrade(commandInfo);
                    break;
                case "OpenHistoricalOrdersWindow":
                    OpenHistoricalOrdersWindow(commandInfo);
                    break;
                case "OpenSettingsWindow":
                case "OpenSettings":
                    OpenSettingsWindow(commandInfo);
                    break;
                case "OpenLocateWindow":
                    OpenLocateWindow(commandInfo);
                    break;
                case "GetServerTime":
                    GetServerTime(commandInfo);
                    break;
                // ExportGrid is also public and can be called directly, without going through this
                // switch.
                case "ExportGrid":
                    ExportGrid(commandInfo);
                    break;
                case "ExportCompleteAuditTrail":
                    ExportCompleteAuditTrail(commandInfo);
                    break;
                case "OpenBuyingPower":
                case "OpenBuyingPowerWindow":
                    OpenBuyingPower(commandInfo);
                    break;
                case "OpenOptionChainWindow":
                case "OpenOptionsMarketWatchWindow":
                    OpenOptionsMarketWatch(commandInfo);
                    break;
                // The option flyout; unlike PopulateFlyoutQOE it has no Modify alias.
                case "PopulateFlyoutOptQOE":
                    FlyOutOptionQOE(commandInfo);
                    break;
                case "OpenOptionQOE":
                    OpenOptionQOE(commandInfo);
                    break;
                case "OpenComplexTicketWindow":
                case "PopulateComplexOrderEntry":
                    // Passing true means that, when Args is empty, the order-creation permission
                    // for the complex ticket decides whether the window opens.
                    OpenComplexOrderTicketWindow(commandInfo, true);
                    break;
                // Opens the complex or option ticket depending on the order in Args[1]; equity
                // orders open nothing on this path.
                case "PopulateOptionOrComplexTicketWindow":
                    OpenOptionComplexTicketWindow(commandInfo);
                    break;
                // Same routing as the line above, except that equity orders fall through to
                // OpenOE.
                case "PopulateOrderFromHistoryWindow":
                    OpenOrderFromHistoryTicketWindow(commandInfo);
                    break;
                // Hot key presses arrive here, with the key type in Args[0] and the gesture in
                // Args[1].
                case "GlobalShortcut":
                    GlobalShortcutKeys(commandInfo);
                    break;
                case "OpenLayoutCustomizationWindow":
                    OpenLayoutCustomizationWindow(commandInfo);
                    break;
                case "OpenPortfolioSummaryWindow":
                    OpenPortfolioSummaryWindow();
                    break;
                // The CommandInfo is forwarded unchanged, so its Args layout is set by
                // OrderManager's handler.
                case "RecreateOrder":
                    OrderManager.Instance.PerformAction(commandInfo);
                    break;
                // Unknown commands are logged and otherwise ignored; no exception is raised.
                default:
                    _logger.Error("{Class} : {Method}, {Command} command is not find.", nameof(ActionManager), nameof(PerformAction), commandInfo.Command);
                    break;
            }
        }

        /// <summary>
        /// Created At : 06-Dec-24
        /// Action When : Open Portfolio Summary window if allowed.
        /// </summary>
        private void OpenPortfolioSummaryWindow()
        {
            // When the package does not allow the window, nothing opens and nothing is logged.
            if (PackageManager.Instance.CheckIsWindowAllowed(nameof(PortfolioSummaryWindow)))
            {
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(PortfolioSummaryWindow));
                _logger.Info("{Class} : {Method}, Opened PortfolioSummary window.", nameof(ActionManager), nameof(OpenPortfolioSummaryWindow));
            }
        }

        /// <summary>
        /// Created At : 23-Dec-2024 
        /// Action : Global Shortcut OE validation.
        /// </summary>
        /// <param name="commandInfo"></param>
        private void GlobalShortcutKeys(CommandInfo commandInfo)
        {
            // With hot keys disabled in settings, every key type returns here and nothing else in
            // the method runs.
            if (!Settings.Instance.ShortcutHotKeysSettings.IsHotKeysEnabled)
                return;

            // Args must hold the key type string at [0] and the gesture at [1]; the two
            // view-specific key types also need their view model at [2].
            string keyType = commandInfo.Args[0].ToString();
            HotKeyGesture hotKeyGesture = commandInfo.Args[1] as HotKeyGesture;

            // QuickEntryView and LevelIIView hand the gesture to the view model in Args[2] and
            // stop; only "GlobalShortcut" goes on to the order handling below, and any other key
            // type does nothing.
            switch (keyType)
            {
                case "QuickEntryView":
                    CustomQuickEntryViewModel quickEntryViewModel = commandInfo.Args[2] as CustomQuickEntryViewModel;

                    quickEntryViewModel.PopulateGlobalShortcutData(hotKeyGesture);
                    return;

                case "LevelIIView":
                    LevelIIViewModel levelIIViewModel = commandInfo.Args[2] as LevelIIViewModel;

                    levelIIViewModel.PopulateGlobalShortcutData(hotKeyGesture);
                    return;

                case "GlobalShortcut":
                    break;

                default:
                    return;
            }

            // The gesture's own mode wins unless it is empty or "Default". Example: gesture Mode
            // "Default" with settings Mode "Load and Go" gives "Load and Go"; gesture Mode "Load"
            // keeps "Load" whatever the settings say.
            var mode = !string.IsNullOrEmpty(hotKeyGesture.Mode) && hotKeyGesture.Mode != "Default" ? hotKeyGesture.Mode : Settings.Instance.ShortcutHotKeysSettings.Mode;
            // In "Load and Go" mode the order is built and validated from the gesture. The ticket
            // window is opened instead only when validation returned text and ShowEquityTicket is
            // set; in every other case SendOrderFromHotKey is reached.
            if (mode == "Load and Go")
            {
                // Receives, by ref, any per-field errors that the validator collects while it
                // fills the message.
                IDictionary<string, dynamic> errors = new ExpandoObject();
                string validationResult;
                BindableOEMessage bindableOEMessage = new BindableOEMessage();
                bindableOEMessage.LoadFromHotKey(hotKeyGesture);
                // The message is loaded from the gesture first, so validation runs on the hot
                // key's values; a non-empty return string means validation reported a problem.
                validationResult = UIHelper.ValidateEquityFieldldsAndFillData(ref errors, BindableOEMessage.properties, bindableOEMessage);
                if(Settings.Instance.ShortcutHotKeysSettings.ShowEquityTicket && !string.IsNullOrEmpty(validationResult))
                {
                    OpenTicketWindowFromHotKey(commandInfo);
                    return;
                }
                SendOrderFromHotKey(bindableOEMessage);
            }
            else
            {
                // Any mode other than "Load and Go" opens the ticket window for the user to review
                // and send.
                OpenTicketWindowFromHotKey(commandInfo);
            }
        }

        /// <summary>
        /// Created: 6th-Jan-25
        /// Description: method to open OE from a hot key
        /// </summary>
        /// <param name="commandInfo">CommandInfo instance containing window to open and window permissions</param>
        private void OpenTicketWindowFromHotKey(CommandInfo commandInfo)
        {
            // Both the window permission and the order-creation permission must be granted; if
            // either is missing, the hot key opens nothing.
            var allowTicket = PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow));
            var allowOrderCreation = PackageManager.Instance.WindowPermissionIsEnable(nameof(TicketWindow), nameof(IPermissionWindowProperties.IsOrderCreationAllowed));

            if (allowOrderCreation && allowTicket)
            {
                // The details are built from the same CommandInfo the hot key delivered, so the
                // ticket starts from the gesture's values.
                var openTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo);
                var ticketWindowViewModel = ViewModelSource.Create(() => new TicketWindowViewModel()
                {
                    OpenTicketCommandDetails = openTicketCommandDetails
                });

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(TicketWindow), ticketWindowViewModel);
            }
        }

        /// <summary>
        /// Created At : 20-Dec-2024 
        /// Action : Load and Go from HotKeys.
        /// </summary>
        /// <param name="bindableOEMessage"></param>
        private void SendOrderFromHotKey(BindableOEMessage bindableOEMessage)
        {
            // Collects the permission flags and stock ticket settings that OrderManager's
            // "CreateOrderFromHotKey" handler expects, and sends the order through that handler
            // instead of a ticket window.
            var allowTicket = PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow));
            var allowLocateRoute = PackageManager.Instance.WindowPermissionIsEnable(nameof(TicketWindow), nameof(IPermissionWindowProperties.IsLocateAllowed));
            var allowOrderCreation = PackageManager.Instance.WindowPermissionIsEnable(nameof(TicketWindow), nameof(IPermissionWindowProperties.IsOrderCreationAllowed));
            var stockTicketSettings = Settings.Instance.StockTicketSettings.TicketSettings;
            // Stays true on this path; it is passed through to OrderManager at Args[2].
            bool isEmailConfirmationPopUp = true;
            // Fractional permission is read with WindowPermissionIsVisible, while the other two
            // flags use WindowPermissionIsEnable.
            bool allowFractionalOrder = PackageManager.Instance.WindowPermissionIsVisible(nameof(TicketWindow), nameof(IPermissionWindowProperties.IsFractionalOrdersAllowed));
            // Only a fractional order without fractional permission triggers the prompt; "No"
            // cancels the send, and "Yes" continues with the quantity truncated on the next line.
            if (!allowFractionalOrder && bindableOEMessage.IsFractional && (MessageResult)new CustomMessageBoxService().ShowMessage("You are not allowed to create Fractional Order. This order will be sent with no fractional part in quantity. Do you want to continue?", "Order Confirmation",
                      MessageButton.YesNo, MessageIcon.Information) == MessageResult.No)
            {
                return;
            }
            // The int cast truncates toward zero, so a quantity of 12.75 is sent as 12; with
            // fractional permission the quantity is left unchanged.
            bindableOEMessage.CompleteQty = allowFractionalOrder ? bindableOEMessage.CompleteQty : (int)bindableOEMessage.CompleteQty;
            CommandInfo cmdInfo = new CommandInfo();
            cmdInfo.Command = "CreateOrderFromHotKey";
            // The order of these values is a contract with OrderManager: message, message box
            // service, email confirmation flag, ticket settings, allowTicket, allowOrderCreation,
            // allowLocateRoute.
            cmdInfo.Args = new object[] { bindableOEMessage, new CustomMessageBoxService(), isEmailConfirmationPopUp, stockTicketSettings, allowTicket, allowOrderCreation, allowLocateRoute};
            OrderManager.Instance.PerformAction(cmdInfo);
        }

        /// <summary>
        /// Created: 12-May-2023
        /// Description: Method to export grid data
        /// </summary>
        /// <param name="commandInfo">CommandInfo object containing export type, ExportService, SaveFileService, MessageBoxService</param>
        public void ExportGrid(CommandInfo commandInfo)
        {
            // Expects Args as [ExportType, IExportService, ISaveFileDialogService,
            // ICustomMessageBoxService]. Any missing or mistyped entry returns silently, without
            // showing the user a message.
            if (commandInfo == null || commandInfo.Args.Length < 4) return;

            ExportType exportType;
            IExportService exportService;
            ISaveFileDialogService saveFileDialogService;
            ICustomMessageBoxService messageBoxService;

            object exp = commandInfo.Args[0];
            if (!(exp is ExportType)) return;
            exportType = (ExportType)exp;

            exportService = commandInfo.Args[1] as IExportService;
            if (exportService == null) return;

            saveFileDialogService = commandInfo.Args[2] as ISaveFileDialogService;
            if (saveFileDialogService == null) return;

            messageBoxService = commandInfo.Args[3] as ICustomMessageBoxService;
            if (messageBoxService == null) return;

            // Only XLSX, CSV and XLS set an extension and filter; any other ExportType leaves the
            // dialog as the caller configured it, and the export is still attempted.
            switch (exportType)
            {
                case ExportType.XLSX:
                    saveFileDialogService.DefaultExt = "xlsx";
                    saveFileDialogService.Filter = "Excel 2007+|*.xlsx";
                    break;
                case ExportType.CSV:
                    saveFileDialogService.DefaultExt = "csv";
                    saveFileDialogService.Filter = "CSV|*.csv";
                    break;
                case ExportType.XLS:
                    saveFileDialogService.DefaultExt = "xls";
                    saveFileDialogService.Filter = "XLS|*.xls";
                    break;
            }

            // A cancelled dialog ends the export with no message.
            if (!saveFileDialogService.ShowDialog()) return;
            string fileName = saveFileDialogService.GetFullFileName();

            try
            {
                // The export runs on the calling thread, so the UI waits until the file is
                // written.
                exportService.ExportTo(exportType, fileName);
            }
            catch (Exception ex)
            {
                // IOExceptions, for example a target file held open elsewhere, show their own
                // message; other exceptions show the inner exception's message, or a fixed
                // fallback text when there is none. The success message is skipped after any
                // failure.
                if (ex is IOException exception)
                    messageBoxService.ShowMessage(exception.Message, "Error", MessageButton.OK, MessageIcon.Error);
                else
                    messageBoxService.ShowMessage(ex.InnerException?.Message?.ToString() ?? "Something went wrong", "Error", MessageButton.OK, MessageIcon.Error);
                return;
            }

            messageBoxService.ShowMessage("File Exported Successfully", "Export finished", MessageButton.OK, MessageIcon.Information);
        }

        /// <summary>
        /// Expects Args as [ExportType, ISaveFileDialogService, ICustomMessageBoxService,
        /// INotificationService, ReportProgressBarModel], with an optional window key string at
        /// [5]. The report is generated on a background task, so this method returns before the
        /// file exists.
        /// </summary>
        private void ExportCompleteAuditTrail(CommandInfo commandInfo)
        {
            if (commandInfo == null) return;

            ExportType exportType;
            ISaveFileDialogService saveFileDialogService;

            object exp = commandInfo.Args[0];
            if (!(exp is ExportType)) return;
            exportType = (ExportType)exp;

            saveFileDialogService = commandInfo.Args[1] as ISaveFileDialogService;
            if (saveFileDialogService == null) return;

            // Entries [2] and [3] are only type-checked; a wrong type ends the method before any
            // dialog opens.
            if (!(commandInfo.Args[2] is ICustomMessageBoxService)) return;

            if (!(commandInfo.Args[3] is INotificationService)) return;
            exp = commandInfo.Args[4];
            if (!(exp is ReportProgressBarModel ProgressbarModel)) return;

            // Check WindowKey. If it is OptionRecords then it should be complex audit trail data.
            QueryType queryType = QueryType.EquityOrderAuditTrail;
            // Without a sixth argument the equity audit trail query is kept.
            if (commandInfo.Args.Length > 5)
            {
                var windowKey = commandInfo.Args[5] as string;
                if (windowKey != null && windowKey == "OptionRecords")
                {
                    queryType = QueryType.ComplexAuditTrail;
                }
            }

            // Only XLSX and PDF configure the dialog; other types keep the caller's settings.
            switch (exportType)
            {
                case ExportType.XLSX:
                    saveFileDialogService.DefaultExt = "xlsx";
                    saveFileDialogService.Filter = "Excel 2007+|*.xlsx";
                    break;
                case ExportType.PDF:
                    saveFileDialogService.DefaultExt = "pdf";
                    saveFileDialogService.Filter = "Pdf Files| *.pdf";
                    break;
            }

            // Open the save file dialog in order to publish the report.
            string fileName = "";
            // Cancelling the dialog leaves the progress bar hidden and sends no query.
            if (saveFileDialogService.ShowDialog())
            {
                fileName = saveFileDialogService.GetFullFileName();

                // The progress bar is switched on here, before the background task starts; the
                // same model is handed to the report model.
                ProgressbarModel.ShowProgressbar = true;
                var timeout = EnvironmentManager.Instance.GetQueryServerTimeout();
                // Both requests use the key "{queryType}_{BoothID}", so the unsubscribe refers to
                // the same query. Example: booth 7 with the equity trail gives
                // "EquityOrderAuditTrail_7". Rows are requested in ascending VersionMaj order.
                var query = QueryGenerator.Instance.GetOneTimeQueryRequest(queryType, false, "", "VersionMaj ASC", $"{queryType}_{StaticData.Instance.BoothID}");
                var unSubQuery = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)query.QueryType, $"{queryType}_{StaticData.Instance.BoothID}");
                if (queryType == QueryType.EquityOrderAuditTrail)
                {
                    // Task.Run is not awaited, so exceptions inside ExportTo are not observed
                    // here; the file name, query and timeout are captured by the lambda.
                    Task.Run(() => OrderAuditTrailReportModel.Instance.ExportTo(fileName, exportType.ToString(), query, unSubQuery, ProgressbarModel, StaticData.Instance.CmbDestinations, timeout));
                }
                else
                {
                    Task.Run(() => ComplexAuditTrailReportModel.Instance.ExportTo(fileName, exportType.ToString(), query, unSubQuery, ProgressbarModel, StaticData.Instance.CmbDestinations, timeout));
                }
            }
        }

        /// <summary>
        /// Created: 31-Aug-24
        /// Description: method to open Locate Dialog
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenLocateWindow(CommandInfo commandInfo)
        {
            // Opens the locate window only when the package allows it; no CommandInfo is needed.
            if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(StockLocateWindow)))
                return;

            var LocateWindowVM = ViewModelSource.Create(() => new StockLocateWindowViewModel());

            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                // A string at Args[0] is copied into the window's order symbol; any other value is
                // ignored and the symbol stays as the view model set it.
                if (commandInfo.Args[0] is string symbol)
                {
                    LocateWindowVM.OrderInfo.Symbol = symbol;
                }
            }


            WindowManager.Instance.ShowWindowOnSeparateThread(nameof(StockLocateWindow), LocateWindowVM, true);
        }

        /// <summary>
        /// Created: 23-Mar-22
        /// Description: method to open Settings
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenSettingsWindow(CommandInfo commandInfo)
        {
            //// Activates Settings Window if already Opened.
            var settingsWindowInfo = WindowManager.Instance.WindowInfoCollection
                .Where(x => x?.WindowKey == nameof(SettingWindow))
                .FirstOrDefault();
            // When the settings window is already open it is only activated, and any tab index in
            // Args is not applied. Activation runs on that window's own dispatcher because windows
            // can live on other threads.
            if (settingsWindowInfo != null)
            {
                settingsWindowInfo.Window?.Dispatcher.Invoke(() => { settingsWindowInfo.Window?.Activate(); });
            }
            else
            {
                // With no existing window, a null CommandInfo opens nothing.
                if (commandInfo != null)
                {
                    SettingWindowViewModel settingWindowViewModel;

                    // A non-empty Args must hold an int at [0] to choose the start tab; any other
                    // type makes the cast throw.
                    if (commandInfo.Args.Length != 0)
                        settingWindowViewModel = ViewModelSource.Create(() => new SettingWindowViewModel()
                        {
                            tabIndex = (int)commandInfo.Args[0]
                        });
                    else
                        settingWindowViewModel = ViewModelSource.Create(() => new SettingWindowViewModel());

                    // Opened with ShowWindow, not ShowWindowOnSeparateThread as most other windows
                    // here are.
                    WindowManager.Instance.ShowWindow(nameof(SettingWindow), settingWindowViewModel, true);
                }
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open marketwatch
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenMktWatch(CommandInfo commandInfo)
        {
            // A null CommandInfo opens nothing; its Args are not read.
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(MktWatchWindow)))
                    return;

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(MktWatchWindow));
            }
        }

        /// <summary>
        /// Created: 21-Mar-2023
        /// Modified: 23-Mar-2023
        /// Description: method to open option market watch
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOptionsMarketWatch(CommandInfo commandInfo)
        {
            // Same pattern as OpenMktWatch: a non-null CommandInfo is required, then the package
            // permission, and Args are not read.
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(OptionsMarketWatchWindow)))
                    return;

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OptionsMarketWatchWindow));
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open TnS window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenTnSWindow(CommandInfo commandInfo)
        {
            // Same pattern as OpenMktWatch, for the time and sales window.
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(TnSWindow)))
                    return;

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(TnSWindow));
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open top performing (ranking) window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenTopPerforming(CommandInfo commandInfo)
        {
            // Opens the ranking window for any non-null CommandInfo, with no PackageManager check.
            if (commandInfo != null)
            {
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(RankingWindow));
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open positions
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenPositionWindow(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(PositionScreen)))
                    return;

                // ShowWindowOnSeparateThread returns the view model; when it is null nothing is
                // configured. The view type and the "Default" query parameter are set after the
                // window has been asked to show.
                var positionScreenViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(nameof(PositionScreen));
                if (positionScreenViewModel == null) return;
                (positionScreenViewModel as PositionScreenViewModel).PositionViewType = PositionViewType.PositionWindow;
                (positionScreenViewModel as PositionScreenViewModel).UpdateParamQuery = "Default";
            }
        }

        /// <summary>
        /// Created: 01-May-23
        /// Description: method to open option positions window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOptionPositionWindow(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(OptionPositionWindow)))
                    return;

                // Only the "Default" query parameter is set here; unlike the equity positions
                // window there is no view type to choose.
                var optionPositionScreenViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OptionPositionWindow));
                if (optionPositionScreenViewModel == null) return;
                (optionPositionScreenViewModel as OptionPositionWindowViewModel).UpdateParamQuery = "Default";
            }
        }

        /// <summary>
        /// Created: 09-Aug-22
        /// Onboarded: 10-Aug-22
        /// Description: method to open blotter
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenBlotter(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(BlotterWindow)))
                    return;

                // Marks the shared blotter view model as the order blotter and applies the
                // "Default" query parameter once the window is shown.
                var blotterWindowViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(nameof(BlotterWindow));
                if (blotterWindowViewModel == null) return;
                (blotterWindowViewModel as BlotterWindowViewModel).BlotterType = BlotterViewType.OrderBlotter;
                (blotterWindowViewModel as BlotterWindowViewModel).UpdateParamQuery = "Default";
            }
        }

        /// <summary>
        /// Created: 03-May-23
        /// Onboarded: 03-May-23
        /// Description: method to open option blotter
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenBlotterOptionTrade(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(BlotterOptionTradeWindow)))
                    return;

                // Same flow as OpenBlotter, but the option trade blotter view model gets the
                // option order blotter type.
                var blotterWindowViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(nameof(BlotterOptionTradeWindow));
                if (blotterWindowViewModel == null) return;
                (blotterWindowViewModel as BlotterOptionTradeWindowViewModel).UpdateParamQuery = "Default";
                (blotterWindowViewModel as BlotterOptionTradeWindowViewModel).BlotterType = BlotterViewType.OptionOrderBlotter;
            }
        }

        /// <summary>
        /// Created: 25-Feb-24
        /// Onboarded: 25-Feb-24
        /// Description: method to open Historical orders.
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenHistoricalOrdersWindow(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(HistoricalOrdersWindow)))
                    return;

                // A null view model skips the log entry; the window has no further setup.
                var historicalOrderWindowViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(nameof(HistoricalOrdersWindow));
                if (historicalOrderWindowViewModel == null) return;
                _logger.Info("{Class} : {Method}, Opened Historical Orders Window.", nameof(MainbarViewModel), nameof(HistoricalOrdersWindow));
            }
        }

        /// <summary>
        /// Created: 18-Jul-2024
        /// Modified: 06-Aug-2024
        /// Description: method to open buying power window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenBuyingPower(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(BuyingPowerWindow)))
                    return;

                // Same pattern as OpenMktWatch, for the buying power window.
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(BuyingPowerWindow));
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open charts
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenChart(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(ChartWindow)))
                    return;

                // Stays empty when Args is empty or [0] is not a string, so the chart is asked to
                // load an empty symbol.
                string Symbol = "";
                if (commandInfo.Args.Length != 0)
                {
                    if (commandInfo.Args[0] is string symbol)
                    {
                        Symbol = symbol;
                    }
                }

                // Runs on the application's UI dispatcher. The callback loads the symbol into the
                // chart window after ShowWindow opens it, and needToActivateIfAlreadyOpened asks
                // WindowManager to bring an open chart forward.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Action<Window> afterWindowOpen = (Window chart) =>
                    {
                        (chart as ChartWindow)?.LoadSymbol(Symbol);
                    };
                    WindowManager.Instance.ShowWindow(afterWindowOpen, nameof(ChartWindow), needToActivateIfAlreadyOpened: true);
                });
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to minimize all the windows
        /// </summary>
        public void MinimizeAll()
        {
            // Iterates a ToList copy, so windows added or removed while minimizing do not break
            // the loop; each window's state is changed on its own dispatcher.
            if (WindowManager.Instance.WindowInfoCollection?.Any() == true)
            {
                foreach (var winInfo in WindowManager.Instance.WindowInfoCollection.ToList())
                {
                    if (winInfo?.Window != null)
                    {
                        winInfo.Window.Dispatcher.Invoke(() => winInfo.Window.WindowState = WindowState.Minimized);
                    }
                }
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to restore all the windows
        /// </summary>
        public void RestoreAll()
        {
            if (WindowManager.Instance.WindowInfoCollection?.Any() == true)
            {
                // Walks a copy of the collection in reverse and activates each window, so the
                // window earliest in the collection is activated last. Only minimized windows are
                // set back to Normal; maximized ones keep their state.
                foreach (var winInfo in WindowManager.Instance.WindowInfoCollection.ToList().AsEnumerable().Reverse())
                {
                    if (winInfo?.Window != null)
                    {
                        winInfo.Window.Dispatcher.Invoke(() =>
                        {
                            if (winInfo.Window.WindowState == WindowState.Minimized)
                            {
                                winInfo.Window.WindowState = WindowState.Normal;
                            }
                            winInfo.Window.Activate();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Thin wrapper over UIHelper.GetPositionSummary; DeletePosition passes isDel true to build
        /// the text shown in the delete confirmation.
        /// </summary>
        private string GetPositionSummary(Position position, object setting, bool IsModify, bool isDel = false)
        {
            string modifySummary = UIHelper.GetPositionSummary(position, setting, IsModify, isDel);

            return modifySummary;
        }

        /// <summary>
        /// Modified: 03-May-23
        /// Description: method to delete a equity position
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void DeleteEquityPosition(CommandInfo commandInfo)
        {
            // Check if the Options Trade flag allows the delete operation
            bool IsAllow = true;
            // Only the "DeletePosition" command name applies the flags: delete is allowed when
            // Args[6] is true and Args[7] is false. Example: Args[6] true and Args[7] true blocks
            // the delete. Other names, or a non-string Args[0], leave it allowed.
            if (commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    IsAllow = (commandName == nameof(StaticData.DeletePosition)) ? (bool)commandInfo.Args[6] && !(bool)commandInfo.Args[7] : IsAllow;
                }
            }
            DeletePosition(IsAllow, commandInfo);
        }

        /// <summary>
        /// Created: 03-May-23
        /// Description: method to delete an option position
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void DeleteOptionPosition(CommandInfo commandInfo)
        {
            // Check if the Options Trade flag allows the delete operation
            bool IsAllow = true;
            // The option variant tests only Args[6]; the Args[7] test used by the equity variant
            // is not applied here.
            if (commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    IsAllow = (commandName == nameof(StaticData.DeletePosition)) ? (bool)commandInfo.Args[6] : IsAllow;
                }
            }
            DeletePosition(IsAllow, commandInfo);
        }
        /// <summary>
        /// Expects Args[1] PositionWithMKTDataObject, Args[3] an optional bool for the confirmation
        /// prompt, Args[4] the message box service and Args[5] the setting used for the summary.
        /// When not allowed, nothing happens; when allowed with fewer than five args, it throws
        /// ArgumentException.
        /// </summary>
        private void DeletePosition(bool IsAllow, CommandInfo commandInfo)
        {
            if (IsAllow)
            {
                if(commandInfo.Args.Length >= 5)
                {
                    PositionWithMKTDataObject selectedPosition = commandInfo.Args[1] as PositionWithMKTDataObject;
                    if (selectedPosition == null) return;
                    
                    ICustomMessageBoxService messageBoxService = commandInfo.Args[4] as ICustomMessageBoxService;
                    if (messageBoxService == null) return;
                    
                    bool showMessage = true;
                    object args2 = commandInfo.Args[3];
                    // A bool at Args[3] decides whether the prompt is shown; any other value keeps
                    // the prompt.
                    if (args2 is bool isFromOdrBlotter)
                        showMessage = isFromOdrBlotter;

                    var position_setting = commandInfo.Args[5];
                    var modifySummary = GetPositionSummary(selectedPosition.Position, position_setting, false, isDel: true);

                    // Short-circuits: with the prompt off the delete is sent at once, otherwise
                    // only a Yes answer sends it.
                    if (!showMessage || (MessageResult)messageBoxService.ShowMessage(modifySummary, "Delete Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                    {
                        var requestedPos = selectedPosition.Position;
                        // UpdatePosition takes the position by ref and can replace it, so the user
                        // description and Delete operation are set on the result afterwards.
                        UIHelper.UpdatePosition(ref requestedPos);

                        requestedPos.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;
                        requestedPos.PositionOperation = (int)PositionOperation.Delete;

                        // Preparing a request package
                        List<PositionDTO> ODTOs = new List<PositionDTO>();
                        ODTOs.Add(mapper.Map<PositionDTO>(requestedPos));

                        // The request targets the "Positions" cache and is keyed by the position
                        // ID, with a single mapped DTO as data.
                        QueryRequestDTO request = new QueryRequestDTO()
                        {
                            Cache = "Positions",
                            JWTToken = StaticData.Instance.JWTToken,
                            Key = requestedPos.ID,
                            RequestType = (int)PackageRequestType.PositionDeletion,
                            Data = RequestData.Create(ODTOs),
                        };

                        // The call is synchronous. An empty reply is treated as nothing to report;
                        // only an error reply type reaches the user, and a successful delete shows
                        // no message.
                        object result = Client.Providers.Utilities.Helper.SendDatatoServiceProvider("PositionService", request);
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            var serverResponse = UIHelper.ProcessServerResponse(result.ToString());
                            if (serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                            {
                                messageBoxService.ShowMessage(serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
                            }
                        }
                    }
                }
                else throw new ArgumentException("Less Command Argument received.");
            }
        }

        /// <summary>
        /// Asks whether to acquire a locate and, on Yes, calls OpenLocateWindow directly with the
        /// symbol, skipping PerformAction.
        /// </summary>
        private void ShowLocatePopup(ICustomMessageBoxService messageBoxService, string result, string symbol)
        {
            if ((MessageResult)messageBoxService.ShowMessage(result + " Do you want to acquire locate?", "Locate Information", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
            {
                CommandInfo cmdInfo = new CommandInfo();
                cmdInfo.Args = new object[] { symbol };
                cmdInfo.Command = "OpenLocateWindow";
                OpenLocateWindow(cmdInfo);
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open quick entry window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenQOE(CommandInfo commandInfo, bool allowNullCommandDetails = true)
        {
            // Expects up to eight args: exactly eight with [7] true marks a complex order, and
            // nothing opens. [5] firm list with [6] firm name filters accounts, and [4] bool false
            // blocks opening.
            if(commandInfo != null)
            {
                // Check if the IsComplex flag is true, if yes, do not open the Equity Quick Entry
                if (commandInfo.Args.Length == 8)
                {
                    if (commandInfo.Args[7] is bool IsComplex)
                    {
                        if (IsComplex)
                        {
                            return;
                        }
                    }
                }

                List<String> FirmAccount = null;
                string FilteredFirm = null;
                // Both the list at [5] and the string at [6] must match their types; otherwise
                // both stay null and no firm filter is passed.
                if (commandInfo.Args.Length >= 7 && commandInfo.Args[5] is List<string> && commandInfo.Args[6] is string)
                {
                    FirmAccount = commandInfo.Args[5] as List<string>;
                    FilteredFirm = commandInfo.Args[6] as string;
                }
                bool isConfirmationMessageboxAllowed = true;
                if(commandInfo.Args.Length >= 5 && commandInfo.Args[4] is bool)
                {
                    isConfirmationMessageboxAllowed = (bool)commandInfo.Args[4];
                }
                // A bool false at Args[4] stops the window just as a missing package permission
                // does.
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow)) || !isConfirmationMessageboxAllowed)
                    return;

                var openTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo);
                // From OpenQOE, allowNullCommandDetails is true and the window opens even when no
                // details can be built; from PopulateQOE it is false and null details open
                // nothing.
                if(allowNullCommandDetails || openTicketCommandDetails != null)
                {
                    var ticketWindowViewModel = ViewModelSource.Create(() => new QuickEntryWindowViewModel()
                    {
                        OpenTicketCommandDetails = openTicketCommandDetails,
                        FirmAccount = FirmAccount,
                        FilteredFirm = FilteredFirm
                    });

                    WindowManager.Instance.ShowWindowOnSeparateThread(nameof(QuickEntryWindow), ticketWindowViewModel, true, false, true);
                }
            }
        }

        /// <summary> 
        /// Created: 20-Jul-21
        /// Description: method to populate and open quick entry window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void PopulateQOE(CommandInfo commandInfo)
        {
            // Delegates with allowNullCommandDetails false, so this path needs ticket details that
            // can be built from Args.
            OpenQOE(commandInfo, false);
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to populate quick entry window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void FlyoutQOE(CommandInfo commandInfo)
        {
            // The view model is built before the argument checks; the flyout is shown only with at
            // least five args, a UIElement at [3] and a FlyoutViewModel at [4]. There is no
            // package permission check on this path.
            if (commandInfo != null)
            {
                var ticketWindowViewModel = ViewModelSource.Create(() => new QuickEntryWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });

                if(commandInfo.Args.Length >= 5)
                {
                    bool isConfirmationMessageboxAllowed = true;
                    // A bool at [5] sets whether the ticket asks for confirmation; when absent it
                    // stays true.
                    if (commandInfo.Args.Length >= 6 && commandInfo.Args[5] is bool)
                    {
                        isConfirmationMessageboxAllowed = (bool)commandInfo.Args[5];
                    }
                    if (commandInfo.Args.Length >= 7)
                    {
                        //// User will not go to search mode if it is opened from level 2 or order window
                        if (commandInfo.Args[6] is WindowSourceType sourceType)
                        {
                            ticketWindowViewModel.SourceType = sourceType;
                        }
                    }
                    ticketWindowViewModel.IsConfirmationMessageboxAllowed = isConfirmationMessageboxAllowed;

                    // The UIElement is the anchor the flyout is shown against; without it the
                    // built view model is dropped.
                    UIElement source = commandInfo.Args[3] as UIElement;
                    if (source == null) return;

                    FlyoutViewModel flyoutVM = commandInfo.Args[4] as FlyoutViewModel;
                    if (flyoutVM == null) return;

                    FlyoutManager.Instance.ShowFlyout(nameof(CustomQuickEntryView), source, flyoutVM, ticketWindowViewModel);
                }
            }
        }

        /// <summary>
        /// Created: 31-Oct-22
        /// Description: method to populate quick entry Option window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void FlyOutOptionQOE(CommandInfo commandInfo)
        {
            // Same checks and layout as FlyoutQOE, but builds an OptionTicketViewModel and shows
            // the option quick entry view.
            if (commandInfo != null)
            {
                var optionTicketViewModel = ViewModelSource.Create(() => new OptionTicketViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });
                if (commandInfo.Args.Length >= 5)
                {
                    bool isConfirmationMessageboxAllowed = true;
                    if (commandInfo.Args.Length >= 6 && commandInfo.Args[5] is bool)
                    {
                        isConfirmationMessageboxAllowed = (bool)commandInfo.Args[5];
                    }
                    optionTicketViewModel.IsConfirmationMessageboxAllowed = isConfirmationMessageboxAllowed;

                    if (commandInfo.Args.Length >= 7)
                    {
                        //// User will not go to search mode if it is opened from level 2 or order window
                        if (commandInfo.Args[6] is WindowSourceType sourceType)
                        {
                            optionTicketViewModel.SourceType = sourceType;
                        }
                    }

                    UIElement source = commandInfo.Args[3] as UIElement;
                    if (source == null) return;

                    FlyoutViewModel flyoutVM = commandInfo.Args[4] as FlyoutViewModel;
                    if (flyoutVM == null) return;

                    FlyoutManager.Instance.ShowFlyout(nameof(OptionQuickEntryView), source, flyoutVM, optionTicketViewModel);
                }
            }
        }

        /// <summary>
        /// Uses a different layout from OpenQOE: [6] bool gates opening, [4] firm list with [5]
        /// firm name filters, and [3] bool becomes the ticket's confirmation flag. At least four
        /// args and non-null ticket details are needed to open the window.
        /// </summary>
        private void OpenOptionQOE(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                bool isConfirmationMessageboxAllowed = true;
                if (commandInfo.Args.Length >= 7 && commandInfo.Args[6] is bool)
                {
                    isConfirmationMessageboxAllowed = (bool)commandInfo.Args[6];
                }
                List<String> FirmAccount = null;
                string FilteredFirm = null;
                if (commandInfo.Args.Length >= 6 && commandInfo.Args[4] is List<string> && commandInfo.Args[5] is string)
                {
                    FirmAccount = commandInfo.Args[4] as List<string>;
                    FilteredFirm = commandInfo.Args[5] as string;
                }
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(OptionTicketWindow)) || !isConfirmationMessageboxAllowed)
                    return;

                if (commandInfo.Args.Length >= 4)
                {
                    bool isTicketConfirmationAllowed = true;
                    // A non-bool at Args[3] leaves confirmation on.
                    if (commandInfo.Args[3] is bool)
                    {
                        isTicketConfirmationAllowed = (bool)commandInfo.Args[3];
                    }
                    var openTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo);
                    if (openTicketCommandDetails != null)
                    {
                        var optionTicketWindowViewModel = ViewModelSource.Create(() => new OptionTicketWindowViewModel()
                        {
                            OpenTicketCommandDetails = openTicketCommandDetails,
                            IsConfirmationMessageboxAllowed = isTicketConfirmationAllowed,
                            FirmAccount = FirmAccount,
                            FilteredFirm = FilteredFirm
                        });
                        WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OptionTicketWindow), optionTicketWindowViewModel, true, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to modify position of an equity
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void FlyOutUpdateEquityPosition(CommandInfo commandInfo)
        {
            // For "UpdatePosition", the window fallback is allowed only when Args[4] is true and
            // Args[5] is false. Nothing is shown at all unless Args[0] is a string.
            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                bool IsAllow = true;
                // Check if the Options Trade flag allows the update operation else open only modify for the equity
                if (commandInfo.Args[0] is string commandName)
                {
                    // IsAllow gates only the window fallback in FlyOutUpdatePosition; a flyout is
                    // still shown when its anchor and view model are supplied.
                    IsAllow = (commandName == nameof(StaticData.UpdatePosition)) ? (bool)commandInfo.Args[4] && !(bool)commandInfo.Args[5] : IsAllow;
                    FlyOutUpdatePosition(IsAllow, commandInfo);
                }
            }

        }

        /// <summary>
        /// Created: 03-May-23
        /// Description: method to modify position of an Option trade
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void FlyOutUpdateOptionPosition(CommandInfo commandInfo)
        {
            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                bool IsAllow = true;
                // Check if the Options Trade flag allows the update operation else open only modify for the equity
                if (commandInfo.Args[0] is string commandName)
                {
                    // The option variant tests only Args[4].
                    IsAllow = (commandName == nameof(StaticData.UpdatePosition)) ? (bool)commandInfo.Args[4] : IsAllow;
                    FlyOutUpdatePosition(IsAllow, commandInfo);
                }
            }

        }

        /// <summary>
        /// Expects Args[2] PositionWithMKTDataObject, Args[3] an optional UIElement anchor, Args[4]
        /// a FlyoutViewModel and Args[6] an optional portfolio-summary flag. The flyout is
        /// preferred; the window opens only when no flyout could be shown and IsAllow is true.
        /// </summary>
        private void FlyOutUpdatePosition(bool IsAllow, CommandInfo commandInfo)
        {
            var isOpenedFromPortfolioSummary = false;
            // Args[6] is read only when it exists; a non-bool leaves the flag false.
            if (commandInfo.Args.Length > 6)
            {
                object args2 = commandInfo.Args[6];
                if (args2 is bool isFromOdrBlotter)
                    isOpenedFromPortfolioSummary = isFromOdrBlotter;
            }

            if (commandInfo.Args.Length >= 4 && commandInfo.Args[2] != null)
            {
                var selectedPosition = commandInfo.Args[2] as PositionWithMKTDataObject;
                if (selectedPosition == null) return;

                UIElement source = commandInfo.Args[3] as UIElement;
                if (source != null)
                {
                    FlyoutViewModel flyoutVM = commandInfo.Args[4] as FlyoutViewModel;
                    if (flyoutVM != null)
                    {
                        // Returning here keeps the modify window from opening as well as the
                        // flyout.
                        FlyoutManager.Instance.ShowFlyout(nameof(ModifyPositionView), source, flyoutVM, CreateModifyPositionWindow(true, selectedPosition.Position, isOpenedFromPortfolioSummary));
                        return;
                    }
                }

                if (IsAllow)
                {
                    // Reached when the anchor or flyout view model is missing; both paths open in
                    // modify mode with the selected position.
                    WindowManager.Instance.ShowWindowOnSeparateThread(nameof(ModifyPositionWindow), CreateModifyPositionWindow(true, selectedPosition.Position, isOpenedFromPortfolioSummary), true);
                }
            }
        }

        /// <summary>
        /// Created: 09-Aug-22
        /// Onboarded: 10-Aug-22
        /// Description: method to open modify position window
        /// </summary>
        private void OpenModifyEquityPosForAdd(CommandInfo commandInfo)
        {
            // Expects [2] firm list, [3] firm name, and for "AddPosition" the flags [4] true and
            // [5] false. A bool at [6] marks a portfolio-summary caller; then the firm filter is
            // not passed to the window.
            if (commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    var FirmAccount = commandInfo.Args[2] as List<string>;
                    var FilteredFirm = commandInfo.Args[3] as string;
                    bool IsAllow = true;
                    // Check if the Options Trade flag allows the add operation
                    IsAllow = (commandName == nameof(StaticData.AddPosition)) ? (bool)commandInfo.Args[4] && !(bool)commandInfo.Args[5] : IsAllow;
                    if (commandInfo.Args.Length > 6 && commandInfo.Args[6] is bool isOpenedFromPortfolioSummary)
                        OpenModifyPosForAdd(IsAllow, isOpenedFromPortfolioSummary: isOpenedFromPortfolioSummary);
                    else
                        OpenModifyPosForAdd(IsAllow, FirmAccount: FirmAccount, FilteredFirm: FilteredFirm);
                }
            }
        }

        /// <summary>
        /// Created: 03-May-23
        /// Description: method to open modify Option position window
        /// </summary>
        private void OpenModifyOptionPosForAdd(CommandInfo commandInfo)
        {
            // Option variant: only [4] is tested, the portfolio-summary flag moves to [5], and
            // IsOptionTrade is passed as true.
            if (commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    var FirmAccount = commandInfo.Args[2] as List<string>;
                    var FilteredFirm = commandInfo.Args[3] as string;
                    bool IsAllow = true;
                    // Check if the Options Trade flag allows the add operation
                    IsAllow = (commandName == nameof(StaticData.AddPosition)) ? (bool)commandInfo.Args[4] : IsAllow;
                    if (commandInfo.Args.Length > 5 && commandInfo.Args[5] is bool isOpenedFromPortfolioSummary)
                        OpenModifyPosForAdd(IsAllow, true, isOpenedFromPortfolioSummary: isOpenedFromPortfolioSummary);
                    else
                        OpenModifyPosForAdd(IsAllow, true, FirmAccount: FirmAccount, FilteredFirm: FilteredFirm);
                }
            }
        }

        /// <summary>
        /// Builds a new, empty Position whose only preset value is IsOptionTrade, and opens the
        /// modify window in add mode (isModify false). Nothing opens when IsAllow is false.
        /// </summary>
        private void OpenModifyPosForAdd(bool IsAllow, bool IsOptionTrade = false, bool isOpenedFromPortfolioSummary = false, List<string> FirmAccount = null, string FilteredFirm = null)
        {
            if (IsAllow)
            {
                var position = new Position();
                position.IsOptionTrade = IsOptionTrade;

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(ModifyPositionWindow), CreateModifyPositionWindow(false, position, isOpenedFromPortfolioSummary, FirmAccount, FilteredFirm), true);
            }
        }

        /// <summary>
        /// Createed: 20-Jul-21
        /// Description: method to create modify position window
        /// </summary>
        private object CreateModifyPositionWindow(bool isModify, Position position, bool isOpenedFromPortfolioSummary = false, List<string> FirmAccount = null, string FilteredFirm = null)
        {
            // Returns the view model as object; callers pass it to WindowManager or FlyoutManager.
            // PositionInfo is set after ViewModelSource.Create has built the view model.
            var modifyPositionWindowViewModel = ViewModelSource.Create(() => new ModifyPositionWindowViewModel()
            {
                IsModify = isModify,
                IsOpenedFromPortfolioSummary = isOpenedFromPortfolioSummary,
                FirmAccount = FirmAccount,
                FilteredFirm = FilteredFirm
            });

            modifyPositionWindowViewModel.PositionInfo = position;

            return modifyPositionWindowViewModel;
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open the HB Settings flyout
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>

        private void FlyoutHBSettings(CommandInfo commandInfo)
        {
            // Reads up to Args[8]: [0] order, [1] flyout view model, [2] anchor, [3] alignment,
            // [4] button command, [5] modify flag, [6] button name, [7] HB settings, [8] linked
            // Level II flag. The direct casts throw when a value has the wrong type.
            if (commandInfo != null && commandInfo.Args.Length >= 6)
            {
                var hBSettingWindowModel = ViewModelSource.Create(() => new HBSettingWindowModel()
                {
                    OrderInfo = (BindableOEMessage)(commandInfo.Args[0]) as BindableOEMessage,
                    Alignment = (L2HBAlignment)(commandInfo.Args[3]),
                    BtnCommand = (ICommand)(commandInfo.Args[4]),
                    IsModify = (bool)commandInfo.Args[5],
                    BtnName = commandInfo.Args[6].ToString(),
                    hBSettings = commandInfo.Args[7] as HBSettings,
                    IsFromLinkedL2 = (bool)commandInfo.Args[8],
                    FlyoutDataContext = commandInfo.Args[1] as FlyoutViewModel
                });

                // The flyout is shown only when [2] is a UIElement and [1] is a FlyoutViewModel;
                // otherwise the view model built above is dropped.
                UIElement source = commandInfo.Args[2] as UIElement;
                if (source != null)
                {
                    FlyoutViewModel flyoutVM = commandInfo.Args[1] as FlyoutViewModel;
                    if (flyoutVM != null)
                    {
                        FlyoutManager.Instance.ShowFlyout(nameof(HBSettingView), source, flyoutVM, hBSettingWindowModel);
                    }
                }
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open equity order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOE(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                // Exactly four args with [3] true marks a complex order, and this equity ticket
                // does not open.
                if (commandInfo.Args.Length == 4 && commandInfo.Args[3] is bool IsComplex)
                {
                    if (IsComplex)
                    {
                        return;
                    }
                }

                // A bool at [2] decides; with no args at all, the order-creation permission
                // decides instead. Example: empty Args and order creation disabled opens nothing.
                // Other layouts leave it true.
                bool isConfirmationMessageboxAllowed = true;
                if (commandInfo.Args.Length >= 3 && commandInfo.Args[2] is bool)
                {
                    isConfirmationMessageboxAllowed = (bool)commandInfo.Args[2];
                }
                else if (commandInfo.Args.Length == 0)
                {
                    isConfirmationMessageboxAllowed = PackageManager.Instance.WindowPermissionIsEnable(nameof(TicketWindow), nameof(IPermissionWindowProperties.IsOrderCreationAllowed));
                }
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow)) || !isConfirmationMessageboxAllowed)
                    return;

                var ticketWindowViewModel = ViewModelSource.Create(() => new TicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(TicketWindow), ticketWindowViewModel, true);
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open option or complex order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOptionComplexTicketWindow(CommandInfo commandInfo)
        {
            // Expects ["Order", Order, optional bool]. A false at [2] stops. Complex orders open
            // the complex ticket, option orders the option ticket, and any other order opens
            // nothing here.
            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    if (commandName == "Order" && commandInfo.Args[1] is Order order)
                    {
                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool allow && !allow)
                                return;
                        }

                        if (order.IsComplexTrade)
                        {
                            OpenComplexOrderTicketWindow(commandInfo, false);
                        }
                        else if (order.IsOptionTrade)
                        {
                            OpenOptionTicket(commandInfo, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open option order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOptionTicket(CommandInfo commandInfo, bool IsOpionTicketWindow = true)
        {
            if (commandInfo != null)
            {
                bool isConfirmationMessageboxAllowed = true;
                // Non-short-circuit & on two bools gives the same result as &&. The order-creation
                // permission is checked only for an empty Args from the direct option ticket
                // command.
                if (commandInfo.Args.Length == 0 & IsOpionTicketWindow)
                {
                    isConfirmationMessageboxAllowed = PackageManager.Instance.WindowPermissionIsEnable(nameof(OptionTicketWindow), nameof(IPermissionWindowProperties.IsOrderCreationAllowed));
                }
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(OptionTicketWindow)) || !isConfirmationMessageboxAllowed)
                    return;

                // An "OptionsMarketData" source with a null second argument opens nothing.
                if (commandInfo.Args.Length >= 2)
                {
                    if (commandInfo.Args[0] is string _commandName)
                    {
                        if (_commandName == "OptionsMarketData")
                        {
                            if (commandInfo.Args[1] == null)
                                return;
                        }
                    }
                }

                var optionTicketWindowViewModel = ViewModelSource.Create(() => new OptionTicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });
                // The ticket's confirmation flag is set only when there are at least three args; a
                // bool at [3] decides and anything else keeps it true.
                if (commandInfo.Args.Length >= 3)
                {
                    bool isConfirmationMessageboxAllowed1 = true;
                    if (commandInfo.Args.Length >= 4 && commandInfo.Args[3] is bool)
                    {
                        isConfirmationMessageboxAllowed1 = (bool)commandInfo.Args[3];
                    }
                    optionTicketWindowViewModel.IsConfirmationMessageboxAllowed = isConfirmationMessageboxAllowed1;
                }

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OptionTicketWindow), optionTicketWindowViewModel, true);
            }
        }

        /// <summary>
        /// Needs exactly seven args: [0] BindableOEMessage, [1] leg list, [2] selected leg, [3] to
        /// [6] bools passed in that order. The window is shown first with a null view model, then
        /// the view model it returns is filled, so the details go into the window's own view model.
        /// </summary>
        private void DetachComplexOrderTicketWindow(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                if (commandInfo.Args.Length == 7)
                {
                    if (!(commandInfo.Args[0] is BindableOEMessage bindableOEMessage)) return;
                    // The order-creation permission is looked up under the name
                    // "ComplexTicketWindow", while the window check uses the ENWindowName value.
                    var allowOrderCreation = PackageManager.Instance.WindowPermissionIsEnable("ComplexTicketWindow", nameof(IPermissionWindowProperties.IsOrderCreationAllowed));
                    if (!PackageManager.Instance.CheckIsWindowAllowed(ENWindowName.ComplexOrderTicketWindow.ToString()) || !allowOrderCreation)
                        return;
                    var complexOrderTicketWindowViewModel = WindowManager.Instance.ShowWindowOnSeparateThread(ENWindowName.ComplexOrderTicketWindow.ToString(), null, true) as ComplexOrderTicketWindowViewModel;
                    if (complexOrderTicketWindowViewModel == null) return;
                    // The direct casts throw when any of Args[1] to Args[6] has another type.
                    complexOrderTicketWindowViewModel.ComplexOrderQuickEntryViewModel.SetComplexTicketDetails(bindableOEMessage, (List<ComplexLegData>)commandInfo.Args[1], (ComplexLegData)commandInfo.Args[2], (bool)commandInfo.Args[3], (bool)commandInfo.Args[4], (bool)commandInfo.Args[5], (bool)commandInfo.Args[6]);
                }
            }
        }

        /// <summary>
        /// Created: 07-Sep-21
        /// Description: method to open complex order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenComplexOrderTicketWindow(CommandInfo commandInfo, bool isComplexTicketWindow = true)
        {
            if (commandInfo != null)
            {
                bool isConfirmationMessageboxAllowed = true;
                // With false, as passed from the order-based routers, the order-creation
                // permission is not checked even for an empty Args.
                if (commandInfo.Args.Length == 0 & isComplexTicketWindow)
                {
                    isConfirmationMessageboxAllowed = PackageManager.Instance.WindowPermissionIsEnable("ComplexTicketWindow", nameof(IPermissionWindowProperties.IsOrderCreationAllowed));
                }
                if (!PackageManager.Instance.CheckIsWindowAllowed(ENWindowName.ComplexOrderTicketWindow.ToString()) || !isConfirmationMessageboxAllowed)
                    return;

                var complexOrderTicketWindowViewModel = ViewModelSource.Create(() => new ComplexOrderTicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });
                // Same confirmation rule as OpenOptionTicket: applied only with three or more
                // args, taken from a bool at [3].
                if (commandInfo.Args.Length >= 3)
                {
                    bool isConfirmationMessageboxAllowed1 = true;
                    if (commandInfo.Args.Length >= 4 && commandInfo.Args[3] is bool)
                    {
                        isConfirmationMessageboxAllowed1 = (bool)commandInfo.Args[3];
                    }
                    complexOrderTicketWindowViewModel.IsConfirmationMessageboxAllowed = isConfirmationMessageboxAllowed1;
                }

                WindowManager.Instance.ShowWindowOnSeparateThread(ENWindowName.ComplexOrderTicketWindow.ToString(), complexOrderTicketWindowViewModel, true);
            }
        }

        /// <summary>
        /// Created: 07-Sep-21
        /// Description: method to open the matching order entry for an order from history
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOrderFromHistoryTicketWindow(CommandInfo commandInfo)
        {
            // Same layout as OpenOptionComplexTicketWindow, but orders that are neither complex
            // nor option trades open the equity ticket through OpenOE with the same CommandInfo.
            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[0] is string commandName)
                {
                    if (commandName == "Order" && commandInfo.Args[1] is Order order)
                    {
                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool allow)
                            {
                                if(!allow)
                                    return;
                            }
                        }

                        if (order.IsComplexTrade)
                        {
                            OpenComplexOrderTicketWindow(commandInfo, false);
                        }
                        else if (order.IsOptionTrade)
                        {
                            OpenOptionTicket(commandInfo, false);
                        }
                        else
                            OpenOE(commandInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Created: 07-Sep-21
        /// Description: method to open modify order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void ModifyOE(CommandInfo commandInfo)
        {
            // A bool false at [5] stops the modify. Exactly five args with [4] true marks a
            // complex order, which stops too.
            if (commandInfo != null)
            {
                if (commandInfo.Args.Length >= 6)
                {
                    bool allowOrder;
                    if (commandInfo.Args[5] is bool)
                    {
                        allowOrder = (bool)commandInfo.Args[5];
                        if (!allowOrder)
                            return;
                    }
                }
                //// Do not proceed for complex orders
                if (commandInfo.Args.Length == 5 && commandInfo.Args[4] is bool IsComplex)
                {
                    if (IsComplex)
                    {
                        return;
                    }
                }
                // With an Order at [1] and a message box at [2], "L" destination orders and
                // fractional orders are refused with a warning. Without the message box service
                // these checks are skipped and the ticket opens.
                if (commandInfo.Args.Length >= 3)
                {
                    if (commandInfo.Args[1] is Order order)
                    {
                        if (commandInfo.Args[2] is ICustomMessageBoxService messageBoxService)
                        {

                            if (!string.IsNullOrEmpty(order.Destination) && order.Destination.Equals("L"))
                            {
                                messageBoxService.ShowMessage("Away Trade order cannot be modified", "Away Trade Order", MessageButton.OK, MessageIcon.Warning);
                                return;
                            }
                            else if (order.IsFractional)
                            {
                                messageBoxService.ShowMessage("Order with fractional quantity cannot be modified", "Fractional Order", MessageButton.OK, MessageIcon.Warning);
                                return;
                            }

                        }
                    }
                }

                var ticketWindowViewModel = ViewModelSource.Create(() => new TicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });

                // The fourth argument true is the only difference from OpenOE's call; it is passed
                // to ShowWindowOnSeparateThread.
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(TicketWindow), ticketWindowViewModel, true, true);
            }
        }

        /// <summary>
        /// Created: 07-Sep-21
        /// Description: method to open modify complex order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void ModifyComplexOE(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                // Only with exactly four args, an Order at [1] with IsEvenComplex, and a message
                // box at [2] is the modify refused; any other input opens the complex ticket.
                if (commandInfo.Args.Length == 4)
                {
                    if (commandInfo.Args[1] is Order order && order.IsEvenComplex)
                    {
                        if (commandInfo.Args[2] is ICustomMessageBoxService messageBoxService)
                        {
                            messageBoxService.ShowMessage("Complex EVN Order cannot be modified", "Complex Order Modification", MessageButton.OK, MessageIcon.Error);
                            return;
                        }
                    }
                }
                var customViewModel = ViewModelSource.Create(() => new ComplexOrderTicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });

                // Shown by nameof(ComplexOrderTicketWindow), while OpenComplexOrderTicketWindow
                // uses the ENWindowName value.
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(ComplexOrderTicketWindow), customViewModel, true, false, true);
            }
        }

        /// <summary>
        /// Created: 21-Mar-2023
        /// Description: method to open modify option order entry
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void ModifyOptionOE(CommandInfo commandInfo)
        {
            // A bool false at [4] stops. Complex orders are handed to ModifyComplexOE with the
            // same CommandInfo, so they pass that method's checks instead of the ones below.
            if (commandInfo != null)
            {
                if (commandInfo.Args.Length >= 5)
                {
                    bool allowOrder;
                    if (commandInfo.Args[4] is bool)
                    {
                        allowOrder = (bool)commandInfo.Args[4];
                        if (!allowOrder)
                            return;
                    }
                }
                if (commandInfo.Args != null && commandInfo.Args.Length > 1)
                {
                    if (commandInfo.Args[1] is Order order1)
                    {
                        if (order1.IsComplexTrade)
                        {
                            ModifyComplexOE(commandInfo);
                            return;
                        }
                    }
                }
                // With exactly four args, a fractional order is refused only when a message box
                // service sits at [2]; otherwise the ticket still opens.
                if (commandInfo.Args.Length == 4)
                {
                    Order order = commandInfo.Args[1] as Order;
                    if (order != null && order.IsFractional)
                    {
                        if (commandInfo.Args[2] is ICustomMessageBoxService messageBoxService)
                        {
                            messageBoxService.ShowMessage("Order with fractional quantity cannot be modified", "Fractional Order", MessageButton.OK, MessageIcon.Error);
                            return;
                        }

                    }
                }
                // An "Order" command with a null order opens nothing.
                if (commandInfo.Args.Length == 4)
                {
                    if (commandInfo.Args[0] is string _commandName)
                    {
                        if (_commandName == "Order")
                        {
                            if (commandInfo.Args[1] == null)
                                return;
                        }
                    }
                }
                var optionTicketWindowViewModel = ViewModelSource.Create(() => new OptionTicketWindowViewModel()
                {
                    OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo)
                });

                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OptionTicketWindow), optionTicketWindowViewModel, true, false, true);
            }
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to populate and open new level 2 window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void PopulateLevelII(CommandInfo commandInfo)
        {
            // Delegates with allowNullCommandDetails false, so Level II opens only when ticket
            // details can be built from Args.
            OpenLevelII(commandInfo, false);
        }

        /// <summary>
        /// Created: 20-Jul-21
        /// Description: method to open open new level 2 window
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenLevelII(CommandInfo commandInfo, bool allowNullCommandDetails = true)
        {
            // With args, three or more and an "L" destination order at [1] shows a warning and
            // stops; nothing is shown, and it still stops, when [2] is not a message box. Exactly
            // five args with [4] true stops for complex orders.
            if (commandInfo != null)
            {
                if(commandInfo.Args.Length != 0)
                {
                    if (commandInfo.Args.Length >= 3)
                    {
                        var order = commandInfo.Args[1] as Order;
                        if (order != null && !string.IsNullOrEmpty(order.Destination) && order.Destination.Equals("L"))
                        {
                            var messageBoxService = commandInfo.Args[2] as ICustomMessageBoxService;
                            if (messageBoxService == null) return;
                            messageBoxService.ShowMessage("Cannot Open Level II window from Away Trade order", "Away Trade Order", MessageButton.OK, MessageIcon.Warning);
                            return;
                        }
                    }
                    if (commandInfo.Args.Length == 5 && commandInfo.Args[4] is bool IsComplex)
                    {
                        if (IsComplex)
                        {
                            return;
                        }
                    }
                    // Exactly four args for a "Position" of type "Unknown" with [3] true stops, as
                    // Args[3] marks an index symbol.
                    if (commandInfo.Args.Length == 4)
                    {
                        if (commandInfo.Args[0] is string _commandName)
                        {
                            if (_commandName == "Position")
                            {
                                if (commandInfo.Args[1] is string _type)
                                {
                                    if (_type == "Unknown" && commandInfo.Args[3] is bool IsIndexSymbol)
                                    {
                                        if (IsIndexSymbol)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (!PackageManager.Instance.CheckIsWindowAllowed(nameof(LevelIIWindow)))
                    return;

                OpenTicketCommandDetails commandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo);
                // Null details still open the window when called directly, but not from
                // PopulateLevelII.
                if(allowNullCommandDetails || commandDetails != null)
                {
                    var levelIIWindowViewModel = ViewModelSource.Create(() => new LevelIIWindowViewModel()
                    {
                        OpenTicketCommandDetails = commandDetails
                    });

                    WindowManager.Instance.ShowWindowOnSeparateThread(nameof(LevelIIWindow), levelIIWindowViewModel, true);
                }
            }
        }

        /// <summary>
        /// Created: 10-Nov-23
        /// Description: method to get server time from sending dummy order
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void GetServerTime(CommandInfo commandInfo)
        {
            // Sends a fixed message to the booth's "OrderExec" endpoint and times the round trip.
            // The result is returned by writing it into commandInfo.Args[0], which the caller
            // reads after PerformAction. Any exception is logged as a warning and the args are
            // left unchanged.
            try
            {
                dynamic orderInfo = new ExpandoObject();
                orderInfo.MessageTag = 10008;
                orderInfo.MsgType = 10008;
                orderInfo.BoothID = StaticData.Instance.BoothID;
                orderInfo.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;
                orderInfo.BoothIdent = 'B';
                orderInfo.TargetLocationID = StaticData.Instance.BoothID;
                orderInfo.HdrBoothID = StaticData.Instance.BoothID;
                orderInfo.ByteOrder = '\x01';

                Stopwatch watch = Stopwatch.StartNew();
                _logger.Info("{Class} : {Method}, Sending Data to Service Provider.", nameof(ActionManager), nameof(GetServerTime));

                dynamic inputData = new ExpandoObject();
                // The endpoint name is the "VtID" value from the booth's entry in CmbBoothList, or
                // "" when that entry is not an ExpandoObject.
                inputData.EndPointName = (StaticData.Instance.CmbBoothList[StaticData.Instance.BoothID] as ExpandoObject)?.GetValueOrDefault("VtID", "");
                inputData.OrderData = orderInfo;

                string serverResponse = Client.Providers.Utilities.Helper.SendDatatoServiceProvider("OrderExec", inputData) as string;
                // Elapsed ticks are read before Stop, so the round trip covers only the send call.
                long elapsedWatchTicks = watch.Elapsed.Ticks;
                watch.Stop();
                _logger.Info("{Class} : {Method}, Parsing Server Response for Time.", nameof(ActionManager), nameof(GetServerTime));

                var responseData = UIHelper.ParseMessage(serverResponse);
                // Both keys must be present; otherwise nothing is written back.
                if (responseData.ContainsKey("60") && responseData.ContainsKey("10327"))
                {
                    // The parse uses the invariant culture, so the text must match the format
                    // exactly; a mismatch throws and ends in the catch below.
                    DateTime transactTime = DateTime.ParseExact(responseData["60"], "yyyyMMdd-HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    // The "10327" value is a whole number of minutes added to the time. Example:
                    // "-300" moves it back five hours.
                    transactTime = transactTime.Add(TimeSpan.FromMinutes(int.Parse(responseData["10327"])));
                    // Half the measured round trip is added. Example: an 80 ms round trip adds 40
                    // ms.
                    DateTime finalTime = transactTime.Add(TimeSpan.FromTicks(elapsedWatchTicks / 2));
                    // A null Args gets a new one-element array; an empty, non-null array is left
                    // as it is and the time is dropped.
                    if (commandInfo.Args == null)
                    {
                        commandInfo.Args = new object[] { finalTime };
                    }
                    else if (commandInfo.Args.Length != 0)
                    {
                        commandInfo.Args[0] = finalTime;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Created: 07-Sep-21
        /// Description: method to open audit trail
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenOrderAuditTrail(CommandInfo commandInfo)
        {
            // Expects Args[1] as a bool for historical orders and Args[2] as the Order. Complex
            // orders get the complex audit trail; others get the order audit trail, with an
            // options title built from OptionDesc for option trades. When these inputs do not
            // match, nothing opens.
            OrderAuditTrailWindowViewModel orderAuditTrailWindowViewModel = null;
            ComplexAuditTrailWindowViewModel complexAuditTrailWindowViewModel = null;
            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[1] is bool isHistorialOrder)
                {
                    // Order to fetch audit trail for
                    Order order = commandInfo.Args[2] as Order;
                    if (order != null)
                    {
                        if (order.IsComplexTrade)
                        {
                            complexAuditTrailWindowViewModel = ViewModelSource.Create(() => new ComplexAuditTrailWindowViewModel());
                            complexAuditTrailWindowViewModel.WindowTitle = $"Complex Order Audit Trail [Order ID-{order.QOrderID}, Symbol-{order.Symbol}]";
                            complexAuditTrailWindowViewModel.OrderforAuditTrail = order;
                            complexAuditTrailWindowViewModel.IsHistorialOrder = isHistorialOrder;
                        }
                        else
                        {
                            // View Model for audit trail window
                            orderAuditTrailWindowViewModel = ViewModelSource.Create(() => new OrderAuditTrailWindowViewModel());

                            orderAuditTrailWindowViewModel.OrderforAuditTrail = order;
                            orderAuditTrailWindowViewModel.IsHistoricalOrder = isHistorialOrder;
                            if (order.IsOptionTrade)
                            {
                                orderAuditTrailWindowViewModel.IsOptionTrade = true;
                                orderAuditTrailWindowViewModel.WindowTitle = $"Options Order Audit Trail [Order ID-{order.QOrderID}, Symbol-{order.OptionDesc}]";
                            }
                            else
                            {
                                orderAuditTrailWindowViewModel.WindowTitle = $"Order Audit Trail [Order ID-{order.QOrderID}, Symbol-{order.Symbol}]";
                            }
                        }
                    }
                }
            }
            // At most one of the two view models is set, so a single window opens.
            if (orderAuditTrailWindowViewModel != null)
            {
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(OrderAuditTrailWindow), orderAuditTrailWindowViewModel);
            }
            else if (complexAuditTrailWindowViewModel != null)
            {
                WindowManager.Instance.ShowWindowOnSeparateThread(nameof(ComplexAuditTrailWindow), complexAuditTrailWindowViewModel);
            }
        }

        /// <summary>
        /// Created: 01-Jan-24
        /// Description: method to open plan details
        /// </summary>
        /// <param name="commandInfo">commandInfo object with command name and command args.</param>
        private void OpenPlanDetails(CommandInfo commandInfo)
        {
            // The window opens whether or not plan details are found in Args[1]. A non-empty plan
            // name goes into the title. Example: plan "Basic" gives "Plan Details [Plan: Basic]";
            // otherwise the title is set to "Plan Details" only when details exist.
            var planDetailsWindowVM = ViewModelSource.Create(() => new PlanDetailsWindowViewModel());
            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Args[1] is FeeAndCommissionModel planDetails)
                {
                    if (!string.IsNullOrEmpty(planDetails.Plan))
                    {
                        planDetailsWindowVM.WindowTitle = $"Plan Details [Plan: " + planDetails.Plan + "]";
                    }
                    else
                    {
                        planDetailsWindowVM.WindowTitle = "Plan Details";
                    }
                    planDetailsWindowVM.PlanDetailsSummary = planDetails;
                }
            }

            WindowManager.Instance.ShowWindowOnSeparateThread(nameof(PlanDetailsWindow), planDetailsWindowVM);
        }

        /// <summary>
        /// Opens only when Args[0] is a Guid, which becomes the view model's UniqueKey; it uses
        /// ShowWindow, not the separate-thread variant.
        /// </summary>
        private void OpenLayoutCustomizationWindow(CommandInfo commandInfo)
        {
            Guid guid;
            if (commandInfo.Args.Length >= 1 && commandInfo.Args[0] is Guid)
            {
                guid = (Guid)commandInfo.Args[0];
                var window = ViewModelSource.Create(() => new LayoutCustomizationWindowViewModel() { UniqueKey = guid });
                WindowManager.Instance.ShowWindow(nameof(LayoutCustomizationWindow), window);
            }
        }
    }
}
