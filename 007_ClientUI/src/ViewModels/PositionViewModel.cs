/*
 * Feeds a real-time grid of equity positions from a streaming provider and drives it through the
 * Parameter property. A string Parameter ("Default", "PaginationFilter", a firm name or a filter
 * query) is turned into a QueryRequest in OnParameterChanged. Assigning that request re-enters
 * OnParameterChanged, which subscribes to the provider's cache and mirrors its adds and removes
 * into SourceList, the list behind the RealTimeSource bound to the grid. UnSubscribeData must run
 * while Parameter still holds the old request, so the provider can drop that query before a new
 * one is set. The parent screen's property changes and the restored state both decide which string
 * is assigned next. Focused-row copies feed the double-click and shortcut actions sent through
 * ActionManager and the symbol published to linked windows.
 */
#pragma warning disable CA1416

using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Settings;
using DevExpress.Data;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.ChunkList;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DynamicData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Client.Global.CustomCollections;
using NLog;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// Class that describes the Position view model.
    /// </summary>
    [POCOViewModel]
    public class PositionViewModel : StateAwareViewModel, IDefaultInputBinding, DevExpress.Mvvm.ISupportParameter, DevExpress.Mvvm.ISupportParentViewModel
    {
        #region - Fields -

        /// <summary>
        /// One named logger shared by every method; messages use structured templates that carry
        /// the class and method names.
        /// </summary>
        readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Stream from the provider cache into SourceList. UnSubscribeData disposes it and sets it
        /// to null before callers switch to another query.
        /// </summary>
        private IDisposable gridDataSubscription;
        /// <summary>
        /// Provider connection-state stream. It is reassigned each time a QueryRequest is applied
        /// and disposed in Closing.
        /// </summary>
        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Subscription for the current link color, created in SubscribeForLinked and disposed in
        /// UnSubscribeForLinked.
        /// </summary>
        private IDisposable linkedWindowSubscription;

        #endregion - Fields -

        #region - Public Propeties -

        /// <summary>
        /// Carries either a symbolic string selector or a concrete QueryRequest. Because the
        /// property is virtual, the DevExpress POCO proxy calls OnParameterChanged after each
        /// change, so assigning it is what starts a load.
        /// </summary>
        public virtual object Parameter { get; set; }

        /// <summary>
        /// Get or set currently selected row index.
        /// It is part of the preservable state.
        /// </summary>
        public virtual int FocusedRowIndex { get; set; }

        /// <summary>
        /// Position of the copy of the underlying object represented by focused row.
        /// </summary>
        public virtual PositionWithMKTDataObject FocusedRowUnderlyingObjectCopy { get; set; }

        /// <summary>
        /// Not virtual, so the POCO proxy raises no change notification for it. UpdateRowCopy sets
        /// it to a clone of the row's Position, or to null when the row has none.
        /// </summary>
        public Position FocusedPositionRowObjectCopy { get; set; }

        /// <summary>
        /// Backing source collection.
        /// </summary>
        public ChunkList<PositionWithMKTDataObject> SourceList { get; set; } = new ChunkList<PositionWithMKTDataObject>(100, true, true);

        /// <summary>
        /// Real time data source needed by real time bound grid internally.
        /// Concrete class is taken without interface because real time property newly group property definitions are not supported yet.
        /// </summary>
        public RealTimeSource Data { get; set; } = new RealTimeSource();

        /// <summary>
        /// Get or set Flyout window view model.
        /// </summary>
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }

        /// <summary>
        /// Indication whether mouse double click column popuate Input widow with text box or not.
        /// </summary>
        public virtual bool isModify { get; set; }

        /// <summary>
        /// Get currency format calculated from Position window settings.
        /// </summary>
        public virtual string CurrencyFormat { get; set; }

        /// <summary>
        /// Get or set culture information based on selected setting in Position DataGrid.
        /// </summary>
        public virtual System.Globalization.CultureInfo CultureInfoCurrency { get; set; }

        /// <summary>
        /// get or set isRowFocoused is to identity mouse leave with in Window screen.
        /// </summary>
        public virtual bool isRowFocoused { get; set; }

        /// <summary>
        /// Get or set whether the account is shown.
        /// </summary>
        public virtual bool ShowAccount { get; set; } = true;

        /// <summary>
        /// Get or set Symbol to search.
        /// </summary>
        public virtual string Symbol { get; set; } = "";

        /// <summary>
        /// Get or set Provider ConnectionState Change.
        /// status when connection state changes.
        /// </summary>
        public virtual int ConnectionState { get; set; }

        /// <summary>
        /// Position window settings information.
        /// </summary>
        public virtual PositionWindowSettings PositionWindowSettings { get; set; }

        /// <summary>
        /// Get or set DefaultInputBindings.
        /// </summary>
        public InputBindingCollection DefaultInputBindings { get; set; }

        /// <summary>
        /// Get or set query to subscribe task when modify Position.
        /// </summary>
        public virtual string UpdateParamQuery { get; set; }

        /// <summary>
        /// Get or set PositionScreenView Model.
        /// </summary>
        public virtual object ParentViewModel { get; set; }

        /// <summary>
        /// Get or set firms belongs to account in Position Record.
        /// </summary>
        public virtual List<string> Firms { get; set; }

        /// <summary>
        /// Get or set SearchedString text to filter Firms.
        /// </summary>
        public virtual string SearchedString { get; set; }

        /// <summary>
        /// Get or set Selected Firm Name.
        /// </summary>
        public virtual string SelectedFirm { get; set; }

        /// <summary>
        /// Get or set Filtered Firm Name.
        /// </summary>
        public virtual string FilteredFirm { get; set; }

        /// <summary>
        /// Get or set Firm Accounts.
        /// </summary>
        public virtual List<string> FirmAccounts { get; set; }

        /// <summary>
        /// Get Last selected Firm.
        /// </summary>
        public string LastSelectedFirm { get; set; }

        /// <summary>
        /// Get indication whether showing firm position.
        /// </summary>
        public virtual bool ShowFirmPosition { get; set; }

        /// <summary>
        /// Get indication whether filter equity query is applied or not.
        /// </summary>
        public virtual bool IsFiltered { get; set; }

        /// <summary>
        /// Get filter query for filtering records in Position.
        /// </summary>
        public virtual string FilteredQuery { get; set; }

        /// <summary>
        /// Get or set for Fetching only 100 records if pagination is allowed.
        /// </summary>
        public virtual bool IsPaginationAllow { get; set; }

        /// <summary>
        /// Get or set collections of accounts.
        /// </summary>
        public virtual List<object> Account { get; set; } = null;

        /// <summary>
        /// Get or set search keyword  for filtering position
        /// </summary>
        public string FilterKeyword { get; set; }

        /// <summary>
        /// Get or set predicate for filter query for two or more firm accounts
        /// </summary>
        public string Predicate { get; set; }

        /// <summary>
        /// Get or set type of position window
        /// </summary>
        public virtual PositionViewType PositionViewType { get; set; }

        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        private string selectedColor { get; set; }

        #endregion - Public Propeties -



        public void Onload()
        {
        }



        #region - Constructor -



        /// <summary>
        /// Initializes a new instance of the <see cref="PositionViewModel"/> class.
        /// </summary>
        public PositionViewModel()
        {
            // The constructor order matters: the firm list, data source and settings must exist
            // before any state restore or parameter change reads them.
            _logger.Info("{Class} : {Method}, Loading Position Window.", nameof(PositionViewModel), nameof(PositionViewModel));

            Name = "PositionViewModel";

            // Fills Firms from static account data now, so SetState and OnCheckedChanged can check
            // and pick firms from it.
            GetFirms();

            // The grid reads rows through the RealTimeSource. Every add or remove on SourceList
            // therefore reaches the view without rebinding.
            Data.DataSource = SourceList;

            // Uses the shared settings instance, so the Textformat handler wired below also sees
            // edits made by other windows.
            PositionWindowSettings = Managers.Settings.Instance.PositionWindowSettings;

            // -1 means no row is focused yet.
            FocusedRowIndex = -1;

            FlyoutDataContext = new FlyoutViewModel(PositionWindowSettings.FlyoutControlSettings);

            // With CurrencyNegativePattern 0, negative amounts render in parentheses, e.g. -1234.5
            // shows as ($1,234.50) instead of with a minus sign.
            CultureInfoCurrency = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            CultureInfoCurrency.NumberFormat.CurrencyNegativePattern = 0;
            // A separate culture is built only to derive the format string. For en-US with
            // settings "C2", generateCurrencyFormat returns "$#,###0.00;($#,###0.00)".
            CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            culture.NumberFormat.CurrencyNegativePattern = 0;
            CurrencyFormat = generateCurrencyFormat(PositionWindowSettings.Textformat.CurrencyFormat, culture);
            // Any property change on the text-format settings regenerates CurrencyFormat.
            PositionWindowSettings.Textformat.PropertyChanged += OnPositionWindowSettings_PropertyChanged;

            ((INotifyPropertyChanged)this).PropertyChanged += PositionViewModel_PropertyChanged;

            // XtraLocalizer<GridControlStringId>.Active is static, so this replaces the grid
            // strings for every DevExpress grid in the process, not just this one.
            DevExpress.Utils.Localization.XtraLocalizer<GridControlStringId>.Active = new GridControlLocalizerEx();
        }

        #region - Search and  Clear Methods-

        /// <summary>
        /// Applies the Symbol and Account search as a paginated filter query. It reads the current
        /// query type from the active QueryRequest.
        /// </summary>
        public virtual void Search()
        {
            QueryType _queryType = (QueryType)(Parameter as QueryRequest).QueryType;

            // With neither a symbol nor an account there is nothing to filter on. If filtered
            // results are on screen, Clear reverts them; otherwise the current stream stays.
            if (string.IsNullOrEmpty(Symbol))
            {
                if (Account == null || Account.Count < 1)
                {
                    if (_queryType == QueryType.PaginationFilterEquityPositions)
                    {
                        Clear();
                    }
                    return;
                }
            }

            string filterKeyword = UIHelper.GetFilterQueryForPagination(Symbol, Account, null, null, null);

            // The same keyword would resubscribe the same query, so a repeated search does
            // nothing.
            if (FilterKeyword == filterKeyword) return;

            // This must run before Parameter changes, because UnSubscribeData reads the old
            // QueryRequest to tell the provider which query to drop.
            UnSubscribeData();

            // Set before Parameter because OnParameterChanged reads FilterKeyword for both the
            // update query and the cache key.
            FilterKeyword = filterKeyword;

            // The string selector makes OnParameterChanged build the
            // PaginationFilterEquityPositions request.
            Parameter = "PaginationFilter";
        }

        /// <summary>
        /// Resets the search. On the unpaginated EquityPositions stream no filter query is active,
        /// so only the fields are cleared and the stream keeps running.
        /// </summary>
        public virtual void Clear()
        {
            if ((Parameter as QueryRequest).QueryType == (int)QueryType.EquityPositions)
            {
                ClearFilterFields();
            }
            else
            {

                // Any other query, e.g. a pagination filter, is unsubscribed first and then
                // replaced by the default selector.
                UnSubscribeData();

                ClearFilterFields();

                Parameter = "Default";
            }
        }
        private void ClearFilterFields()
        {
            // Emptying FilterKeyword also makes a later OnCheckedChanged choose "Default" over
            // "PaginationFilter". The next Search compares against "".
            Symbol = "";
            Account = null;
            FilterKeyword = "";
        }

        #endregion - FilterQuery Methods-

        /// <summary>
        /// Rebuilds CurrencyFormat from a fresh en-US culture with parenthesised negatives, the
        /// same way the constructor does.
        /// </summary>
        private void OnPositionWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            culture.NumberFormat.CurrencyNegativePattern = 0;
            CurrencyFormat = generateCurrencyFormat(PositionWindowSettings.Textformat.CurrencyFormat, culture);
        }

        #endregion

        #region - Subscribe and Clear Data -

        /// <summary>
        /// Tears down the window. Both the connection stream and the RealTimeSource are disposed
        /// before UnSubscribeData clears the rows and releases the provider query; the link to
        /// other windows is removed last.
        /// </summary>
        public void Closing()
        {
            _logger.Info("{Class} : {Method}, Shutting down the Position window.", nameof(PositionViewModel), nameof(Closing));
            connectionStateSubscription?.Dispose();
            Data?.Dispose();
            UnSubscribeData();

            UnSubscribeForLinked();
        }

        /// <summary>
        /// Stops the current data stream, empties the grid and asks the provider to drop the active
        /// query.
        /// </summary>
        private void UnSubscribeData()
        {
            gridDataSubscription?.Dispose();
            // Set to null so that a later call does not dispose the same subscription again.
            gridDataSubscription = null;

            SourceList.Clear();

            // Only a QueryRequest has a provider-side subscription. When Parameter is still a
            // string selector, only the local list is cleared.
            QueryRequest queryRequest = Parameter as QueryRequest;
            if (queryRequest is not null)
            {
                QueryType queryType = (QueryType)queryRequest.QueryType;
                string querykey = queryRequest.QueryObject.InnerQuery.QueryObject.QueryKey;
                // The unsubscribe request is built from the same query type and query key that
                // were used to subscribe, so custom keys such as "EquityFirmPositions_<firm>" are
                // matched.
                QueryRequest unSubscribeQueryRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest(queryType, querykey);

                IStreamableDataProvider<QueryDetail> _provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unSubscribeQueryRequest.Provider);
                // The provider lookup can return null, in which case nothing is sent.
                _provider?.UnSubscribe(unSubscribeQueryRequest.QueryObject.InnerQuery.QueryObject);
            }
        }
        #endregion - Subscribe and Clear Data -

        #region - Parameter Event Method Overrides -

        /// <summary>
        /// Runs in two passes. A string Parameter is mapped to a QueryRequest, and that assignment
        /// re-enters this method, which then subscribes. UpdateParamQuery keeps the string mode so
        /// OnCheckedChanged can tell whether the default stream is showing.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            try
            {
                _logger.Info("{Class} : {Method}, Fetching data from the provider.", nameof(PositionViewModel), nameof(OnParameterChanged));
                if (Parameter is string)
                {
                    _logger.Info("{Class} : {Method}, Setting Parameter for Position.", nameof(PositionViewModel), nameof(OnParameterChanged));

                    // "Default" picks the paginated or the full equity stream, depending on the
                    // pagination permission set from the view type.
                    if ((string)Parameter == "Default")
                    {
                        UpdateParamQuery = Parameter as string;
                      
                        if (IsPaginationAllow)
                        {
                            Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationEquityPositions);
                        }
                        else
                        {
                            Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.EquityPositions);
                        }

                    }

                    else if ((string)Parameter == "PaginationFilter")
                    {
                        // The custom key embeds the keyword, e.g.
                        // "PaginationFilterEquityPositions_<keyword>". Each distinct search is
                        // therefore a separate cache on the provider, and UnSubscribeData can
                        // remove exactly that one.
                        UpdateParamQuery = Parameter as string;

                        Parameter = QueryGenerator
                                        .Instance
                                        .GetContinousQueryRequest(
                                            QueryType.PaginationFilterEquityPositions,
                                            updateQuery: FilterKeyword,
                                            customQueryKey: $"{QueryType.PaginationFilterEquityPositions}_{FilterKeyword}");
                    }

                    else if ((string)Parameter == SelectedFirm)
                    {
                        // Builds a filter for the firm's BoothID with an empty ACCOUNT. Single
                        // quotes are doubled to keep the literal intact, e.g. O'Neil becomes
                        // 'O''Neil'.
                        UpdateParamQuery = $"(BoothID = '{SelectedFirm?.Replace("'", "''")}'  AND ACCOUNT='')";

                        Parameter = QueryGenerator.Instance.GetContinousQueryRequest(
                                            QueryType.EquityFirmPositions,
                                            updateQuery: UpdateParamQuery,
                                            customQueryKey: $"{QueryType.EquityFirmPositions}_{SelectedFirm}");
                    }
                    else
                    {
                        // Any other string is taken as a raw filter query. Its cache key uses
                        // Predicate, so Predicate must already hold the matching value, as
                        // SetState arranges.
                        UpdateParamQuery = Parameter as string;
                        Parameter = QueryGenerator
                                        .Instance
                                        .GetContinousQueryRequest(
                                            QueryType.FilteredPositionRecords,
                                            updateQuery: UpdateParamQuery,
                                            customQueryKey: $"{QueryType.FilteredPositionRecords}_{Predicate}");
                    }
                }
                else
                {
                    if (Parameter is QueryRequest queryRequest)
                    {
                        // The provider is looked up by the name carried in the request.
                        IStreamableDataProvider<QueryDetail> _provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);

                        // start the process to listen to provider connection state changes...
                        connectionStateSubscription = _provider.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = ((int)x));

                        // Connect emits the cache's existing items as Add changes first, then live
                        // changes. Empty change sets are suppressed, and only Add and Remove
                        // reasons pass, so Update and Refresh changes never touch SourceList.
                        // ObserveOnDispatcher keeps every list mutation on the UI thread.
                        if (_provider != null)
                        {

                            //start the process of listening to provider record emissions...
                            gridDataSubscription = _provider.GetData<IObservableCache<PositionWithMKTDataObject, string>>(queryRequest.QueryObject.InnerQuery.QueryObject)
                                                          .Connect(null, true)
                                                          .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                                                          .ObserveOnDispatcher()
                                                          .Subscribe(updates =>
                                                          {
                                                              foreach (var change in updates)
                                                              {
                                                                  switch (change.Reason)
                                                                  {
                                                                      case ChangeReason.Add:
                                                                          SourceList.Add(change.Current);
                                                                          break;
                                                                      case ChangeReason.Remove:
                                                                          // Removal uses the removed item itself, so it
                                                                          // depends on SourceList holding the same object that
                                                                          // the cache emitted on Add.
                                                                          SourceList.Remove(change.Current);
                                                                          break;
                                                                  }
                                                              }
                                                          });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. Parameter keeps whatever value it had when
                // the exception was thrown.
                _logger.Error(ex, ex.Message);
            }
        }



        #endregion - Parameter Event Method Overrides -

        #region - Communication Event Handler Methods -


        /// <summary>
        /// Only a left double-click acts. In firm-position mode it does nothing. The action is
        /// chosen by the CommandForDblClick setting and must also pass the package and permission
        /// checks; otherwise nothing happens.
        /// </summary>
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _logger.Info("{Class} : {Method}, Double click on row.", nameof(PositionViewModel), nameof(RowDoubleClick));
                if (ShowFirmPosition == true) return;

                CommandInfo commandInfo;
                #region TICKET ACTION

                // Opening an order ticket needs both the ticket window in the package and the
                // order-creation permission for this screen.
                if (PositionWindowSettings.CommandForDblClick == "PopulateQOE" &&
                    PackageManager.Instance.CheckIsWindowAllowed("TicketWindow") &&
                    PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "IsOrderCreationAllowed"))
                {
                    commandInfo = new CommandInfo();
                    commandInfo.Command = "PopulateQOE";
                    // The ticket receives the focused row copy, the cell element under the click,
                    // the flyout context, the confirmation setting and the source type.
                    commandInfo.Args = new object[] { "Position",
                                                       string.Empty,
                                                       FocusedRowUnderlyingObjectCopy,
                                                       e.Source.GetCellElementByRowHandleAndColumn(e.HitInfo.RowHandle, e.HitInfo.Column),
                                                       FlyoutDataContext,
                                                       PositionWindowSettings.IsConfirmationMessageboxAllowed,
                                                       WindowSourceType.EquityPosition};

                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(PositionViewModel), nameof(RowDoubleClick), commandInfo.Command);

                    ActionManager.Instance.PerformAction(commandInfo);
                }
                #endregion TICKET ACTION

                #region LEVEL II ACTION

                else if (PositionWindowSettings.CommandForDblClick == "PopulateL2" &&
                    PackageManager.Instance.CheckIsWindowAllowed("LevelIIWindow"))
                {
                    commandInfo = new CommandInfo();
                    commandInfo.Command = "PopulateL2";
                    // Level II receives the same source tag and the focused row copy as the
                    // ticket, without UI elements.
                    commandInfo.Args = new object[] { "Position", string.Empty, FocusedRowUnderlyingObjectCopy };

                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(PositionViewModel), nameof(RowDoubleClick), commandInfo.Command);

                    ActionManager.Instance.PerformAction(commandInfo);
                }
                #endregion LEVEL II ACTION

                #region CHART ACTION
                else if (PositionWindowSettings.CommandForDblClick == "PopulateChart" &&
                    PackageManager.Instance.CheckIsWindowAllowed("ChartWindow"))
                {
                    commandInfo = new CommandInfo();
                    commandInfo.Command = "PopulateChart";
                    // The chart needs only the symbol, so it is read through Position. Nothing is
                    // opened if the focused row has no position object.
                    if (FocusedRowUnderlyingObjectCopy?.Position == null) return;
                    commandInfo.Args = new object[] { FocusedRowUnderlyingObjectCopy.Position.Symbol };

                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(PositionViewModel), nameof(RowDoubleClick), commandInfo.Command);

                    ActionManager.Instance.PerformAction(commandInfo);
                }
                #endregion CHART ACTION
            }
        }

        /// <summary>
        /// Runs a shortcut key's position action on the focused row: the command and arguments the
        /// portfolio summary's row menu sends for an equity row, under this window's permissions,
        /// settings and firm filter.
        /// </summary>
        public void ExecuteOptionCommand(string commandType)
        {
            _logger.Info("{Class} : {Method}, Executing Position command = {Command}", nameof(PositionViewModel), nameof(ExecuteOptionCommand), commandType);
            CommandInfo commandInfo = new CommandInfo();
            // The cases match menu captions that include WPF access-key underscores, so callers
            // must pass the caption text exactly, e.g. "_Flatten".
            switch (commandType)
            {
                // Increase, Decrease and Flatten all open a ticket. The caption itself is passed
                // as the action, together with the current firm accounts and firm filter.
                case "_Increase":
                case "_Decrease":
                case "_Flatten":
                    commandInfo.Command = "PopulateQOE";
                    commandInfo.Args = new object[] { "Position", commandType, FocusedRowUnderlyingObjectCopy, PositionWindowSettings.IsConfirmationMessageboxAllowed, PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "IsOrderCreationAllowed"), FirmAccounts, FilteredFirm };
                    break;
                case "Open _Level II":
                    commandInfo.Command = "PopulateL2";
                    commandInfo.Args = new object[] { "Position", "Unknown", FocusedRowUnderlyingObjectCopy };
                    break;
                case "_Add":
                    commandInfo.Command = "OpenEquityMPForAdd";
                    // Adding a position needs no focused row; it receives the firm context and the
                    // add-permission flag.
                    commandInfo.Args = new object[] { "AddPosition", "AddNew", FirmAccounts, FilteredFirm, PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "AddPosition"), false };
                    break;
                case "_Update":
                    commandInfo.Command = "PopulateFlyoutEquityMP";
                    // The focused row copy is passed along with the update-permission flag.
                    commandInfo.Args = new object[] { "UpdatePosition", commandType, FocusedRowUnderlyingObjectCopy, "Update", PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "UpdatePosition"), false };
                    break;
                case "_Delete":
                    commandInfo.Command = "DeleteEquityPosition";
                    // Delete gets its own message box service and the text-format settings, along
                    // with the confirmation and delete-permission flags.
                    commandInfo.Args = new object[] { "DeletePosition", FocusedRowUnderlyingObjectCopy, commandType, PositionWindowSettings.IsConfirmationMessageboxAllowed, new CustomMessageBoxService(), PositionWindowSettings.Textformat, PackageManager.Instance.WindowPermissionIsEnable("PositionScreen", "DeletePosition"), false };
                    break;
            }
            ActionManager.Instance.PerformAction(commandInfo);
        }

        #endregion - Communication Event Handler Methods -

        #region - General Event Handler Method Overrides -

        /// <summary>
        /// Called by the POCO proxy when ParentViewModel is assigned. It listens to the parent's
        /// property changes and registers this model with the parent for GetState and SetState.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null) return;

            if (ParentViewModel is INotifyPropertyChanged parent)
            {
                parent.PropertyChanged += NotifyProperty_PropertyChanged;
            }

            if (ParentViewModel is IStateInfoHolder stateInfoHolder)
            {
                stateInfoHolder.RegisterState(this);
            }
        }
        #endregion - General Event Handler Method Overrides -


        #region - Parent's Event Propogation Newly Added -


        /// <summary>
        /// Mirrors selected properties of a PositionScreenViewModel parent into this model. Other
        /// parent types and other property names are ignored.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is PositionScreenViewModel parent)
                {
                    switch (e.PropertyName)
                    {
                        // The parent raises ColorArgs when the link color picker changes.
                        case "ColorArgs":
                            ChangeColor(parent.ColorArgs);
                            break;

                        case "IsFiltered":
                            IsFiltered = parent.IsFiltered;
                            FilteredQuery = parent.FilteredQuery;

                            // While the parent filters, the firm list shrinks to the parent's
                            // single selected firm, and the firm accounts and filter query are
                            // copied for later actions and for restoring views in
                            // OnCheckedChanged.
                            Firms = new List<string>();
                            Firms.Add(parent.SelectedFirm);
                            FilteredFirm = parent.SelectedFirm;
                            FirmAccounts = parent.FirmAccounts;
                            break;

                        case "PositionViewType":
                            // This assignment also raises this model's own PropertyChanged, so
                            // PositionViewModel_PropertyChanged runs as well.
                            PositionViewType = parent.PositionViewType;
                            if (PositionViewType == PositionViewType.PositionWindow)
                            {
                                // Only PositionWindow sets pagination here, and it does so even
                                // when the view is filtered.
                                IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("PositionScreen", "AllowPaginationPosition");
                            }
                            break;

                        case "Predicate":
                            Predicate = parent.Predicate;
                            break;
                    }
                }
            }
        }

        #endregion - Parent's Event Propogation Newly Added -

        #region - Event Handlers in Updated Screen -


        /// <summary>
        /// Reacts to this model's own PositionViewType changes, including ones from SetState. Both
        /// window types get the pagination permission, but only while no parent filter is active.
        /// </summary>
        private void PositionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PositionViewType")
            {
                if (PositionViewType == PositionViewType.PositionWindow || PositionViewType == PositionViewType.PositionWindowPersisted)
                {
                    if (!IsFiltered)
                    {
                        IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("PositionScreen", "AllowPaginationPosition");
                    }
                }
            }
        }

        /// <summary>
        /// The grid's rows are RealTimeProxyForObject wrappers. isRowFocoused is set before
        /// UpdateRowCopy, because that method refreshes FocusedRowUnderlyingObjectCopy only while
        /// the flag is true.
        /// </summary>
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            if (e.NewRow != null)
            {
                RealTimeProxyForObject proxy = (RealTimeProxyForObject)e.NewRow;
                isRowFocoused = true;

                UpdateRowCopy(proxy);

                // Publishes the focused symbol to linked windows only when a link color is chosen
                // that is not the value ChangeColor treats as unlinking, and only when the row has
                // a position.
                if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF" && FocusedRowUnderlyingObjectCopy?.Position != null)
                {
                    dynamic _data = new ExpandoObject();
                    _data.Symbol = FocusedRowUnderlyingObjectCopy.Position.Symbol;
                    LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, _data);
                }
            }
            else
            {
                // With no row focused, actions no longer see a stale row copy.
                FocusedRowUnderlyingObjectCopy = null;
            }
        }


        #endregion - Event Handlers in Updated Screen -

        #region - CurrencyFormat Generation -

        /// <summary>
        /// Builds a custom .NET numeric format with a positive and a negative section. For en-US,
        /// group sizes {3} give "#,###". "C2" then appends "0.00", giving "#,###0.00". Pattern 0
        /// wraps it as "$#,###0.00", and negative pattern 0 as "($#,###0.00)".
        /// </summary>
        public string generateCurrencyFormat(string currencyFormat, CultureInfo culture)
        {
            string numberFormat = "#";
            // One separator and one run of "#" placeholders is added per group size, so a grouping
            // separator sits between digit placeholders.
            for (int i = 0; i < culture.NumberFormat.CurrencyGroupSizes.Length; i++)
            {
                numberFormat = numberFormat + culture.NumberFormat.NumberGroupSeparator;
                for (int ch = 0; ch < culture.NumberFormat.CurrencyGroupSizes[i]; ch++)
                {
                    numberFormat = numberFormat + "#";
                }
            }
            // The second character of the settings string is read as the number of decimals, e.g.
            // "C4" gives four zeros. A non-digit or 0 adds no decimal part.
            if (int.TryParse(currencyFormat[1].ToString(), out int NumofPoint))
            {
                if (NumofPoint > 0)
                {
                    numberFormat = numberFormat + "0" + culture.NumberFormat.CurrencyDecimalSeparator;
                    for (int j = 0; j < NumofPoint; j++)
                    {
                        numberFormat = numberFormat + "0";
                    }
                }
            }
            string positiveformat = GetPositiveFormat(culture.NumberFormat.CurrencyPositivePattern,
                                                    culture.NumberFormat.CurrencySymbol,
                                                    numberFormat);
            string negativeformat = GetNegativeFormat(culture.NumberFormat.CurrencyNegativePattern,
                                                    culture.NumberFormat.NegativeSign,
                                                    culture.NumberFormat.CurrencySymbol,
                                                    numberFormat);


            // The semicolon separates the sections: the first applies to positive values and zero,
            // the second to negative values.
            return positiveformat + ";" + negativeformat;
        }


        /// <summary>
        /// Maps NumberFormatInfo.CurrencyPositivePattern values 0 to 3 to a format. Any other value
        /// returns null.
        /// </summary>
        public static string GetPositiveFormat(int pattern, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                // $n
                case 0:
                    return currSym + numberFormat;
                // n$
                case 1:
                    return numberFormat + currSym;
                // $ n
                case 2:
                    return currSym + " " + numberFormat;
                // n $
                case 3:
                    return numberFormat + " " + currSym;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps NumberFormatInfo.CurrencyNegativePattern values 0 to 15. Parentheses and the
        /// negative sign are inserted literally around the number format. Any other value returns
        /// null.
        /// </summary>
        public static string GetNegativeFormat(int pattern, string negsign, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                // ($n)
                case 0:
                    return "(" + currSym + numberFormat + ")";
                // -$n
                case 1:
                    return negsign + currSym + numberFormat;
                // $-n
                case 2:
                    return currSym + negsign + numberFormat;
                // $n-
                case 3:
                    return currSym + numberFormat + negsign;
                // (n$)
                case 4:
                    return "(" + numberFormat + currSym + ")";
                // -n$
                case 5:
                    return negsign + numberFormat + currSym;
                // n-$
                case 6:
                    return numberFormat + negsign + currSym;
                // n$-
                case 7:
                    return numberFormat + currSym + negsign;
                // -n $
                case 8:
                    return negsign + numberFormat + " " + currSym;
                // -$ n
                case 9:
                    return negsign + currSym + " " + numberFormat;
                // n $-
                case 10:
                    return numberFormat + " " + currSym + negsign;
                // $ n-
                case 11:
                    return currSym + " " + numberFormat + negsign;
                // $ -n
                case 12:
                    return currSym + " " + negsign + numberFormat;
                // n- $
                case 13:
                    return numberFormat + negsign + " " + currSym;
                // ($ n)
                case 14:
                    return "(" + currSym + " " + numberFormat + ")";
                // (n $)
                case 15:
                    return "(" + numberFormat + " " + currSym + ")";
                default:
                    return null;
            }
        }

        #endregion CurrencyFormat Generation

        #region - Mouse Hover and Focus row -
        /// <summary>
        /// Rebuilds the row copies from the proxy's cell contents, sorted by type. If a type
        /// appears more than once, the last one found is kept.
        /// </summary>
        public void UpdateRowCopy(RealTimeProxyForObject proxy)
        {
            Dictionary<RealTimePropertyDescriptor, object> contents = proxy.Content;

            Position posObj = null;
            L1QuoteData quoteObj = null;
            LocateSummary locateSummaryObj = null;

            foreach (object obj in contents.Values)
            {
                if (obj is Position _positionObj)
                {
                    // A Position with an empty ID is skipped.
                    if (string.IsNullOrEmpty(_positionObj.ID))
                    {
                        continue;
                    }
                    else
                    {
                        posObj = _positionObj;
                    }
                }
                else if (obj is L1QuoteData _quoteObj)
                {
                    quoteObj = _quoteObj;
                }
                else if (obj is LocateSummary _locateObj)
                {                    
                    locateSummaryObj = _locateObj;
                }
            }
            // A copy is made when either a position or a quote exists. The combined object is
            // replaced only while a row is focused, so a row passed without focus leaves the
            // focused copy unchanged.
            if (posObj != null || quoteObj != null)
            {
                if (isRowFocoused)
                {
                    FocusedRowUnderlyingObjectCopy = new PositionWithMKTDataObject(posObj, quoteObj, locateSummaryObj);
                }

                FocusedPositionRowObjectCopy = new Position();
                // Clones through ICloneable, so later grid updates do not alter the copy; the
                // result is null when no position was found.
                FocusedPositionRowObjectCopy = (Position)((ICloneable)posObj)?.Clone();
            }
        }
        #endregion - Mouse Hover and Focus row -

        #region - Link Event -


        /// <summary>
        /// The event source is the color picker, and its text is the color string. Picking the
        /// transparent value unlinks and records it. Picking a different color removes the old link
        /// before subscribing to the new one.
        /// </summary>
        public void ChangeColor(RoutedEventArgs args)
        {
            var source = args.Source as PopupColorEdit;
            if (source.Text == "#00FFFFFF")
            {
                UnSubscribeForLinked();
                selectedColor = source.Text;
                return;
            }

            if (source.Text != selectedColor)
            {
                UnSubscribeForLinked();
            }

            selectedColor = source.Text;
            SubscribeForLinked(source.Text);

            _logger.Info("{Class} : {Method}, ,Link Position window with color code {source.Text}.", nameof(PositionViewModel), nameof(ChangeColor), source.Text);
        }

        private void SubscribeForLinked(string color)
        {
            // The subscription is kept so UnSubscribeForLinked can dispose it. Values it receives
            // are not handled here.
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).DistinctUntilChanged().ObserveOnDispatcher().Subscribe();
        }

        private void UnSubscribeForLinked()
        {
            // If no color was ever chosen, there is no link to remove.
            if (string.IsNullOrEmpty(selectedColor)) return;

            linkedWindowSubscription?.Dispose();
            // The manager is told which color this window leaves, using the color still stored in
            // selectedColor.
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);

            _logger.Info("{Class} : {Method}, Un-Link Position window with color code {selectedColor}.", nameof(PositionViewModel), nameof(ChangeColor), selectedColor);
        }

        #endregion - Link Event -

        #region Firm related event

        /// <summary>
        /// Collects distinct "Booth" values from the static account list in first-seen order.
        /// Entries without a Booth add an empty string once.
        /// </summary>
        private void GetFirms()
        {
            ReadOnlyKeyedObservableCollection<string, ExpandoObject> accountList = StaticData.Instance.CmbAccounts;
            Firms = new List<string>();
            foreach (ExpandoObject item in accountList)
            {
                var name = item.GetValueOrDefault("Booth", "");

                if (Firms.Contains(name) == false)
                {
                    Firms.Add(name);
                }
            }
        }
        
        /// <summary>
        /// Only in firm mode. Assigning the firm name sends OnParameterChanged down the firm
        /// branch, and LastSelectedFirm records the choice.
        /// </summary>
        public void OnSelectedIndexChanged(RoutedEventArgs e)
        {
            if (ShowFirmPosition == true)
            {
                UnSubscribeData();
                Parameter = LastSelectedFirm = SelectedFirm;
            }
        }

        public void OnCheckedChanged()
        {

            // Leaving firm mode restores the previous view. This is skipped when UpdateParamQuery
            // is "Default", since the default stream is already shown.
            if (ShowFirmPosition == false && UpdateParamQuery != "Default")
            {

                UnSubscribeData();
                // Clearing the firm first keeps the string assigned next from matching the firm
                // branch in OnParameterChanged by equality.
                LastSelectedFirm = SelectedFirm = "";

                // A parent filter wins over pagination; its query string goes to the raw-filter
                // branch.
                if (IsFiltered)
                {
                    Parameter = FilteredQuery;
                    return;
                }

                if (IsPaginationAllow)
                {
                    if (string.IsNullOrEmpty(FilterKeyword))
                    {
                        Parameter = "Default";
                    }
                    else
                    {
                        Parameter = "PaginationFilter";
                    }
                }
                else
                {
                    Parameter = "Default";
                }
            }
            // Entering firm mode selects the first known firm. Parameter is not changed here.
            if (ShowFirmPosition == true)
            {
                if (Firms.Count > 0)
                {
                    SelectedFirm = Firms[0];
                }
            }
        }
        #endregion
        #region - State Management -

        /// <summary>
        /// Adds the firm, filter and view-type settings to the base state. Symbol, Account and
        /// FilterKeyword are not saved, so a pagination search does not survive a restore.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();

            state.UpdateParamQuery = UpdateParamQuery;

            state.ShowFirmPosition = ShowFirmPosition;
            state.ShowAccount = ShowAccount;
            state.SelectedFirm = SelectedFirm;
            state.IsFiltered = IsFiltered;
            state.FilteredFirm = FilteredFirm;
            state.FirmAccounts = FirmAccounts;
            state.FilteredQuery = FilteredQuery;
            state.PositionViewType = PositionViewType;
            return state;
        }
        /// <summary>
        /// Restores the saved fields and then sets Parameter, which starts loading. The assignment
        /// order matters because each assignment can trigger change handlers.
        /// </summary>
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);

            IsFiltered = state.GetValueOrDefault<bool>("IsFiltered", false);
            FilteredFirm = state.GetValueOrDefault<string>("FilteredFirm", "");
            // Lists come back from the stored state as List<object> and are cast to strings.
            FirmAccounts = state.GetValueOrDefault<List<object>>("FirmAccounts", null)?.Cast<string>().ToList();
            FilteredQuery = state.GetValueOrDefault<string>("FilteredQuery", null);
            ShowFirmPosition = state.GetValueOrDefault<bool>("ShowFirmPosition", false);
            ShowAccount = state.GetValueOrDefault<bool>("ShowAccount", true);
            string firm = state.GetValueOrDefault<string>("SelectedFirm", "");

            // Numbers are read back as long and narrowed to the enum. IsFiltered is assigned first
            // because the view-type change handler reads it.
            PositionViewType = (PositionViewType)(int)state.GetValueOrDefault<long>("PositionViewType", 0);
            // A stored 0 on an unfiltered view is treated as the persisted window type, which also
            // gets pagination through PositionViewModel_PropertyChanged.
            if (PositionViewType == 0 && IsFiltered == false)
                PositionViewType = PositionViewType.PositionWindowPersisted;

            if (ShowFirmPosition == true)
            {
                // A filtered firm view keeps only the saved firm. SelectedFirm is set before
                // Parameter so OnParameterChanged matches the firm branch.
                if (IsFiltered)
                {
                    Firms = null;
                    Firms = new List<string>();
                    Firms.Add(firm);
                    LastSelectedFirm = SelectedFirm = firm;
                    Parameter = firm;
                    return;
                }

                // Without a filter, the saved firm is used only if it still exists in the firm
                // list; otherwise the default stream loads.
                if (Firms.Count > 0 && Firms.Contains(firm))
                {
                    LastSelectedFirm = SelectedFirm = firm;
                    Parameter = firm;
                    return;
                }
                Parameter = "Default";
                return;
            }

            if (IsFiltered)
            {
                // Predicate is set before Parameter because the raw-filter branch builds its cache
                // key from Predicate.
                Predicate = FilteredQuery;
                Parameter = FilteredQuery;
                return;
            }
            // Neither firm mode nor a filter was saved, so the default stream loads.
            Parameter = "Default";
            
        }

        #endregion - State Management -
    }
}
