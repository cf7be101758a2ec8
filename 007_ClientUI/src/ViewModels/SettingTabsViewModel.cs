/*
 * Backs the settings window's tabs. It builds one bindable shortcut list per trading window, a
 * list of global application shortcuts, user-defined hot keys, and the option lists that feed the
 * format, font, order-data-location and price-indicator pickers. Each window list is filled from
 * the shared settings singleton, but only with entries that PackageManager permissions allow, and
 * every window list is also copied into a consolidated collection. Key presses on a grid row
 * become a gesture that is checked against reserved patterns, the same grid and the other level
 * before the selected row is changed. Resets arrive from the parent SettingWindowViewModel as
 * CommandInfo messages; each reset restores settings defaults and then rebuilds the matching list.
 */
using Client.Global.Helper;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Settings;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using NLog;
using did = DevExpress.Mvvm.DataAnnotations;
using System.Drawing.Text;

namespace Client.UI.ViewModels
{
    #region Setting Tabs View Model

    /// <summary>
    /// DevExpress POCO view model: ViewModelSource generates a subclass that adds change
    /// notification to the virtual properties, resolves the ServiceProperty getters and calls
    /// OnParentViewModelChanged when ParentViewModel is set, so this type is meant to be created
    /// through ViewModelSource rather than with new.
    /// </summary>
    [did::POCOViewModel]
    public class SettingTabsViewModel : ISupportParentViewModel
    {
        #region private memebers

        /// <summary>
        /// Shared settings singleton, read in the constructor. Every shortcut list holds the
        /// gesture objects stored in it, and the hot-key handlers write the edited list back into
        /// it.
        /// </summary>
        private Managers.Settings settings;

        /// <summary>
        /// Keys that are reserved when pressed with Control alone (Ctrl+C, Z, X, V, A and the arrow
        /// keys). GetKeyGesture rejects these combinations.
        /// </summary>
        private List<Key> excludedKeys;
        /// <summary>
        /// F1 to F12 plus both Shift keys. GetKeyGesture accepts these with no modifier or with
        /// Shift alone; any other key needs Alt or Control. The Shift keys are listed so that
        /// pressing Shift by itself is not reported as a reserved Shift pattern.
        /// </summary>
        private List<Key> functionKeys;

        /// <summary>
        /// Keeps the subscription to the parent's RestoreAllSettings stream, which is created in
        /// OnParentViewModelChanged. Nothing in this class disposes it.
        /// </summary>
        private IDisposable RestoreAllSettingsSubsription;

        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");

        #endregion

        #region Observable Properties

