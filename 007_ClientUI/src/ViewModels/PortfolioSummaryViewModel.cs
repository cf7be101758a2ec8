/*
 * Keeps a live grid of portfolio positions with their market data. LoadData opens a streaming
 * query through a data provider and copies the stream's added and removed rows into a ChunkList,
 * which a RealTimeSource wraps for the grid. QueryParameter holds the state of the load cycle. It
 * starts as a keyword string, LoadData turns it into a QueryRequest, and it stays that request so
 * UnSubscribeData can cancel the same query later. Filtering, clearing and state restore each
 * unsubscribe, change the keyword and reload, in that order. Focusing a row fills copy fields that
 * the menu and double-click handlers pack into CommandInfo argument arrays for ActionManager.
 */
using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Extensions;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Xpf.ChunkList;
using DevExpress.Xpf.Grid;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    [GenerateViewModel]
    public partial class PortfolioSummaryViewModel : StateAwareViewModel, IDefaultInputBinding, ISupportParentViewModel
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Holds the row stream of the current query. UnSubscribeData disposes and nulls it before
        /// each reload, so the old stream can no longer add rows.
        /// </summary>
        private IDisposable _gridDataSubscription;
        /// <summary>
        /// Replaced on every LoadData; only Closing disposes it.
        /// </summary>
        private IDisposable _connectionStateSubscription;
        private IDisposable _linkedWindowSubscription;

        public PortfolioSummaryViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Portfolio Summary Window.", nameof(PortfolioSummaryViewModel), nameof(PortfolioSummaryViewModel));
            Name = "PortfolioSummaryViewModel";
            // SourceList is wrapped by Data, so rows the stream callback adds to or removes from
            // SourceList reach the grid. This wiring has to be in place before LoadData
            // subscribes.
            Data = new RealTimeSource();
            SourceList = new ChunkList<PositionWithMKTDataObject>();
            Data.DataSource = SourceList;
            // The permission decides which query the "Default" keyword resolves to in LoadData,
            // and whether SetState restores a saved filter.
            IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("PortfolioSummaryWindow", "AllowPaginationPortfolioSummary");
            _logger.Info("{Class} : {Method}, {AllowPaginationPortfolioSummary} = ", nameof(PortfolioSummaryViewModel), nameof(PortfolioSummaryViewModel), IsPaginationAllow);

            // -1 means that no row is focused yet.
            FocusedRowIndex = -1;
            // Active is static, so this localizer replaces the strings of every DevExpress grid,
            // not only this window's grid.
            DevExpress.Utils.Localization.XtraLocalizer<GridControlStringId>.Active = new GridControlLocalizerEx();
            // CreateSpecificCulture returns a writable culture, so its number format can be
            // changed. Negative pattern 0 puts negative amounts in parentheses. The culture also
            // becomes current for the calling thread, which changes formatting for all other code
            // on that thread.
            CultureInfoCurrency = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            CultureInfoCurrency.NumberFormat.CurrencyNegativePattern = 0;
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfoCurrency;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfoCurrency;
            // Must follow the culture setup, because GenerateCurrencyFormat reads
            // CultureInfoCurrency.
            SetCurrencyFormat();
            // Any property change on the text-format settings, not only CurrencyFormat, rebuilds
            // CurrencyFormat.
            Managers.Settings.Instance.PortfolioSummaryWindowSettings.Textformat.PropertyChanged += TextformatOnPropertyChanged;
            QueryParameter = "Default";

            // QueryParameter is still the "Default" keyword here, so LoadData first builds the
            // request and then subscribes.
            LoadData();
            _logger.Info("{Class} : {Method}, Loaded Portfolio Summary Window.", nameof(PortfolioSummaryViewModel), nameof(PortfolioSummaryViewModel));
        }

        #region Command Handler Part

        [GenerateCommand]
        public void ExecuteOptionCommand(string commandType)
        {
            // SelectedPosType is null when no row is focused, so the command does nothing.
            if (SelectedPosType == null)
                return;
            _logger.Info("{Class} : {Method}, Executing Portfolio Summary command = {Command}", nameof(PortfolioSummaryViewModel), nameof(PortfolioSummaryViewModel), commandType);
            CommandInfo commandInfo = new CommandInfo();
            // Any value other than "Equity" goes to the option branch; UpdateRowCopy sets only
            // "Equity" or "Option".
            if (SelectedPosType.Equals("Equity"))
            {
                switch (commandType)
                {
                    case "_Increase":
                    case "_Decrease":
                    case "_Flatten":
                        commandInfo.Command = "PopulateQOE";
                        // The receiver reads Args by position. The confirmation flag is null when
                        // the window settings are null, and the order-creation permission comes
                        // last.
                        commandInfo.Args = new object[] { "Position", commandType, FocusedRowUnderlyingObjectCopy, Managers.Settings.Instance.PortfolioSummaryWindowSettings?.IsConfirmationMessageBoxAllowed, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "IsOrderCreationAllowed") };
                        break;
                    // Level II has a case only in the equity branch; the option branch has none
                    // for it.
                    case "Open _Level II":
                        commandInfo.Command = "PopulateL2";
                        commandInfo.Args = new object[] { "Position", "Unknown", FocusedRowUnderlyingObjectCopy };
                        break;
                    case "_Add":
                        commandInfo.Command = "OpenEquityMPForAdd";
                        // Adding passes no row object, because the position does not exist yet.
                        commandInfo.Args = new object[] { "AddPosition", "AddNew", null, null, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "AddPosition"), false, true };
                        break;
                    case "_Update":
                        commandInfo.Command = "PopulateFlyoutEquityMP";
                        commandInfo.Args = new object[] { "UpdatePosition", commandType, FocusedRowUnderlyingObjectCopy, "Update", PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "UpdatePosition"), false, true };
                        break;
                    case "_Delete":
                        commandInfo.Command = "DeleteEquityPosition";
                        commandInfo.Args = new object[] { "DeletePosition", FocusedRowUnderlyingObjectCopy, commandType, Managers.Settings.Instance.PortfolioSummaryWindowSettings?.IsConfirmationMessageBoxAllowed, new CustomMessageBoxService(), Managers.Settings.Instance.PortfolioSummaryWindowSettings?.Textformat, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "DeletePosition"), false };
                        break;
                }
            }
            else
            {
                switch (commandType)
                {
                    case "_Increase":
                    case "_Decrease":
                    case "_Flatten":
                        commandInfo.Command = "OpenOptionQOE";
                        // Slots 3 to 5 are placeholders that are filled after construction. The
                        // finished array matches an inline one in the same order.
                        commandInfo.Args = new object[] { "Position", commandType, FocusedRowUnderlyingObjectCopy, null, null, null, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "IsOrderCreationAllowed")};
                        commandInfo.Args[3] = Managers.Settings.Instance.PortfolioSummaryWindowSettings?.IsConfirmationMessageBoxAllowed;
                        break;
                    case "_Add":
                        commandInfo.Command = "OpenOptionMPForAdd";
                        commandInfo.Args = new object[] { "AddPosition", "AddNew", null, null, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "AddPosition"), true };                
                        break;
                    case "_Update":
                        commandInfo.Command = "PopulateFlyoutOptionMP";
                        commandInfo.Args = new object[] { "UpdatePosition", commandType, FocusedRowUnderlyingObjectCopy, "Update", PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "UpdatePosition"), false, true };                
                        break;
                    case "_Delete":
                        commandInfo.Command = "DeleteOptionPosition";
                        // The confirmation flag, the message box service and the text format go
                        // into slots 3, 4 and 5 below. The permission flag stays in slot 6.
                        commandInfo.Args = new object[] { "DeletePosition", FocusedRowUnderlyingObjectCopy, commandType, null, null, null, PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "DeletePosition") };
                        commandInfo.Args[3] = Managers.Settings.Instance.PortfolioSummaryWindowSettings?.IsConfirmationMessageBoxAllowed;
                        commandInfo.Args[4] = new CustomMessageBoxService();
                        commandInfo.Args[5] = Managers.Settings.Instance.PortfolioSummaryWindowSettings?.Textformat;
                        break;
                }
            }          
            ActionManager.Instance.PerformActionCommand.Execute(commandInfo);
            _logger.Info("{Class} : {Method}, Executed Portfolio Summary command = {Command}", nameof(PortfolioSummaryViewModel), nameof(PortfolioSummaryViewModel), commandType);
        }

        /// <summary>
        /// Pulls the focused row's Position, quote and locate summary out of the proxy's property
        /// values. It sets SelectedPosition and SelectedPosType from the Position, then builds the
        /// copies that the commands send.
        /// </summary>
        private void UpdateRowCopy(RealTimeProxyForObject proxy)
        {
            Dictionary<RealTimePropertyDescriptor, object> di = proxy.Content;
            L1QuoteData quoteData = null;
            LocateSummary locateSummary = null;
            foreach (object o in di.Values)
                if (o is Position position)
                {
                    // A Position without an ID is skipped, so it never becomes the selected
                    // position.
                    if (String.IsNullOrEmpty(position.ID))
                        continue;
                    SelectedPosition = position;
                    // An empty OptionDesc marks an equity. For example, OptionDesc "" gives
                    // "Equity", and any text gives "Option".
                    if (String.IsNullOrEmpty(SelectedPosition.OptionDesc))
                        this.SelectedPosType = "Equity";
                    else
                        this.SelectedPosType = "Option";
                }
                else if (o is L1QuoteData data)
                    quoteData = data;
                else if (o is LocateSummary locateSum)
                    locateSummary = locateSum;
            if (SelectedPosition != null || quoteData != null)
            {
                // The combined row copy is replaced only while IsRowFocused is set. The Position
                // clone is taken either way, and it is null when SelectedPosition is null.
                if (IsRowFocused)
                    FocusedRowUnderlyingObjectCopy = new PositionWithMKTDataObject(SelectedPosition, quoteData, locateSummary);
                FocusedPositionRowObjectCopy = new Position();
                FocusedPositionRowObjectCopy = (Position)SelectedPosition?.Clone();
            }
        }

        [GenerateCommand]
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            // A null NewRow means focus left the grid rows, so the copy and the position type are
            // cleared.
            if (e.NewRow != null)
            {
                // Rows served by a RealTimeSource arrive as RealTimeProxyForObject, whose Content
                // maps each property descriptor to its value.
                RealTimeProxyForObject proxy = (RealTimeProxyForObject)e.NewRow;
                IsRowFocused = true;
                UpdateRowCopy(proxy);
                // In WPF ARGB notation, "#00FFFFFF" has alpha 00, which is fully transparent. With
                // that value or no colour, no symbol is sent to linked windows.
                if (!string.IsNullOrEmpty(SelectedColor) && SelectedColor != "#00FFFFFF")
                {
                    dynamic info = new ExpandoObject();
                    info.Symbol = FocusedRowUnderlyingObjectCopy?.Position.Symbol;
                    LinkedWindowManager.Instance.PublishLinkedWindowData(SelectedColor, info);
                }
            }
            else
            {
                FocusedRowUnderlyingObjectCopy = null;
                this.SelectedPosType = null;
            }
        }

        [GenerateCommand]
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            // Only a left double click acts; other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (FocusedRowUnderlyingObjectCopy == null)
                    return;
                CommandInfo commandInfo;
                _logger.Info("{Class} : {Method}, Double click on row.", nameof(PortfolioSummaryViewModel), nameof(RowDoubleClick));
                if (SelectedPosType == "Equity")
                {
                    // The window setting picks one equity action: the order entry, Level II or a
                    // chart. Any other value does nothing.
                    if (Managers.Settings.Instance.PortfolioSummaryWindowSettings?.CommandForEquityDblClick == "PopulateQOE")
                    {
                        commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateQOE";
                        // Besides the row, the args carry the grid cell element under the click,
                        // the flyout context, the confirmation flag and the source window type.
                        commandInfo.Args = new object[] { "Position", string.Empty, FocusedRowUnderlyingObjectCopy, e.Source.GetCellElementByRowHandleAndColumn(e.HitInfo.RowHandle, e.HitInfo.Column), FlyoutDataContext, Managers.Settings.Instance.PortfolioSummaryWindowSettings.IsConfirmationMessageBoxAllowed, WindowSourceType.PortfolioSummary };
                        CommandInfo info = commandInfo;
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(PortfolioSummaryViewModel), nameof(RowDoubleClick), info.Command);
                        ActionManager.Instance.PerformAction(info);
                    }
                    else if (Managers.Settings.Instance.PortfolioSummaryWindowSettings?.CommandForEquityDblClick == "PopulateL2")
                        ExecuteOptionCommand("Open _Level II");
                    else if (Managers.Settings.Instance.PortfolioSummaryWindowSettings?.CommandForEquityDblClick == "PopulateChart"
                        && PackageManager.Instance.CheckIsWindowAllowed("ChartWindow"))
                    {
                        commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateChart";
                        commandInfo.Args = new object[] { FocusedRowUnderlyingObjectCopy?.Position.Symbol };
                        CommandInfo info = commandInfo;
                        ActionManager.Instance.PerformAction(info);
                    }
                }
                else if (Managers.Settings.Instance.PortfolioSummaryWindowSettings?.CommandForOptionDblClick == "OpenOptionQOE")
                {
                    var defaultCustFirm = Managers.Settings.Instance.OptionStockTicketSettings.TicketSettings.DefaultCustFirm?.FirstOrDefault();
                    // Convert.ToInt32 returns 0 for null, so a missing setting gives 0.
                    int defaultCustFirmIntValue = Convert.ToInt32(defaultCustFirm);
                    var defaultCoveredOrUncoved = Managers.Settings.Instance.OptionStockTicketSettings.TicketSettings.DefaultCovUncov?.FirstOrDefault();
                    int defaultCoveredOrUncoveredIntValue = Convert.ToInt32(defaultCoveredOrUncoved);
                    ActionManager actionManager = ActionManager.Instance;
                    commandInfo = new CommandInfo();
                    commandInfo.Command = "PopulateOptionOrComplexTicketWindow";
                    commandInfo.Args = new object[] { "Order", new Order
                    {
                        Symbol = FocusedRowUnderlyingObjectCopy?.Position.Symbol,
                        Account = FocusedRowUnderlyingObjectCopy?.Position.Account,
                        IsOptionTrade = true,
                        PutOrCall = FocusedRowUnderlyingObjectCopy?.Position.PutOrCall ?? 0,
                        StrikePrice = (double)(FocusedRowUnderlyingObjectCopy?.Position.StrikePrice ?? 0),
                        MaturityDay = FocusedRowUnderlyingObjectCopy?.Position.MaturityDay ?? 0,
                        MaturityMonthYearDesc = FocusedRowUnderlyingObjectCopy?.Position.MaturityMonthYearDesc,
                        CustomerOrFirm = defaultCustFirmIntValue != 0 ? defaultCustFirmIntValue : 48,
                        CoveredOrUncovered = defaultCoveredOrUncoveredIntValue
                    }};
                    actionManager.PerformAction(commandInfo);
                }
            }
        }
        #endregion

        #region Currency Format Change Implementation
        /// <summary>
        /// Builds a .NET custom format string with positive and negative sections. With en-US and
        /// "C2": group sizes {3} give "#,###", then "0.00" is appended to give "#,###0.00". The
        /// positive pattern 0 gives "$#,###0.00" and the negative pattern 0 gives "($#,###0.00)",
        /// so the result is "$#,###0.00;($#,###0.00)".
        /// </summary>
        public string GenerateCurrencyFormat(string currencyFormat, System.Globalization.CultureInfo culture)
        {
            string NumberFormat = "#";
            // Each group size adds the separator and that many "#" placeholders. The separator
            // between digit placeholders turns on grouping.
            foreach (int g in culture.NumberFormat.CurrencyGroupSizes)
            {
                NumberFormat += culture.NumberFormat.NumberGroupSeparator;

                for (int i = 0; i < g; i++)
                    NumberFormat += "#";
            }
            // currencyFormat must have at least two characters. Its second character is read as
            // the number of decimals; a non-digit or 0 adds no decimal part.
            if (int.TryParse(currencyFormat[1].ToString(), out int parsedCurrencyFormat) && parsedCurrencyFormat > 0)
            {
                NumberFormat += "0" + culture.NumberFormat.CurrencyDecimalSeparator;
                for (int j = 0; j < parsedCurrencyFormat; j++)
                {
                    NumberFormat += "0";
                }
            }
            string PositiveFormat = GetPositiveFormat(culture.NumberFormat.CurrencyPositivePattern, culture.NumberFormat.CurrencySymbol, NumberFormat);
            string NegativeFormat = GetNegativeFormat(culture.NumberFormat.CurrencyNegativePattern, culture.NumberFormat.NegativeSign, culture.NumberFormat.CurrencySymbol, NumberFormat);
            // In a custom format the second section applies to negative values and prints no
            // automatic minus sign, so any sign comes from the literals placed by
            // GetNegativeFormat.
            return PositiveFormat + ";" + NegativeFormat;
        }
        /// <summary>
        /// The cases follow the order of NumberFormatInfo.CurrencyPositivePattern values 0 to 3,
        /// with "n" as numberFormat. Any other pattern returns null.
        /// </summary>
        public static string GetPositiveFormat(int pattern, string currentSym, string numberFormat)
        {
            string Formats = null;
            switch (pattern)
            {
                case 0:
                    Formats = currentSym + numberFormat;
                    break;
                case 1:
                    Formats = numberFormat + currentSym;
                    break;
                case 2:
                    Formats = currentSym + " " + numberFormat;
                    break;
                case 3:
                    Formats = numberFormat + " " + currentSym;
                    break;
            }

            return Formats;
        }

        /// <summary>
        /// The cases follow the order of NumberFormatInfo.CurrencyNegativePattern values 0 to 15.
        /// Parenthesised patterns carry no sign, and a pattern outside that range returns null.
        /// </summary>
        public static string GetNegativeFormat(int pattern, string negSign, string currentSym, string numberFormat)
        {
            string Formats = null;
            switch (pattern)
            {
                case 0:
                    Formats = "(" + currentSym + numberFormat + ")";
                    break;
                case 1:
                    Formats = negSign + currentSym + numberFormat;
                    break;
                case 2:
                    Formats = currentSym + negSign + numberFormat;
                    break;
                case 3:
                    Formats = currentSym + numberFormat + negSign;
                    break;
                case 4:
                    Formats = "(" + numberFormat + currentSym + ")";
                    break;
                case 5:
                    Formats = negSign + numberFormat + currentSym;
                    break;
                case 6:
                    Formats = numberFormat + negSign + currentSym;
                    break;
                case 7:
                    Formats = numberFormat + currentSym + negSign;
                    break;
                case 8:
                    Formats = negSign + numberFormat + " " + currentSym;
                    break;
                case 9:
                    Formats = negSign + currentSym + " " + numberFormat;
                    break;
                case 10:
                    Formats = numberFormat + " " + currentSym + negSign;
                    break;
                case 11:
                    Formats = currentSym + " " + numberFormat + negSign;
                    break;
                case 12:
                    Formats = currentSym + " " + negSign + numberFormat;
                    break;
                case 13:
                    Formats = numberFormat + negSign + " " + currentSym;
                    break;
                case 14:
                    Formats = "(" + currentSym + " " + numberFormat + ")";
                    break;
                case 15:
                    Formats = "(" + numberFormat + " " + currentSym + ")";
                    break;
            }
            return Formats;
        }

        private void SetCurrencyFormat()
        {
            // Reads the current setting each time, so the handler below picks up edits at once.
            CurrencyFormat = GenerateCurrencyFormat(Managers.Settings.Instance.PortfolioSummaryWindowSettings.Textformat.CurrencyFormat, CultureInfoCurrency);
        }

        private void TextformatOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        { 
            SetCurrencyFormat();
        }
        #endregion

        #region Filter

        /// <summary>
        /// Applies filter to the grid.
        /// </summary>
        [GenerateCommand]
        public void ApplyFilter()
        {
            // Before the first load QueryParameter can be null, and then nothing happens.
            if (QueryParameter != null)
            {
                QueryType queryType = (QueryType)((QueryRequest)QueryParameter).QueryType;
                // With no symbol and no accounts there is nothing to filter by. Under plain
                // pagination the fields are emptied; while a filter query is active it stays in
                // place until ClearFilter runs.
                if (string.IsNullOrEmpty(Symbol) && (Accounts == null || Accounts.Count < 1))
                {
                    if (queryType == QueryType.PaginationPortfolioSummaryPositions)
                        ClearFilter();
                    return;
                }

                string filter = UIHelper.GetFilterQueryForPagination(Symbol, Accounts);
                // The same filter string as the active one skips a needless unsubscribe and
                // reload.
                if (CurrentFilterQuery == filter)
                    return;

                // Must run while QueryParameter still holds the old request, because
                // UnSubscribeData builds the unsubscribe from it. Setting the keyword first would
                // skip that step.
                UnSubscribeData();
                CurrentFilterQuery = filter;
                QueryParameter = "PaginationFilter";
                IsFiltered = true;
                LoadData();
            }
        }

        /// <summary>
        /// Clears the filter applied.
        /// </summary>
        [GenerateCommand]
        public void ClearFilter()
        {
            if (QueryParameter != null)
            {
                // Plain pagination means no filter query is active, so only the input fields are
                // reset and the subscription stays.
                if ((QueryType)((QueryRequest)QueryParameter).QueryType == QueryType.PaginationPortfolioSummaryPositions)
                {
                    ClearFilterFields();
                    return;
                }
                // Unsubscribes the filter query before QueryParameter becomes "Default" again, for
                // the same reason as in ApplyFilter.
                UnSubscribeData();
                ClearFilterFields();
                QueryParameter = "Default";
                IsFiltered = false;
                LoadData();
            }
        }

        private void ClearFilterFields()
        {
            Symbol = "";
            Accounts = null;
            CurrentFilterQuery = "";
        }
        #endregion
        #region Data Load
        /// <summary>
        /// Works in two passes. A keyword string is turned into a QueryRequest, then a recursive
        /// call takes the QueryRequest branch and subscribes. An empty or whitespace string matches
        /// neither branch, so nothing loads.
        /// </summary>
        private void LoadData()
        {
            try
            {
                _logger.Info("{Class} : {Method}, Fetching data from the provider.", nameof(PortfolioSummaryViewModel), nameof(LoadData));
                if (QueryParameter is string queryParameter && queryParameter.Trim() != "")
                {
                    _logger.Info("{Class} : {Method}, Setting Parameter for Position.", nameof(PortfolioSummaryViewModel), nameof(LoadData));
                    if (queryParameter == "Default")
                    {
                        if (IsPaginationAllow)
                            QueryParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationPortfolioSummaryPositions, false);
                        else
                            QueryParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PortfolioSummaryPositions, false);
                    }
                    else if (queryParameter == "PaginationFilter")
                        QueryParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterPortfolioSummaryPositions, false, CurrentFilterQuery, "", string.Join("_", QueryType.PaginationFilterPortfolioSummaryPositions.ToString(), CurrentFilterQuery));
                    else
                        QueryParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredPortfolioSummaryPositionRecords, false, queryParameter, "", string.Join("_", QueryType.FilteredPortfolioSummaryPositionRecords.ToString(), Predicate));
                    LoadData();
                }
                else if (QueryParameter is QueryRequest queryRequest)
                {
                    IStreamableDataProvider<QueryDetail> dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);
                    // ObserveOnDispatcher moves state updates onto the UI thread before
                    // ConnectionState is set.
                    _connectionStateSubscription = dataProvider.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);
                    _gridDataSubscription = ((IDataProvider<QueryDetail>)dataProvider).GetData<IObservableCache<PositionWithMKTDataObject, string>>(queryRequest.QueryObject.InnerQuery.QueryObject)
                        .Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove).Subscribe(
                        updates =>
                        {
                            foreach (Change<PositionWithMKTDataObject, string> change in updates)
                            {
                                switch (change.Reason)
                                {
                                    case ChangeReason.Add:
                                        SourceList?.Add(change.Current);
                                        break;
                                    case ChangeReason.Remove:
                                        SourceList?.Remove(change.Current);
                                        break;
                                }
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so a failed load leaves the grid as it was and does
                // not throw to the caller.
                _logger.Error(ex, ex.Message);
            }
        }
        #endregion

        private void OnParentViewModelChanged()
        {
            // Registers this view model with a parent that holds window state, so that GetState
            // and SetState are used.
            if (ParentViewModel is IStateInfoHolder stateInfoHolder)
                stateInfoHolder.RegisterState(this);
        }

        #region Close Window part
        /// <summary>
        /// Releases all used resources
        /// </summary>
        [GenerateCommand]
        public void Closing()
        {
            _logger.Info("{Class} : {Method}, Shutting down the Portfolio Summary window.", nameof(PortfolioSummaryViewModel), nameof(Closing));
            // UnSubscribeData runs last. QueryParameter is still the active request then, so the
            // server-side query can be cancelled.
            _connectionStateSubscription?.Dispose();           
            Data?.Dispose();
            UnSubscribeData();
        }

        private void UnSubscribeData()
        {
            // The stream is disposed before the list is cleared, so late Add changes cannot refill
            // the cleared list.
            _gridDataSubscription?.Dispose();
            _gridDataSubscription = null;
            SourceList?.Clear();
            if (QueryParameter is QueryRequest queryRequest)
            {                
                // The unsubscribe reuses the active request's query type and query key, and the
                // provider is looked up again by the new request's Provider.
                QueryRequest unsubscribeRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)queryRequest.QueryType, queryRequest.QueryObject.InnerQuery.QueryObject.QueryKey);
                IStreamableDataProvider<QueryDetail> dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsubscribeRequest.Provider);
                dataProvider?.UnSubscribe(unsubscribeRequest.QueryObject.InnerQuery.QueryObject);
            } 
        }

        #endregion

        #region Properties
        [GenerateProperty]
        private RealTimeSource _data = new RealTimeSource();

        [GenerateProperty]
        private int _connectionState;

        /// <summary>
        /// Holds either a keyword string ("Default", "PaginationFilter" or filter text) or the
        /// QueryRequest that LoadData built from it.
        /// </summary>
        [GenerateProperty]
        private object _queryParameter;

        [GenerateProperty]
        private InputBindingCollection _defaultInputBindings;

        [GenerateProperty]
        private object _parentViewModel;

        [GenerateProperty]
        private ChunkList<PositionWithMKTDataObject> _sourceList;

        [GenerateProperty]
        private int _focusedRowIndex;

        [GenerateProperty]
        private PositionWithMKTDataObject _focusedRowUnderlyingObjectCopy;

        [GenerateProperty]
        private Position _focusedPositionRowObjectCopy;

        [GenerateProperty]
        private FlyoutViewModel _flyoutDataContext;

        [GenerateProperty]
        private bool _isModify = false;

        [GenerateProperty]
        private string _currencyFormat;

        [GenerateProperty]
        private System.Globalization.CultureInfo _cultureInfoCurrency;

        [GenerateProperty]
        private bool _isRowFocused = false;

        [GenerateProperty]
        private Position _selectedPosition;

        /// <summary>
        /// "Equity", "Option" or null; null disables ExecuteOptionCommand.
        /// </summary>
        [GenerateProperty]
        private string _selectedPosType = null;

        [GenerateProperty]
        private string _searchedString;

        [GenerateProperty]
        private bool _isFiltered;

        [GenerateProperty]
        private string _predicate;

        [GenerateProperty]
        private string _selectedColor;

        /// <summary>
        /// Set once in the constructor from the package permission.
        /// </summary>
        [GenerateProperty]
        private bool _isPaginationAllow;

        [GenerateProperty]
        private string _symbol = "";

        [GenerateProperty]
        private List<object> _accounts;

        /// <summary>
        /// The last applied filter string, which ApplyFilter compares against to skip a reload.
        /// GetState saves it under "FilteredQuery".
        /// </summary>
        [GenerateProperty]
        private string _currentFilterQuery;
        #endregion

        #region Get/Set State
        public override System.Dynamic.ExpandoObject GetState()
        {
            // Adds the filter inputs to the base state.
            dynamic info = base.GetState();
            info.IsFiltered = IsFiltered;
            info.FilteredQuery = CurrentFilterQuery;
            info.Symbol = Symbol;
            // Accounts are joined with ","; a null list leaves the key out of the state.
            if (Accounts != null)
                info.Accounts = string.Join(",", Accounts);
            return info;
        }
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // Saved filter state is restored only when pagination is allowed; otherwise only the
            // base state applies.
            if (IsPaginationAllow)
            {
                IsFiltered = state.GetValueOrDefault("IsFiltered", false);
                CurrentFilterQuery = state.GetValueOrDefault("FilteredQuery", "");
                Symbol = state.GetValueOrDefault("Symbol", "");
                // The string is split back on ",", so each account returns as a string. An account
                // that contained a comma would come back as several entries, and an empty value
                // leaves Accounts unchanged.
                string strAccounts = state.GetValueOrDefault("Accounts", "");
                if (!string.IsNullOrEmpty(strAccounts))
                {
                    Accounts = new List<object>();
                    foreach (var account in strAccounts.Split(","))
                    {
                        Accounts.Add(account);
                    }
                }
                // Unsubscribes the current query before choosing the keyword from the restored
                // IsFiltered, then reloads with the restored filter.
                UnSubscribeData();
                QueryParameter = IsFiltered ? "PaginationFilter" : "Default";
                LoadData();
            }
        }
        #endregion
    }
}