        /// <summary>
        /// Set by the DevExpress framework. Changing it triggers OnParentViewModelChanged, which
        /// copies the tab index and wires up reset messages.
        /// </summary>
        public virtual object ParentViewModel { get; set; }
        /// <summary>
        /// Copied from the parent SettingWindowViewModel when the parent is assigned. It is not
        /// read anywhere else in this class.
        /// </summary>
        public virtual int tabIndex { get; set; }
        /// <summary>
        /// The getter body returns null. The DevExpress POCO subclass overrides it to find the
        /// service on the view, looking at parent views first. GetKeyGesture and ResetDefaultValue
        /// call through this property.
        /// </summary>
        [did::ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBoxService { get { return null; } }

        #endregion

        #region public members
        /// <summary>
        /// Window-availability flags. They default to true and the constructor overwrites each one
        /// from PackageManager before any shortcut list is built, because every Update method
        /// filters its entries on these values.
        /// </summary>
        bool IsL2Allowed { get; set; } = true;
        bool IsTicketAllowed { get; set; } = true;
        bool IsOptionTicketAllowed { get; set; } = true;
        bool IsComplexTicketAllowed { get; set; } = true;
        bool IsBlottersAllowed { get; set; } = true;
        bool IsChartsAllowed { get; set; } = true;
        bool IsMarketWatchAllowed { get; set; } = true;
        bool IsPositionAllowed { get; set; } = true;
        bool IsOptionPositionAllowed { get; set; } = true;
        bool IsTimeSeriesAllowed { get; set; } = true;
        bool IsStockLocateAllowed { get; set; } = true;
        bool IsBuyingPowerAllowed { get; set; } = true;
        bool IsOptionBlotterAllowed { get; set; } = true;
        bool IsHistoricalOrdersAllowed { get; set; } = true;
        bool IsOptMarketWatchAllowed { get; set; } = true;

        /// <summary>
        /// Scratch permission values. Each Update method first reloads IsOrderCreationAllowed from
        /// its own window's permission, and the Level II method also reloads IsModifyCancelAllowed,
        /// so after any call they describe only the window that was processed last.
        /// </summary>
        bool IsOrderCreationAllowed { get; set; } = true;
        bool IsModifyCancelAllowed { get; set; } = true;
        /// <summary>
        /// Modify/cancel permissions for the two blotter windows. They are read once in the
        /// constructor and then gate the replace and cancel entries of those blotters' lists.
        /// </summary>
        bool IsModifyCancelAllowedBlotterWindow { get; set; } = true;
        bool IsModifyCancelAllowedBlotterOptionTradeWindow { get; set; } = true;
        /// <summary>
        /// Per-window position edit permissions. The Equity flags gate the Add, Update and Delete
        /// entries in both the position list and the portfolio summary list. The Option flags gate
        /// the same entries in the option position list.
        /// </summary>
        bool AddEquityPosition { get; set; } = true;
        bool UpdateEquityPosition { get; set; } = true;
        bool DeleteEquityPosition { get; set; } = true;
        bool AddOptionPosition { get; set; } = true;
        bool UpdateOptionPosition { get; set; } = true;
        bool DeleteOptionPosition { get; set; } = true;

        /// <summary>
        /// Holds every window-level and hot-key gesture in one collection. IsAlreadyExist searches
        /// it when an application-level shortcut is being set, so each Update method appends its
        /// freshly built list here.
        /// </summary>
        private RangeObservableCollection<MyKeyGestures> ConsolidatedShortCuts { get; set; }

        public virtual ObservableCollection<MyKeyGestures> PositionShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> OptionPositionShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> BlotterShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> BlotterOptionTradeShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> BlotterHistoryShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> TicketShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> OptionTicketShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> ComplexTicketShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> mktWatchShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> OptMktWatchShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> PortfolioSummaryShortcutsList { get; set; }
        /// <summary>
        /// User-defined hot keys, copied from settings. The add, edit and delete handlers change
        /// this collection and then write its whole content back into settings.
        /// </summary>
        public virtual ObservableCollection<HotKeyGesture> HotKeysShortcutsList { get; set; }
        /// <summary>
        /// Picker sources. Each entry is an ExpandoObject with a DisplayMember label and a
        /// ValueMember value that the view binds to.
        /// </summary>
        public ObservableCollection<ExpandoObject> QuantityFormatList { get; set; }
        public ObservableCollection<ExpandoObject> VolGreekFormatList { get; set; }
        public ObservableCollection<ExpandoObject> PriceFormatList { get; set; }
        public ObservableCollection<ExpandoObject> CurrencyFormatList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> AppShortcutsList { get; set; }
        public virtual ObservableCollection<MyKeyGestures> L2TicketShortcutList { get; set; }

        /// <summary>
        /// The grid row that is waiting for a key gesture. GetKeyGesture does nothing while it is
        /// null and writes the captured shortcut into it.
        /// </summary>
        public virtual MyKeyGestures SelectedItemRow { get; set; }
        /// <summary>
        /// Rows selected in the hot-key grid. OpenGlobalShortcutsWindow receives this collection
        /// back through command arguments in edit mode.
        /// </summary>
        public virtual ObservableCollection<HotKeyGesture> HotKeySelectedItemsRow { get; set; }
        public ObservableCollection<ExpandoObject> FontSizeList { get; set; }
        public ObservableCollection<ExpandoObject> OrderDataLocationList { get; set; }
        public ObservableCollection<ExpandoObject> PriceChangeIndicatorsList { get; set; }
        public ObservableCollection<string> FontFamilyList { get; set; }

        /// <summary>
        /// Second service lookup, resolved through the DevExpress POCO subclass like
        /// MessageBoxService. It is used only for the WPF-style confirmation when all hot keys are
        /// deleted.
        /// </summary>
        [did::ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IMessageBoxService MessageBox { get { return null; } }
        #endregion
        #region Constructor

        /// <summary>
        /// The order of setup matters. The settings singleton and the key tables come first, and
        /// ConsolidatedShortCuts must exist before any Update method runs because each one calls
        /// AddRange on it. Permission flags are loaded next so that the list builders see real
        /// values rather than their true defaults.
        /// </summary>
        public SettingTabsViewModel()
        {

            _logger.Info("{Class} : {Method}, Loading Setting Window.", "SettingTabsViewModel", "SettingTabsViewModel");

            settings = Managers.Settings.Instance;
            _logger.Info("{Class} : {Method}, Loading Excluded and Functions Keys.", "SettingTabsViewModel", "SettingTabsViewModel");
            // Fills excludedKeys and functionKeys, which GetKeyGesture reads later to reject
            // reserved or unmodified keys.
            LoadExcludedAndFunctionKeys();
            this.ConsolidatedShortCuts = new RangeObservableCollection<MyKeyGestures>();
            this.SelectedItemRow = null;
            this.HotKeySelectedItemsRow = new ObservableCollection<HotKeyGesture>();
            // CheckIsWindowAllowed decides whether a whole window, and so its shortcuts, is
            // offered. WindowPermissionIsEnable below checks a single named permission within a
            // window.
            IsTicketAllowed = PackageManager.Instance.CheckIsWindowAllowed("TicketWindow");
            IsOptionTicketAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow");
            IsComplexTicketAllowed = PackageManager.Instance.CheckIsWindowAllowed("ComplexTicketWindow");
            IsL2Allowed = PackageManager.Instance.CheckIsWindowAllowed("LevelIIWindow");
            IsPositionAllowed = PackageManager.Instance.CheckIsWindowAllowed("PositionScreen");
            IsOptionPositionAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionPositionWindow");
            IsMarketWatchAllowed = PackageManager.Instance.CheckIsWindowAllowed("MktWatchWindow");
            IsChartsAllowed = PackageManager.Instance.CheckIsWindowAllowed("ChartWindow");
            IsBlottersAllowed = PackageManager.Instance.CheckIsWindowAllowed("BlotterWindow");
            IsTimeSeriesAllowed = PackageManager.Instance.CheckIsWindowAllowed("TnSWindow");
            IsStockLocateAllowed = PackageManager.Instance.CheckIsWindowAllowed("StockLocateWindow");
            IsBuyingPowerAllowed = PackageManager.Instance.CheckIsWindowAllowed("BuyingPowerWindow");
            IsOptionBlotterAllowed = PackageManager.Instance.CheckIsWindowAllowed("BlotterOptionTradeWindow");
            IsHistoricalOrdersAllowed = PackageManager.Instance.CheckIsWindowAllowed("HistoricalOrdersWindow");
            IsOptMarketWatchAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionsMarketWatchWindow");
            IsModifyCancelAllowedBlotterWindow = PackageManager.Instance.WindowPermissionIsEnable("BlotterWindow","IsModifyCancelAllowed");
            IsModifyCancelAllowedBlotterOptionTradeWindow = PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsModifyCancelAllowed");
            AddEquityPosition = PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "AddPosition");
            UpdateEquityPosition = PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "UpdatePosition");
            DeleteEquityPosition = PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "DeletePosition");
            AddOptionPosition = PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "AddPosition");
            UpdateOptionPosition = PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "UpdatePosition");
            DeleteOptionPosition = PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "DeletePosition");
            // Each call rebuilds one window's list and appends it to ConsolidatedShortCuts. By the
            // end of this block the consolidated collection holds every window-level gesture plus
            // the hot keys.
            UpdateEquityTicketShortcutList();
            UpdateOptionTicketShortcutList();
            UpdateComplexTicketShortcutList();
            UpdateLevelIIShortcutList();
            UpdatemktWatchShortcutsList();
            UpdateOptMktWatchShortcutsList(); //MktWatch Option Window

            // --- For BlotterTicket --- 

            UpdateBlotterShortcutList();
            UpdateBlotterOptionTradeShortcutsList();
            UpdateBlotterHistoryShortcutsList();
            UpdatePositionShortcutsList();
            UpdateHotKeysShortcutsList();
            UpdateOptionPositionShortcutsList();
            UpdatePortfolioSummaryShortcutsList();

            // Price and currency formats hold standard .NET numeric format strings ("n0"–"n6",
            // "c0"–"c6"), volatility and Greeks hold "n0"–"n4", and quantity holds custom digit
            // patterns.
            this.QuantityFormatList = new ObservableCollection<ExpandoObject>();
            this.PriceFormatList = new ObservableCollection<ExpandoObject>();
            this.VolGreekFormatList = new ObservableCollection<ExpandoObject>();
            GetFormatList(QuantityFormatList);
            GetFormatList(false, "n", PriceFormatList);
            GetVolGreekFormatList("n", VolGreekFormatList);
            this.CurrencyFormatList = new ObservableCollection<ExpandoObject>();
            GetFormatList(true, "c", CurrencyFormatList);

            // Global shortcuts are built after the window lists. They are not added to
            // ConsolidatedShortCuts; conflicts with them are found by searching AppShortcutsList
            // directly.
            UpdateAppShortcutList();

            FontSizeList = new ObservableCollection<ExpandoObject>();
            PopulateFontSizeList(FontSizeList);

            OrderDataLocationList = new ObservableCollection<ExpandoObject>();
            PopulateOrderDataLocationList(OrderDataLocationList);

            PriceChangeIndicatorsList = new ObservableCollection<ExpandoObject>();
            PopulatePriceChangeIndicatorsList(PriceChangeIndicatorsList);

            FontFamilyList = new ObservableCollection<string>();
            // The first entry is "Default", followed by the name of each installed font family.
            PopulateFontFamily(FontFamilyList);
        }
        /// <summary>
        /// Replaces AppShortcutsList with a new collection, adding the global "open window" gesture
        /// only for windows this package allows. Ticket-opening shortcuts also need the ticket
        /// window's order-creation permission. OpenSettings is always added, so the list is never
        /// empty.
        /// </summary>
        public void UpdateAppShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Global hotkeys Settings.", "SettingTabsViewModel", "UpdateAppShortcutList");
            // A new collection is assigned rather than the old one cleared. The virtual property
            // lets the POCO subclass raise a change notification so the bound grid picks up the
            // replacement.
            this.AppShortcutsList = new ObservableCollection<MyKeyGestures>();
            if (IsBlottersAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOrderWindow);
            }
            if (IsPositionAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenPositionWindow);
            }
            if (IsOptionPositionAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOptionPositionWindow);
            }
            // Both conditions must hold. For example, a package that allows TicketWindow but
            // disables its IsOrderCreationAllowed permission gets no open-ticket shortcut.
            if (IsTicketAllowed && PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsOrderCreationAllowed"))
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOrderTicket);
            }
            if (IsOptionTicketAllowed && PackageManager.Instance.WindowPermissionIsEnable("OptionTicketWindow", "IsOrderCreationAllowed"))
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOptionTicket);
            }
            if (IsL2Allowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenLevel2Window);
            }
            if (IsMarketWatchAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenMarketWatch);
            }
            if (IsChartsAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenChartsWindow);
            }
            if (IsTimeSeriesAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenTimeSeries);
            }
            if (IsStockLocateAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenLocateWindow);
            }
            if (IsBuyingPowerAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenBuyingPower);
            }
            // Added without a permission check, because the settings window this view model serves
            // has to stay reachable.
            this.AppShortcutsList.Add(settings.GeneralSettings.OpenSettings);
            if (IsOptionBlotterAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOrderOptionTradeWindow);
            }
            if (IsHistoricalOrdersAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenHistoricalOrdersWindow);
            }
            if (IsOptMarketWatchAllowed)
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenOptionsMarketWatch);
            }
            // The portfolio summary permission is checked here directly because no cached flag
            // exists for that window.
            if (PackageManager.Instance.CheckIsWindowAllowed("PortfolioSummaryWindow"))
            {
                this.AppShortcutsList.Add(settings.GeneralSettings.OpenPortfolioSummary);
            }
        }
        /// <summary>
        /// Lists the five equity ticket gestures with no permission filter and appends them to
        /// ConsolidatedShortCuts. Entries appended by earlier calls stay in the consolidated
        /// collection.
        /// </summary>
        public void UpdateEquityTicketShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Stockticket Settings.", "SettingTabsViewModel", "UpdateEquityTicketShortcutList");
            this.TicketShortcutsList = new ObservableCollection<MyKeyGestures>();
            this.TicketShortcutsList.Add(settings.StockTicketSettings.TicketSettings.BuyOrder);
            this.TicketShortcutsList.Add(settings.StockTicketSettings.TicketSettings.SellOrder);
            this.TicketShortcutsList.Add(settings.StockTicketSettings.TicketSettings.ShortSellOrder);
            this.TicketShortcutsList.Add(settings.StockTicketSettings.TicketSettings.ClearTicket);
            this.TicketShortcutsList.Add(settings.StockTicketSettings.TicketSettings.ModifyOrder);
            this.ConsolidatedShortCuts.AddRange(this.TicketShortcutsList);
        }
        /// <summary>
        /// Lists the five option ticket send and clear gestures without filtering and appends them
        /// to the consolidated collection.
        /// </summary>
        public void UpdateOptionTicketShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Optionticket Settings.", "SettingTabsViewModel", "UpdateOptionTicketShortcutList");
            this.OptionTicketShortcutsList = new ObservableCollection<MyKeyGestures>();
            this.OptionTicketShortcutsList.Add(settings.OptionStockTicketSettings.SendBUYOpenkey);
            this.OptionTicketShortcutsList.Add(settings.OptionStockTicketSettings.SendBUYClosekey);
            this.OptionTicketShortcutsList.Add(settings.OptionStockTicketSettings.SendSELLOpenkey);
            this.OptionTicketShortcutsList.Add(settings.OptionStockTicketSettings.SendSELLClosekey);
            this.OptionTicketShortcutsList.Add(settings.OptionStockTicketSettings.ClearFieldskey);
            this.ConsolidatedShortCuts.AddRange(this.OptionTicketShortcutsList);
        }
        /// <summary>
        /// Lists the complex ticket send and clear gestures without filtering and appends them to
        /// the consolidated collection.
        /// </summary>
        public void UpdateComplexTicketShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Complex ticket Settings.", "SettingTabsViewModel", "UpdateComplexTicketShortcutList");
            this.ComplexTicketShortcutsList = new ObservableCollection<MyKeyGestures>();
            this.ComplexTicketShortcutsList.Add(settings.ComplexOrderTicketSettings.Sendkey);
            this.ComplexTicketShortcutsList.Add(settings.ComplexOrderTicketSettings.ClearFieldskey);
            this.ConsolidatedShortCuts.AddRange(this.ComplexTicketShortcutsList);
        }
        /// <summary>
        /// Builds the Level II list from the two Level II permissions. Order creation adds buy,
        /// sell and short sell. Modify/cancel adds the cancel entries and modify. Clear ticket
        /// appears if either permission is granted, so with both denied the list is empty.
        /// </summary>
        public void UpdateLevelIIShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Level II Window Settings.", "SettingTabsViewModel", "UpdateLevelIIShortcutList");
            this.L2TicketShortcutList = new ObservableCollection<MyKeyGestures>();
            // Both scratch flags are reloaded here for LevelIIWindow. Later Update methods
            // overwrite IsOrderCreationAllowed again for their own windows.
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsOrderCreationAllowed");
            IsModifyCancelAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsModifyCancelAllowed");
            if (IsOrderCreationAllowed)
            {
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.BuyOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.SellOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.ShortSellOrder);
            }
            // Clear ticket is useful for creating orders and for modifying them. For example,
            // creation denied but modify/cancel allowed gives clear ticket plus the six modify and
            // cancel entries.
            if (IsModifyCancelAllowed || IsOrderCreationAllowed)
            {
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.ClearTicket);
            }
            if (IsModifyCancelAllowed)
            {
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.CancelAllOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.CancelBuyOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.CancelSellOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.CancelShortOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.CancelLastOrder);
                this.L2TicketShortcutList.Add(settings.L2Settings.TicketSettings.ModifyOrder);

            }
            this.ConsolidatedShortCuts.AddRange(this.L2TicketShortcutList);
        }
        /// <summary>
        /// Builds the equity blotter list. Recreate needs order creation, the replace and cancel
        /// group needs the blotter's modify/cancel flag, open-Level-II needs the Level II window,
        /// and open-ticket needs both the ticket window and order creation.
        /// </summary>
        public void UpdateBlotterShortcutList()
        {
            _logger.Info("{Class} : {Method}, Loading Orders Settings.", "SettingTabsViewModel", "UpdateBlotterShortcutList");

            this.BlotterShortcutsList = new ObservableCollection<MyKeyGestures>();
            // Reloaded for BlotterWindow. The open-ticket check below depends on this value.
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("BlotterWindow", "IsOrderCreationAllowed");
            if (IsOrderCreationAllowed)
            {
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.RecreateOrder);
            }
            if (IsModifyCancelAllowedBlotterWindow)
            {
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.ReplaceOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.CancelOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.ManualCancelOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.HotKeySettings.CancelAllOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.HotKeySettings.CancelBuyOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.HotKeySettings.CancelSellOrder);
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.HotKeySettings.CancelShortOrder);
            }
            if (IsL2Allowed)
            {
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.OpenL2Win);
            }
            if (IsTicketAllowed && IsOrderCreationAllowed)
            {
                this.BlotterShortcutsList.Add(settings.OrderBlotterWindowSettings.OpenOrderTicket);
            }
            this.ConsolidatedShortCuts.AddRange(this.BlotterShortcutsList);
        }
        /// <summary>
        /// Builds the option blotter list. The replace and cancel group depends on that blotter's
        /// modify/cancel flag. Recreate and open-ticket depend on its order-creation permission,
        /// and open-ticket also needs either the option ticket or the complex ticket window.
        /// </summary>
        public void UpdateBlotterOptionTradeShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading Blotter Option Trade Settings.", "SettingTabsViewModel", "UpdateBlotterOptionTradeShortcutsList");

            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsOrderCreationAllowed");
            this.BlotterOptionTradeShortcutsList = new ObservableCollection<MyKeyGestures>();
            if (IsModifyCancelAllowedBlotterOptionTradeWindow)
            {
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.ReplaceOrder);
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.CancelOrder);
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.HotKeySettings.CancelAllOrder);
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.HotKeySettings.CancelBuyOrder);
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.HotKeySettings.CancelSellOrder);
            }
            if (IsOrderCreationAllowed)
            {
                this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.RecreateOrder);
            }
            if (IsOptionTicketAllowed || IsComplexTicketAllowed)
            {
                if (IsOrderCreationAllowed)
                {
                    this.BlotterOptionTradeShortcutsList.Add(settings.BlotterOptionTradeWindowSettings.OpenOrderTicket);
                }
            }
            this.ConsolidatedShortCuts.AddRange(this.BlotterOptionTradeShortcutsList);
        }
        /// <summary>
        /// Builds the historical orders list. Recreate and populate-order read the order-creation
        /// permission of BlotterOptionTradeWindow, and populate-order also needs at least one
        /// ticket window. The audit trail entry is always added, so the list has at least one item.
        /// </summary>
        public void UpdateBlotterHistoryShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading Blotter History Settings.", "SettingTabsViewModel", "UpdateBlotterHistoryShortcutsList");

            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsOrderCreationAllowed");
            this.BlotterHistoryShortcutsList = new ObservableCollection<MyKeyGestures>();
            if (IsOrderCreationAllowed)
            {
                this.BlotterHistoryShortcutsList.Add(settings.HistoricalOrdersWindowSettings.RecreateOrder);
            }
            if (IsTicketAllowed || IsOptionTicketAllowed || IsComplexTicketAllowed)
            {
                if (IsOrderCreationAllowed)
                {
                    this.BlotterHistoryShortcutsList.Add(settings.HistoricalOrdersWindowSettings.PopulateOrder);
                }
            }
            this.BlotterHistoryShortcutsList.Add(settings.HistoricalOrdersWindowSettings.OpenAuditTrail);
            this.ConsolidatedShortCuts.AddRange(this.BlotterHistoryShortcutsList);
        }
        /// <summary>
        /// Unlike the other builders, this one first removes its previous entries from
        /// ConsolidatedShortCuts. That makes repeated calls from resets leave one copy of this
        /// window's gestures. On the first call from the constructor the old list is still null, so
        /// the removal is skipped.
        /// </summary>
        public void UpdatePortfolioSummaryShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading Portfolio Summary window Settings.", "SettingTabsViewModel", "UpdatePortfolioSummaryShortcutsList");
            if (PortfolioSummaryShortcutsList != null && ConsolidatedShortCuts != null)
            {
                ConsolidatedShortCuts.RemoveMany(PortfolioSummaryShortcutsList);
            }
            this.PortfolioSummaryShortcutsList = new ObservableCollection<MyKeyGestures>();
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("PortfolioSummaryWindow", "IsOrderCreationAllowed");
            // Increase, decrease and flatten need both the equity ticket window and
            // portfolio-summary order creation. The add, update and delete entries reuse the
            // equity position permissions read in the constructor.
            if (IsTicketAllowed && IsOrderCreationAllowed)
            {
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.IncreasePosition);
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.DecreasePosition);
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.FlattenPosition);
            }
            if (AddEquityPosition)
            {
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.AddPosition);
            }
            if (UpdateEquityPosition)
            {
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.UpdatePosition);
            }
            if (DeleteEquityPosition)
            {
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.DeletePosition);
            }
            if (IsL2Allowed)
            {
                this.PortfolioSummaryShortcutsList.Add(settings.PortfolioSummaryWindowSettings.OpenL2Win);
            }
            this.ConsolidatedShortCuts.AddRange(this.PortfolioSummaryShortcutsList);
        }
        /// <summary>
        /// Builds the equity position list. Trade-style entries need the ticket window and
        /// PositionScreen order creation. Add, update and delete each follow their own permission,
        /// and open-Level-II follows the Level II window.
        /// </summary>
        public void UpdatePositionShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading Position window Settings.", "SettingTabsViewModel", "UpdatePositionShortcutsList");
            this.PositionShortcutsList = new ObservableCollection<MyKeyGestures>();
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "IsOrderCreationAllowed");
            if (IsTicketAllowed && IsOrderCreationAllowed)
            {
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.IncreasePosition);
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.DecreasePosition);
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.FlattenPosition);
            }
            if (AddEquityPosition)
            {
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.AddPosition);
            }
            if (UpdateEquityPosition)
            {
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.UpdatePosition);
            }
            if (DeleteEquityPosition)
            {
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.DeletePosition);
            }
            if (IsL2Allowed)
            {
                this.PositionShortcutsList.Add(settings.PositionWindowSettings.OpenL2Win);
            }
            this.ConsolidatedShortCuts.AddRange(this.PositionShortcutsList);
        }
        /// <summary>
        /// Builds the option position list in the same way, but gated by the option ticket window
        /// and the option-position permissions. This list has no open-Level-II entry.
        /// </summary>
        public void UpdateOptionPositionShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading Option Position window Settings.", "SettingTabsViewModel", "UpdateOptionPositionShortcutsList");
            this.OptionPositionShortcutsList = new ObservableCollection<MyKeyGestures>();
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "IsOrderCreationAllowed");
            if (IsOptionTicketAllowed && IsOrderCreationAllowed)
            {
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.IncreasePosition);
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.DecreasePosition);
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.FlattenPosition);
            }
            if (AddOptionPosition)
            {
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.AddPosition);
            }
            if (UpdateOptionPosition)
            {
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.UpdatePosition);
            }
            if (DeleteOptionPosition)
            {
                this.OptionPositionShortcutsList.Add(settings.OptionPositionWindowSettings.DeletePosition);
            }
            this.ConsolidatedShortCuts.AddRange(this.OptionPositionShortcutsList);
        }
        //---MktWatch window---//
        public void UpdatemktWatchShortcutsList()
        {
            // Add, remove, move up and move down are always listed. QOE needs the ticket window
            // and order creation, the buy and sell QOE entries need order creation only, and
            // open-Level-II needs the Level II window.
            _logger.Info("{Class} : {Method}, Loading MktWatch Settings.", "SettingTabsViewModel", "UpdatemktWatchShortcutsList");

            this.mktWatchShortcutsList = new ObservableCollection<MyKeyGestures>();
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("MktWatchWindow", "IsOrderCreationAllowed");

            this.mktWatchShortcutsList.Add(settings.MktWatchSettings.AddNew);
            this.mktWatchShortcutsList.Add(settings.MktWatchSettings.RemoveSymbol);
            this.mktWatchShortcutsList.Add(settings.MktWatchSettings.MoveUp);
            this.mktWatchShortcutsList.Add(settings.MktWatchSettings.MoveDown);
            if (IsTicketAllowed && IsOrderCreationAllowed)
            {
                this.mktWatchShortcutsList.Add(settings.MktWatchSettings.QOE);
            }
            if (IsOrderCreationAllowed)
            {
                this.mktWatchShortcutsList.Add(settings.MktWatchSettings.BuyQOE);
                this.mktWatchShortcutsList.Add(settings.MktWatchSettings.SellQOE);
            }
            if (IsL2Allowed)
            {
                this.mktWatchShortcutsList.Add(settings.MktWatchSettings.OpenL2Win);
            }
            this.ConsolidatedShortCuts.AddRange(this.mktWatchShortcutsList);

        }
        //---MktWatch Option window---//
        public void UpdateOptMktWatchShortcutsList()
        {
            // Builds the options market watch list. Nothing is added without order creation.
            // Inside that, the put and call ticket entries need the option ticket window and the
            // five complex-ticket leg entries need the complex ticket window.
            _logger.Info("{Class} : {Method}, Loading OptionMktWatch Settings.", "SettingTabsViewModel", "UpdateOptMktWatchShortcutsList");

            this.OptMktWatchShortcutsList = new ObservableCollection<MyKeyGestures>();
            IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("OptionsMarketWatchWindow", "IsOrderCreationAllowed");
            if (IsOrderCreationAllowed)
            {
                if (IsOptionTicketAllowed)
                {
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.PopulatePutOptionTicket);
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.PopulateCallOptionTicket);
                }
                if (IsComplexTicketAllowed)
                {
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.AddBuyCallLegToComplexTicket);
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.AddSellCallLegToComplexTicket);
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.AddBuyPutLegToComplexTicket);
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.DetachComplexTicket);
                    this.OptMktWatchShortcutsList.Add(settings.OptMktWatchSettings.AddSellPutLegToComplexTicket);
                } 
            }
            this.ConsolidatedShortCuts.AddRange(this.OptMktWatchShortcutsList);
        }
        /// <summary>
        /// Copies the hot-key gestures from settings into a new collection. HotKeyGesture items are
        /// added to the MyKeyGestures consolidated collection, so the type is assumed to derive
        /// from it.
        /// </summary>
        public void UpdateHotKeysShortcutsList()
        {
            _logger.Info("{Class} : {Method}, Loading HotKey Window Settings.", "SettingTabsViewModel", "UpdateHotKeysShortcutsList");

            this.HotKeysShortcutsList = new ObservableCollection<HotKeyGesture>(settings.ShortcutHotKeysSettings.HotKeyGesturesList);
            this.ConsolidatedShortCuts.AddRange(this.HotKeysShortcutsList);
        }
        /// <summary>
        /// Builds the two key tables that GetKeyGesture uses for validation. It is called once from
        /// the constructor before any key handling can happen.
        /// </summary>
        private void LoadExcludedAndFunctionKeys()
        {
            excludedKeys = new List<Key>();
            functionKeys = new List<Key>();

            excludedKeys.Add(Key.C);
            excludedKeys.Add(Key.Z);
            excludedKeys.Add(Key.X);
            excludedKeys.Add(Key.V);
            excludedKeys.Add(Key.A);
            excludedKeys.Add(Key.Up);
            excludedKeys.Add(Key.Down);
            excludedKeys.Add(Key.Left);
            excludedKeys.Add(Key.Right);

            functionKeys.Add(Key.F1);
            functionKeys.Add(Key.F2);
            functionKeys.Add(Key.F3);
            functionKeys.Add(Key.F4);
            functionKeys.Add(Key.F5);
            functionKeys.Add(Key.F6);
            functionKeys.Add(Key.F7);
            functionKeys.Add(Key.F8);
            functionKeys.Add(Key.F9);
            functionKeys.Add(Key.F10);
            functionKeys.Add(Key.F11);
            functionKeys.Add(Key.F12);
            functionKeys.Add(Key.LeftShift);
            functionKeys.Add(Key.RightShift);
        }
        #endregion

        #region ISupportParentViewModel

        /// <summary>
        /// Runs when the framework assigns the parent. Only a SettingWindowViewModel parent is
        /// wired up: this copies its tab index and routes every RestoreAllSettings message to
        /// ResetDefaultValue. Any other parent type is ignored.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (this.ParentViewModel != null)
            {
                var vm = this.ParentViewModel as SettingWindowViewModel;
                if (vm != null)
                {
                    this.tabIndex = vm.tabIndex;
                    // If the parent is assigned again, a new subscription replaces the stored
                    // reference and the earlier one is not disposed by this code.
                    RestoreAllSettingsSubsription = vm.RestoreAllSettings.Subscribe(x => { this.ResetDefaultValue(x); });
                }
            }
        }
        #endregion

        #region Events

        #region Reset Command

        /// <summary>
        /// Handles reset messages. Command names the tab. Empty Args means reset the whole tab,
        /// after a confirmation prompt. Non-empty Args lists property names to reset with no
        /// prompt. A null message does nothing.
        /// </summary>
        public void ResetDefaultValue(CommandInfo commandInfo)
        {
            _logger.Info("{Class} : {Method}, Reset Values for Tab : {Command}.", "SettingTabsViewModel", "ResetDefaultValue", commandInfo?.Command);

            if (commandInfo != null)
            {
                // Only answering No cancels. Any other result from the dialog lets the reset
                // continue.
                if (commandInfo.Args.Length == 0)
                {
                    if (MessageBoxService.ShowMessage("Are you sure you want to revert the settings to their default values?", "Confirmation",
                            MessageButton.YesNo, MessageIcon.Question) == MessageResult.No)
                        return;
                }

                switch (commandInfo.Command)
                {
                    // Resets every settings section and rebuilds each affected list. The rebuild
                    // calls must follow their ResetDefaultValue, because the lists capture the
                    // gesture objects that exist in settings at the time they are built. With Args
                    // present this case does nothing.
                    case "AllTabs":
                        if (commandInfo.Args.Length == 0)
                        {
                            //loop through all the tab view models and reset
                            this.settings.GeneralSettings.ResetDefaultValue();
                            UpdateAppShortcutList();

                            this.settings.StockTicketSettings.ResetDefaultValue();
                            UpdateEquityTicketShortcutList();

                            this.settings.OptionStockTicketSettings.ResetDefaultValue();
                            UpdateOptionTicketShortcutList();

                            this.settings.ComplexOrderTicketSettings.ResetDefaultValue();
                            UpdateComplexTicketShortcutList();

                            this.settings.L2Settings.ResetDefaultValue();
                            UpdateLevelIIShortcutList();

                            this.settings.OrderBlotterWindowSettings.ResetDefaultValue();
                            UpdateBlotterShortcutList();

                            this.settings.BlotterOptionTradeWindowSettings.ResetDefaultValue();
                            UpdateBlotterOptionTradeShortcutsList();

                            this.settings.HistoricalOrdersWindowSettings.ResetDefaultValue();
                            UpdateBlotterHistoryShortcutsList();

                            // Locate, filtered records, chart and fee settings have no shortcut
                            // list here, so they are only reset.
                            this.settings.LocateSettings.ResetDefaultValue();

                            this.settings.PositionWindowSettings.ResetDefaultValue();
                            UpdatePositionShortcutsList();

                            this.settings.OptionPositionWindowSettings.ResetDefaultValue();
                            UpdateOptionPositionShortcutsList();

                            this.settings.MktWatchSettings.ResetDefaultValue();
                            UpdatemktWatchShortcutsList();

                            this.settings.OptMktWatchSettings.ResetDefaultValue();
                            UpdateOptMktWatchShortcutsList();

                            this.settings.FilteredRecordsWindowSettings.ResetDefaultValue();

                            this.settings.ChartSettings.ResetDefaultValue();

                            this.settings.FeeAndCommissionSetting.ResetDefaultValue();

                            this.settings.PortfolioSummaryWindowSettings.ResetDefaultValue();

                            // The portfolio summary list is rebuilt last. Its builder removes its
                            // previous entries from the consolidated collection before adding the
                            // new ones.
                            UpdatePortfolioSummaryShortcutsList();
                        }
                        break;

                    // The per-tab pattern repeats below. A full reset restores the section and
                    // rebuilds its list. A partial reset restores each named property, and the
                    // list is rebuilt only when a name equals "ShortcutsList"; other names leave
                    // the list untouched.
                    case "General":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.GeneralSettings.ResetDefaultValue();

                            UpdateAppShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.GeneralSettings.ResetDefaultValueOfProperty(resetProp);
                                // The comparison is exact and case-sensitive, so an argument such
                                // as "shortcutslist" resets the property but does not refresh the
                                // bound list.
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateAppShortcutList();
                                }
                            }
                        }
                        break;

                    case "EquityTicket":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.StockTicketSettings.ResetDefaultValue();

                            UpdateEquityTicketShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.StockTicketSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateEquityTicketShortcutList();
                                }
                            }
                        }
                        break;

                    case "OptionTicket":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.OptionStockTicketSettings.ResetDefaultValue();

                            UpdateOptionTicketShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.OptionStockTicketSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateOptionTicketShortcutList();
                                }

                            }
                        }
                        break;

                    case "ComplexTicket":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.ComplexOrderTicketSettings.ResetDefaultValue();

                            UpdateComplexTicketShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.ComplexOrderTicketSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateComplexTicketShortcutList();
                                }
                            }
                        }
                        break;

                    case "LevelII":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.L2Settings.ResetDefaultValue();

                            UpdateLevelIIShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.L2Settings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateLevelIIShortcutList();
                                }
                            }
                        }
                        break;

                    case "EquityBlotter":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.OrderBlotterWindowSettings.ResetDefaultValue();
                           UpdateBlotterShortcutList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.OrderBlotterWindowSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateBlotterShortcutList();
                                }
                            }
                        }
                        break;

                    case "OptionBlotter":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.BlotterOptionTradeWindowSettings.ResetDefaultValue();
                            UpdateBlotterOptionTradeShortcutsList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.BlotterOptionTradeWindowSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateBlotterOptionTradeShortcutsList();
                                }
                            }
                        }
                        break;

                    case "BlotterHistory":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.HistoricalOrdersWindowSettings.ResetDefaultValue();
                            UpdateBlotterHistoryShortcutsList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.HistoricalOrdersWindowSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateBlotterHistoryShortcutsList();
                                }
                            }
                        }
                        break;

                    // Locate has no shortcut list, so both the full and the per-property branches
                    // only touch settings.
                    case "Locate":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.LocateSettings.ResetDefaultValue();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.LocateSettings.ResetDefaultValueOfProperty(resetProp);
                            }
                        }
                        break;
                    case "EquityPosition":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.PositionWindowSettings.ResetDefaultValue();
                            UpdatePositionShortcutsList();
                           

                        }
                        else
                        {
                           
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.PositionWindowSettings.ResetDefaultValueOfProperty(resetProp);
                                if(resetProp == "ShortcutsList")
                                {
                                    UpdatePositionShortcutsList();
                                }
                            }
                        }
                        break;

                    case "OptionPosition":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.OptionPositionWindowSettings.ResetDefaultValue();
                            UpdateOptionPositionShortcutsList();

                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.OptionPositionWindowSettings.ResetDefaultValueOfProperty(resetProp);

                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateOptionPositionShortcutsList();
                                }
                            }
                        }
                        break;

                    case "EquityMktWatch":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.MktWatchSettings.ResetDefaultValue();
                            UpdatemktWatchShortcutsList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.MktWatchSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdatemktWatchShortcutsList();
                                }
                            }
                        }
                        break;
                    case "OptionMktWatch":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.OptMktWatchSettings.ResetDefaultValue();
                            UpdateOptMktWatchShortcutsList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.OptMktWatchSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdateOptMktWatchShortcutsList();
                                }
                            }
                        }
                        break;
                    // Filtered records settings have no shortcut list, so only settings are reset.
                    case "FilteredRecords":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.FilteredRecordsWindowSettings.ResetDefaultValue();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.FilteredRecordsWindowSettings.ResetDefaultValueOfProperty(resetProp);
                            }
                        }
                        break;
                    case "PortfolioSummary":
                        if (commandInfo.Args.Length == 0)
                        {
                            // reset all the properties in current tab
                            this.settings.PortfolioSummaryWindowSettings.ResetDefaultValue();
                            UpdatePortfolioSummaryShortcutsList();
                        }
                        else
                        {
                            //reset selected properties in current tab
                            foreach (string resetProp in commandInfo.Args)
                            {
                                this.settings.PortfolioSummaryWindowSettings.ResetDefaultValueOfProperty(resetProp);
                                if (resetProp == "ShortcutsList")
                                {
                                    UpdatePortfolioSummaryShortcutsList();
                                }
                            }
                        }
                        break;
                    // Chart and fee/commission always reset the whole section. Any property names
                    // in Args are ignored, and the confirmation is asked only when Args is empty.
                    case "Chart":
                        this.settings.ChartSettings.ResetDefaultValue();
                        break;
                    case "FeeAndCommission":
                        this.settings.FeeAndCommissionSetting.ResetDefaultValue();
                        break;
                    default:
                        // Unknown tab names are logged as errors and change nothing.
                        _logger.Error("Reset : {Command} tab is not find.", commandInfo.Command);
                        break;
                }
            }
        }

        #endregion
        /// <summary>
        /// Opens the add/edit hot-key dialog. Args[0] is the mode string: "Edit" needs the selected
        /// rows and this view model in Args[1] and Args[2]; any other string is treated as add and
        /// needs the view model in Args[1]. Arguments of the wrong type do nothing.
        /// </summary>
        public void OpenGlobalShortcutsWindow(CommandInfo commandInfo)
        {
            if (commandInfo != null && commandInfo.Args.Length >= 1)
            {
                if (commandInfo.Command == "AddHotKeyWindow" ||
                    commandInfo.Command == "EditHotKeyWindow")
                {
                    // A mode that is not a string becomes null here and the method returns without
                    // opening anything.
                    string mode = commandInfo.Args[0] as string;

                    if (mode != null)
                    {
                        // Edit Hot Key
                        bool isEdit = (mode == "Edit");

                        /* If on edit mode, our args become -->
                         * commandInfo.args[0] - "Edit"
                         * commandInfo.args[1] - itemrow
                         * commandInfo.args[2] - SettingTabsViewModel */

                        if (isEdit && commandInfo.Args.Length > 2)
                        {
                            // Only the first selected row is edited. If the selection is empty,
                            // FirstOrDefault yields null and the dialog is opened with no gesture
                            // selected.
                            if (commandInfo.Args[1] is ObservableCollection<HotKeyGesture>)
                            {
                                if (commandInfo.Args[2] is SettingTabsViewModel)
                                {
                                    ObservableCollection<HotKeyGesture> itemsRowData = commandInfo.Args[1] as ObservableCollection<HotKeyGesture>;
                                    SettingTabsViewModel SettingTabsViewModel = commandInfo.Args[2] as SettingTabsViewModel;

                                    // The dialog receives the result of Clone on that row, not the
                                    // row itself. The grid changes only when the dialog sends back
                                    // EditHotKeyData.
                                    WindowManager.Instance.ShowWindow("AddHotKeysWindow",
                                        CreateEditHotKeyWindow(itemsRowData.FirstOrDefault()?.Clone() as HotKeyGesture,
                                            SettingTabsViewModel, isEdit), false, true, false, "", true, null);
                                }
                            }

                        }

                        // Add Hot Key 
                        else if (!isEdit && commandInfo.Args.Length >= 2)
                        {
                            /* If on add mode, our args become -->
                             * commandInfo.args[0] - "Add"
                             * commandInfo.args[1] - SettingTabsViewModel */

                            if (commandInfo.Args[1] is SettingTabsViewModel)
                            {
                                // Add mode passes no gesture. The dialog gets only the owning view
                                // model and IsEdit = false.
                                SettingTabsViewModel SettingTabsViewModel = commandInfo.Args[1] as SettingTabsViewModel;
                                WindowManager.Instance.ShowWindow("AddHotKeysWindow",
                                    CreateAddHotKeyWindow(SettingTabsViewModel, isEdit), false, true, false, "", true, null);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates the dialog view model through ViewModelSource so that it gets the POCO
        /// behaviour, pre-filled with the gesture to edit and a back-reference used to send the
        /// result back here.
        /// </summary>
        private object CreateEditHotKeyWindow(HotKeyGesture hotKeyGestures, SettingTabsViewModel SettingTabsViewModel, bool IsEdit)
        {
            return ViewModelSource.Create(() => new AddHotKeysWindowViewModel()
            {
                SelectedHotKeyGestures = hotKeyGestures,
                SettingTabsViewModel = SettingTabsViewModel,
                IsEdit = IsEdit
            });
        }
        /// <summary>
        /// Same as the edit factory but without a selected gesture, for creating a new hot key.
        /// </summary>
        private object CreateAddHotKeyWindow(SettingTabsViewModel SettingTabsViewModel, bool IsEdit)
        {
            return ViewModelSource.Create(() => new AddHotKeysWindowViewModel()
            {
                SettingTabsViewModel = SettingTabsViewModel,
                IsEdit = IsEdit
            });
        }

        // Add & Delete Global Shortcut Key
        public void AddUpdateDeleteGlobalShortcutsHotKey(CommandInfo commandInfo)
        {
            // Applies a hot-key change from the dialog or grid to both HotKeysShortcutsList and
            // ConsolidatedShortCuts, then replaces the settings list with the current hot keys.
            // Paths that exit early with return skip that save.
            switch (commandInfo.Command)
            {
                // Add Hot Key 
                case "AddHotKeyData":
                    {
                        // Add layout: Args[1] is the new gesture and Args[3] is the dialog's
                        // message service, which is used instead of this view model's own.
                        if (commandInfo.Args.Length > 2)
                        {
                            if (commandInfo.Args[1] is HotKeyGesture)
                            {
                                if (commandInfo.Args[3] is ICustomMessageBoxService)
                                {
                                    HotKeyGesture newHotKeyData = commandInfo.Args[1] as HotKeyGesture;
                                    ICustomMessageBoxService MessageBoxService = commandInfo.Args[3] as ICustomMessageBoxService;

                                    foreach (HotKeyGesture hotGes in HotKeysShortcutsList)
                                    {
                                        // Names are compared ignoring case and surrounding spaces.
                                        // For example, " Buy All " clashes with "buy all". A clash
                                        // shows an error and returns before anything is added or
                                        // saved.
                                        if (hotGes.HotKeyName.ToLower().Trim() == newHotKeyData.HotKeyName.ToLower().Trim())
                                        {
                                            MessageBoxService.ShowMessage("Shortcut with same name already exists. Shortcut Name should be Unique!",
                                                "Error", MessageButton.OK, MessageIcon.Error);
                                            return;
                                        }
                                    }

                                    HotKeysShortcutsList.Add(newHotKeyData);
                                    ConsolidatedShortCuts.Add(newHotKeyData);
                                }
                            }
                        }
                    }
                    break;

                // Edit Hot Key Row Data
                case "EditHotKeyData":
                    {
                        // Edit layout: Args[1] is the old gesture, Args[2] the edited one and
                        // Args[4] the dialog's message service.
                        if (commandInfo.Args.Length > 2)
                        {
                            object oldData = commandInfo.Args[1];
                            if (commandInfo.Args[1] is HotKeyGesture)
                            {
                                if (commandInfo.Args[2] is HotKeyGesture)
                                {
                                    if (commandInfo.Args[4] is ICustomMessageBoxService)
                                    {
                                        HotKeyGesture oldHotKeyData = oldData as HotKeyGesture;
                                        HotKeyGesture newHotKeyData = commandInfo.Args[2] as HotKeyGesture;
                                        ICustomMessageBoxService MessageBoxService = commandInfo.Args[4] as ICustomMessageBoxService;

                                        // The uniqueness scan runs only when the name changed,
                                        // using an exact comparison. Keeping the name lets the row
                                        // skip the scan that would otherwise match itself, and a
                                        // change in letter case alone also skips it.
                                        if (oldHotKeyData.HotKeyName != newHotKeyData.HotKeyName)
                                        {
                                            foreach (HotKeyGesture hotGes in HotKeysShortcutsList)
                                            {
                                                if (hotGes.HotKeyName.ToLower().Trim() == newHotKeyData.HotKeyName.ToLower().Trim())
                                                {
                                                    MessageBoxService.ShowMessage("Shortcut with same name already exists. Shortcut Name should be Unique!",
                                                        "Error", MessageButton.OK, MessageIcon.Error);
                                                    return;
                                                }
                                            }
                                        }

                                        // remove data from old hotkey gestures 
                                        HotKeyGesture oldHotKeyDataToBeRemoved = HotKeysShortcutsList.FirstOrDefault(x => x.HotKeyName == oldHotKeyData.HotKeyName);
                                        // The row is found again by its old name because the
                                        // dialog worked on a clone. The edited gesture is then
                                        // appended, so an edited row moves to the end of the list.
                                        HotKeysShortcutsList.Remove(oldHotKeyDataToBeRemoved);
                                        ConsolidatedShortCuts.Remove(oldHotKeyDataToBeRemoved);

                                        // Add New Hot Key Gesture
                                        HotKeysShortcutsList.Add(newHotKeyData);
                                        ConsolidatedShortCuts.Add(newHotKeyData);
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Delete Hot Key Row Data
                case "DeleteHotKey":
                    {
                        if (commandInfo.Args.Length > 2)
                        {
                            // Delete layout: the row to remove is Args[2].
                            if (commandInfo.Args[2] is HotKeyGesture)
                            {
                                HotKeyGesture ItemRow = commandInfo.Args[2] as HotKeyGesture;
                                HotKeysShortcutsList.Remove(ItemRow);
                                ConsolidatedShortCuts.Remove(ItemRow);
                            }
                        }
                    }
                    break;

                // Delete All Hot Key From List
                case "DeleteAllHotKey":
                // Default button is No. Only an explicit Yes removes the hot keys from the
                // consolidated collection and then clears the list.
                if (MessageBox.Show("Are you sure you want to delete all the hot keys?", "Confirmation required",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
                    == MessageBoxResult.Yes)
                {
                    // The hot-key entries are removed from the consolidated collection before the
                    // source list is cleared; after Clear there would be nothing left to remove
                    // by.
                    this.ConsolidatedShortCuts.RemoveMany(HotKeysShortcutsList);
                    HotKeysShortcutsList.Clear();
                }
                break;

            }
            // Save HotKey Setting
            settings.ShortcutHotKeysSettings.HotKeyGesturesList.Clear();
            // Runs after every case, so settings always mirror the current list. For example,
            // after DeleteAllHotKey is confirmed the stored list becomes empty.
            settings.ShortcutHotKeysSettings.HotKeyGesturesList.AddRange(HotKeysShortcutsList);
        }

        /// <summary>
        /// The font collection is disposed by the using block once the family names have been
        /// copied as strings.
        /// </summary>
        public void PopulateFontFamily(ObservableCollection<string> list)
        {
            using (InstalledFontCollection collection = new InstalledFontCollection())
            {
                list.Add("Default");
                foreach (var v in collection.Families)
                {
                    list.Add(v.Name);
                }
            }
        }

        /// <summary>
        /// Produces 10 entries: "Default" (value 12), 8, 9, 10, 11, 13, then the loop adds 14, 16,
        /// 18 and 20 (i = 14 → 16 → 18 → 20, stopping before 22). The size 12 appears only as
        /// Default.
        /// </summary>
        private void PopulateFontSizeList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("Default", 12, list);
            AddProperty("8", 8, list);
            AddProperty("9", 9, list);
            AddProperty("10", 10, list);
            AddProperty("11", 11, list);
            AddProperty("13", 13, list);
            for (var i = 14; i < 21; i = i + 2)
            {
                AddProperty(i.ToString(), i, list);
            }
        }
        /// <summary>
        /// The value is the enum member's name as a string, for example "Arrow", so this list uses
        /// the string overload of AddProperty.
        /// </summary>
        private void PopulatePriceChangeIndicatorsList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("Arrows Only", PriceTrendIndicators.Arrow.ToString(), list);
            AddProperty("Colors Only", PriceTrendIndicators.Colors.ToString(), list);
            AddProperty("Both Arrows and Colors", PriceTrendIndicators.Both.ToString(), list);
        }
        /// <summary>
        /// The value is the OrderDataLocation enum itself, which selects the enum-typed overload of
        /// AddProperty.
        /// </summary>
        private void PopulateOrderDataLocationList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("Top", OrderDataLocation.Top, list);
            AddProperty("Price Level", OrderDataLocation.PriceLevel, list);
            AddProperty("Bottom", OrderDataLocation.Bottom, list);
        }

        /// <summary>
        /// Produces seven entries with 0 to 6 decimals. The value is the format letter followed by
        /// the count; for example, IsCurrency true with "c" gives the label "$ 1,234,567.00" and
        /// the value "c2".
        /// </summary>
        private void GetFormatList(bool IsCurrency, string format, ObservableCollection<ExpandoObject> list)
        {
            string currencySymbol = string.Empty;
            if (IsCurrency)
            {
                currencySymbol = "$ ";
            }

            AddProperty(currencySymbol + "1,234,567", format + 0, list);
            AddProperty(currencySymbol + "1,234,567.0", format + 1, list);
            AddProperty(currencySymbol + "1,234,567.00", format + 2, list);
            AddProperty(currencySymbol + "1,234,567.000", format + 3, list);
            AddProperty(currencySymbol + "1,234,567.0000", format + 4, list);
            AddProperty(currencySymbol + "1,234,567.00000", format + 5, list);
            AddProperty(currencySymbol + "1,234,567.000000", format + 6, list);
        }
        /// <summary>
        /// The same as the numeric list but limited to 0–4 decimals. It never adds a currency
        /// prefix because currencySymbol stays empty.
        /// </summary>
        private void GetVolGreekFormatList(string format, ObservableCollection<ExpandoObject> list)
        {
            string currencySymbol = string.Empty;
            AddProperty(currencySymbol + "1,234,567", format + 0, list);
            AddProperty(currencySymbol + "1,234,567.0", format + 1, list);
            AddProperty(currencySymbol + "1,234,567.00", format + 2, list);
            AddProperty(currencySymbol + "1,234,567.000", format + 3, list);
            AddProperty(currencySymbol + "1,234,567.0000", format + 4, list);
        }

        /// <summary>
        /// Quantity values use custom .NET patterns. "#" is an optional digit and the comma turns
        /// on digit grouping, so "###,###,###0.##" prints 1234.5 as "1,234.5", dropping the
        /// trailing zero that the label shows.
        /// </summary>
        private void GetFormatList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("123,456,789", "###,###,###0", list);
            AddProperty("123,456,789.0", "###,###,###0.#", list);
            AddProperty("123,456,789.00", "###,###,###0.##", list);
            AddProperty("123,456,789.000", "###,###,###0.###", list);
            AddProperty("123,456,789.0000", "###,###,###0.####", list);
            AddProperty("123,456,789.00000", "###,###,###0.#####", list);
            AddProperty("123,456,789.000000", "###,###,###0.######", list);
        }

        /// <summary>
        /// Builds a dynamic row with DisplayMember and ValueMember members. The three overloads
        /// differ only in the stored type of ValueMember: string, int or OrderDataLocation.
        /// </summary>
        private void AddProperty(string val1, string Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic d = new ExpandoObject();
            d.DisplayMember = val1;
            d.ValueMember = Val2;
            list.Add(d);
        }
        private void AddProperty(string val1, int Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic d = new ExpandoObject();
            d.DisplayMember = val1;
            d.ValueMember = Val2;
            list.Add(d);
        }
        private void AddProperty(string val1, OrderDataLocation Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic d = new ExpandoObject();
            d.DisplayMember = val1;
            d.ValueMember = Val2;
            list.Add(d);
        }

        #endregion

        #region VerifyHBShorCutKey
        /// <summary>
        /// Returns true, after an error message, when the pressed keys match either shortcut of any
        /// HBSettingsManager entry. The match is on the text "modifiers + key", so an unmodified F5
        /// is compared as "None + F5".
        /// </summary>
        private bool VerifyHBShortCutKey(KeyEventArgs e)
        {

            MyKeyGestures myKeyGestures = new MyKeyGestures();

            myKeyGestures.modifiers = e.KeyboardDevice.Modifiers;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so the
            // actual key is taken from there.
            myKeyGestures.key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            myKeyGestures.displayString = $"{myKeyGestures.modifiers} + {KeyGestureToKeyConverter.KeyGestureToKey(myKeyGestures.modifiers, myKeyGestures.key)}";

            foreach (HBSettings hBSettingsItem in HBSettingsManager.Instance)
            {
                if (hBSettingsItem.HBShortCut1.displayString == myKeyGestures.displayString
                   || ((hBSettingsItem.HBShortCut2.displayString == myKeyGestures.displayString)))
                {
                    MessageBoxService.ShowMessage("Shortcut already exist",
                        "Error", MessageButton.OK, MessageIcon.Error);
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region KeyDown
        /// <summary>
        /// Marking the event handled stops the key from reaching the editor it came from. Tab and
        /// Backspace are still swallowed but do not record a gesture. Window-level grids use this
        /// handler with FromApp = false.
        /// </summary>
        public void KeyDown(KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Tab || e.Key == Key.Back)
                return;
            GetKeyGesture(e, false);
        }
        /// <summary>
        /// Level II handler. It also rejects gestures that clash with HB settings shortcuts before
        /// recording them.
        /// </summary>
        public void L2KeyDown(KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Tab || e.Key == Key.Back)
                return;

            if (!VerifyHBShortCutKey(e))
                GetKeyGesture(e, false);
        }
        /// <summary>
        /// Global shortcut grid handler. FromApp = true makes conflict checks search window-level
        /// shortcuts instead of the application list.
        /// </summary>
        public void AppKeyDown(KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Tab || e.Key == Key.Back)
                return;

            GetKeyGesture(e, true);
        }
        #endregion
        /// <summary>
        /// Compares shortcut text after removing all whitespace, so "Control + B" matches
        /// "Control+B". When FromApp is true it searches the consolidated window-level collection;
        /// otherwise it searches the global application list.
        /// </summary>
        private bool IsAlreadyExist(string Shortcut, bool FromApp)
        {
            if (FromApp)
                return ConsolidatedShortCuts.ToList().Find(x
                    => Regex.Replace(x.ShortCut, @"\s", "") == Regex.Replace(Shortcut, @"\s", "")) != null;
            else
                return AppShortcutsList.ToList().Find(x
                    => Regex.Replace(x.ShortCut, @"\s", "") == Regex.Replace(Shortcut, @"\s", "")) != null;
        }
        /// <summary>
        /// Reports a shortcut as taken at either level by searching both the application list and
        /// the consolidated window list.
        /// </summary>
        public bool IsAlreadyExist(string Shortcut)
        {
            return IsAlreadyExist(Shortcut, false) || IsAlreadyExist(Shortcut, true);
        }

        /// <summary>
        /// Finds the grid being edited by treating the event source's parent as a DevExpress data
        /// control and its ItemsSource as a MyKeyGestures collection; any other layout throws on
        /// these casts. It then checks that grid for the same shortcut text, ignoring whitespace.
        /// </summary>
        private bool IsAlreadyExistOnSameLevel(KeyEventArgs e, string command)
        {
            // This will check whether a Item already exists in shortcut list
            ObservableCollection<MyKeyGestures> shortCutList
                = (ObservableCollection<MyKeyGestures>)((DevExpress.Xpf.Grid.DataControlBase)
                (((FrameworkElement)e.Source).Parent)).ItemsSource;

            // The incoming text has its whitespace removed once here, and each row's ShortCut has
            // it removed inside the loop, so spacing differences never stop a match.
            command = Regex.Replace(command, @"\s", "");
            foreach (var myKeyGestures in shortCutList)
            {
                if (Regex.Replace(myKeyGestures.ShortCut, @"\s", "") == command)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a key press into a shortcut for SelectedItemRow. It rejects reserved patterns and
        /// unmodified ordinary keys, ignores a modifier pressed on its own, refuses duplicates in
        /// the same grid, and asks before allowing a clash with the other level.
        /// </summary>
        public void GetKeyGesture(KeyEventArgs e, bool FromApp)
        {
            if (this.SelectedItemRow == null)
                return;

            string display = "";
            MyKeyGestures myKeyGestures = new MyKeyGestures();

            myKeyGestures.modifiers = e.KeyboardDevice.Modifiers;

            myKeyGestures.key = (e.Key == Key.System) ? e.SystemKey : e.Key;

            // This is either Control alone with an excluded key (for example Ctrl+C), or Shift
            // alone with a non-function key (for example Shift+A). Combinations such as
            // Control+Shift+C equal neither value and pass. Shift pressed by itself passes because
            // LeftShift and RightShift are in functionKeys.
            if (((myKeyGestures.modifiers == ModifierKeys.Control) && (excludedKeys.Contains(myKeyGestures.key))
                || (((myKeyGestures.modifiers == ModifierKeys.Shift) && (!functionKeys.Contains(myKeyGestures.key)))
                && (myKeyGestures.key != Key.None))))
            {

                var MessageBoxService = this.MessageBoxService;
                MessageBoxService.ShowMessage($"This {myKeyGestures.modifiers.ToString()} + {KeyGestureToKeyConverter.KeyGestureToKey(myKeyGestures.modifiers, myKeyGestures.key)} Key pattern is the reserved pattern.", "Error", MessageButton.OK, MessageIcon.Error);
                return;
            }
            // A key with no modifier is allowed only from functionKeys, so F5 passes and A is
            // rejected.
            if ((myKeyGestures.modifiers == ModifierKeys.None)
                && (myKeyGestures.key != Key.None)
                && (!functionKeys.Contains(myKeyGestures.key)))
            {
                MessageBoxService.ShowMessage("Shortcut should be set with Alt or Control modifier.", "Error", MessageButton.OK, MessageIcon.Error);
                return;
            }

            // A modifier key pressed by itself arrives as the key. It is cleared to None so it
            // produces a modifiers-only gesture, which is dropped further down.
            if ((myKeyGestures.key == Key.LeftShift) || (myKeyGestures.key == Key.RightShift)
                || (myKeyGestures.key == Key.LeftCtrl) || (myKeyGestures.key == Key.RightCtrl)
                || (myKeyGestures.key == Key.LeftAlt) || (myKeyGestures.key == Key.RightAlt))
            {
                myKeyGestures.key = Key.None;
            }

            // For example, Control+Shift+A gives "Control, Shift + …" because the flags enum
            // prints combined modifiers separated by commas. The key part comes from
            // KeyGestureToKeyConverter.
            if (myKeyGestures.modifiers != ModifierKeys.None && myKeyGestures.key != Key.None)
            {
                display = myKeyGestures.modifiers.ToString() + " + "
                    + KeyGestureToKeyConverter.KeyGestureToKey(myKeyGestures.modifiers, myKeyGestures.key);
            }
            else if (myKeyGestures.modifiers != ModifierKeys.None && myKeyGestures.key == Key.None)
            {
                display = myKeyGestures.modifiers.ToString();
            }
            else if (myKeyGestures.modifiers == ModifierKeys.None && myKeyGestures.key != Key.None)
            {
                // Only reachable with function keys, because other unmodified keys were rejected
                // above.
                display = KeyGestureToKeyConverter.KeyGestureToKey(myKeyGestures.modifiers, myKeyGestures.key);
            }

            // Pressing only modifiers, such as holding Ctrl before the letter, must not overwrite
            // the row. Returning here waits for the full combination.
            if (myKeyGestures.modifiers != ModifierKeys.None && myKeyGestures.key == Key.None)
                return;

            // Duplicates within the same grid are always refused. Clashes across levels can be
            // overridden after confirmation.
            if (IsAlreadyExistOnSameLevel(e, display))
            {
                MessageBoxService.ShowMessage("Shortcut key already exist", "Error", MessageButton.OK, MessageIcon.Error);
                return;
            }

            if (IsAlreadyExist(display, FromApp))
            {
                string ShortcutExistMsg = "Shortcut ( " + display +
                    " ) already exist for the other window and window's shortcut" +
                    " will override the application shortcut, Would you like to override?";

                // The wording depends on direction. A global shortcut clashing with a window
                // shortcut is warned that the window shortcut wins, while a window shortcut
                // clashing with a global one is simply asked to confirm.
                if (!FromApp)
                    ShortcutExistMsg = "Shortcut ( " + display +
                        " ) already exist in application level shortcut, Are you sure you want" +
                        " to set this shortcut?";

                if (SelectedItemRow != null)
                {
                    // BeginEdit before the prompt, then EndEdit or CancelEdit, brackets the change
                    // so that declining leaves the row as it was.
                    this.SelectedItemRow.BeginEdit();
                    if (MessageBoxService.ShowMessage(ShortcutExistMsg,
                        "Warning", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                    {
                        SelectedItemRow.ShortCut = display;
                        SelectedItemRow.key = myKeyGestures.key;
                        SelectedItemRow.modifiers = myKeyGestures.modifiers;
                        this.SelectedItemRow.EndEdit();
                    }
                    else
                    {
                        this.SelectedItemRow.CancelEdit();
                    }
                }
            }
            else
            {
                // No conflict: the row is updated directly, without the edit bracketing used for
                // the confirmed path.
                SelectedItemRow.ShortCut = display;
                SelectedItemRow.key = myKeyGestures.key;
                SelectedItemRow.modifiers = myKeyGestures.modifiers;
            }
        }
    }
    #endregion
}
