/*
 * Keeps a live grid of option orders in step with a streaming data provider. A QueryRequest placed
 * in Parameter picks the provider and query, and the view model subscribes to that provider's
 * order cache. Adds and removes are copied into Data on the UI dispatcher, while order count,
 * open-order count, open shares total and connection state are tracked alongside. The parent tab
 * view model supplies OpenOrdersQuery and BlotterType through its property change events.
 * Filtering unsubscribes the current query and assigns a new pagination query to Parameter, which
 * rebuilds the subscriptions. When the dispatcher shuts down, the server queries are unsubscribed
 * and every local subscription is disposed.
 */
using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Settings;
using Client.UI.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DynamicData;
using NLog;
using ReportExporter.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Order = Client.LibBO.Transactional.Order;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress builds a runtime subclass for POCO view models, so virtual auto-properties raise
    /// PropertyChanged and call a matching On...Changed method; that is how OnParameterChanged,
    /// OnParentViewModelChanged and OnOpenOrdersQueryChanged run. Non-virtual properties such as
    /// Data and CurrentFilterQuery raise no notification.
    /// </summary>
    [POCOViewModel]
    public class BlotterOptionTradeViewModel : ISupportParameter, IDefaultInputBinding, ISupportParentViewModel
    {
        #region Variables

        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Feeds Data from the provider cache; ClearGrid and shutdown dispose it.
        /// </summary>
        private IDisposable gridDataSubscription;
        /// <summary>
        /// Created only for open-order queries, and disposed again each time Parameter changes.
        /// </summary>
        private IDisposable gridDataSubscription_OpenSharesTotal;
        private IDisposable connectionStateSubscription;
        private IDisposable linkedWindowSubscription;
        /// <summary>
        /// Replaced whenever OpenOrdersQuery changes, so at most one count subscription comes from
        /// that method at a time.
        /// </summary>
        private IDisposable openOrdersCountSubscription;
        /// <summary>
        /// Static, so all instances share one service and each constructor replaces it with a new
        /// one.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;
        #endregion

        #region Protected
        public virtual object Parameter { get; set; }
        public virtual BlotterOptionTradeWindowSettings BlotterOptionTradeWindowSettings { get; set; }
        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }
        /// <summary>
        /// Rows shown in the grid; changed only inside the dispatcher callback of the grid pipeline
        /// and by ClearGrid.
        /// </summary>
        public CustomObservableCollection<Order> Data { get; set; } = new CustomObservableCollection<Order>();
        public ObservableCollection<object> VisibleData { get; set; } = new ObservableCollection<object>();
        public InputBindingCollection DefaultInputBindings { get; set; }
        public virtual int ConnectionState { get; set; }
        /// <summary>
        /// Grid expression that shifts TransactTime by the configured time zone's offset in hours;
        /// rebuilt by UpdateTransactTimeExpression.
        /// </summary>
        public virtual string TransactTimeExpression { get; set; }
        public virtual int OrdersCount { get; set; }
        /// <summary>
        /// Item count reported by the cache behind OpenOrdersQuery, kept apart from OrdersCount,
        /// which counts Data.
        /// </summary>
        public virtual int OpenOrder { get; set; }
        /// <summary>
        /// Sum of LeavesQty over the open-order cache; only kept current while IsOpenOrder is true.
        /// </summary>
        public virtual double OpenSharesTotal { get; set; }
        /// <summary>
        /// Set from the query type in OnParameterChanged; ApplyFilter and ClearFilter use it to
        /// choose between the open-order and all-order pagination queries.
        /// </summary>
        public virtual bool IsOpenOrder { get; set; }
        public virtual ObservableCollection<ExpandoObject> Routes { get; set; } = new ObservableCollection<ExpandoObject>();
        public virtual ReportProgressBarModel ProgressBarModel { get; set; }
        /// <summary>
        /// Starts empty so that ApplyFilter treats an untouched symbol box as no filter.
        /// </summary>
        public virtual string Symbol { get; set; } = "";
        public virtual object ParentViewModel { get; set; }
        public virtual QueryRequest OpenOrdersQuery { get; set; }
        public virtual string SearchedString { get; set; }
        private string selectedColor { get; set; }
        /// <summary>
        /// Set to null during each grid batch and restored afterwards when IsFilterEnabled is true.
        /// </summary>
        public virtual string FilterString { get; set; }
        public virtual bool IsFilterEnabled { get; set; }
        public virtual bool IsLocateAllowedPermission { get; set; }
        public virtual List<object> Account { get; set; }
        public virtual List<object> OrdType { get; set; }

        public virtual List<object> Destination { get; set; }
        public virtual bool IsPaginationAllow { get; set; }
        /// <summary>
        /// Last filter text built by ApplyFilter; comparing against it skips a resubscription when
        /// the same filter is applied twice.
        /// </summary>
        public string CurrentFilterQuery { get; set; }
        public virtual BlotterViewType BlotterType { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Settings are assigned before the settings handler is attached and before
        /// UpdateTransactTimeExpression reads the time zone, so the expression is valid from the
        /// start.
        /// </summary>
        public BlotterOptionTradeViewModel()
        {
            MessageBoxService = new CustomMessageBoxService();
            ProgressBarModel = new ReportProgressBarModel();
            ProgressBarModel.PropertyChanged += BarModel_PropertyChanged;
            BlotterOptionTradeWindowSettings = Managers.Settings.Instance.BlotterOptionTradeWindowSettings;
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            // The dispatcher's shutdown is the only point where this class releases its server
            // queries and subscriptions.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;
            IsLocateAllowedPermission = PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsLocateAllowed");
            UpdateTransactTimeExpression();
        }

        /// <summary>
        /// Called from outside; loads the routes list, which the constructor does not fill.
        /// </summary>
        public void Onload()
        {
            Routes = StaticDataUtility.GetRoutesAssignedToAccounts();
        }

        #endregion

        #region Methods

        #region Parent ViewModel
        /// <summary>
        /// Runs each time a parent is assigned. OpenOrdersParam is copied right away because the
        /// parent's change event only reports later changes.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel is INotifyPropertyChanged parentViewModel)
            {
                parentViewModel.PropertyChanged += NotifyProperty_PropertyChanged;
            }

            if (ParentViewModel != null && ParentViewModel is TabForOptionTradeViewModel viewModel)
            {
                // Assigning only when the reference differs avoids tearing down and rebuilding the
                // count subscription for the same query.
                if (OpenOrdersQuery != viewModel.OpenOrdersParam)
                {
                    OpenOrdersQuery = viewModel.OpenOrdersParam;
                }
            }
        }

        /// <summary>
        /// Mirrors two of the tab's properties; property names not listed are ignored, as are
        /// parents that are not a TabForOptionTradeViewModel.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel != null && ParentViewModel is TabForOptionTradeViewModel tab)
            {
                switch (e.PropertyName)
                {
                    case "OpenOrdersParam":
                        if (OpenOrdersQuery != tab.OpenOrdersParam)
                        {
                            OpenOrdersQuery = tab.OpenOrdersParam;
                        }
                        break;

                    case "BlotterType":
                        BlotterType = tab.BlotterType;

                        // The pagination permission is checked only for the two order blotter
                        // types; for any other type IsPaginationAllow keeps its previous value.
                        if (BlotterType == BlotterViewType.OptionOrderBlotter || BlotterType == BlotterViewType.OptionOrderBlotterPersisted)
                        {
                            IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("BlotterOptionTradeWindow", "AllowPaginationOptionBlotter");
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The earlier count subscription is disposed first. A null query leaves none active, and
        /// OpenOrder then keeps its last value.
        /// </summary>
        protected void OnOpenOrdersQueryChanged()
        {
            openOrdersCountSubscription?.Dispose();
            if (OpenOrdersQuery == null)
            {
                return;
            }

            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(OpenOrdersQuery.Provider);
            // CountChanged is not moved onto the dispatcher here, unlike the grid pipeline, so
            // OpenOrder is set on whatever thread the cache reports on.
            openOrdersCountSubscription = provider.GetData<IObservableCache<Order, string>>(OpenOrdersQuery.QueryObject).CountChanged.Subscribe(x =>
            {
                OpenOrder = x;
            });
        }

        #endregion

        #region Parameter
        /// <summary>
        /// Main wiring step, rerun whenever Parameter is replaced, including by ApplyFilter and
        /// ClearFilter. Only these four query types count as open-order views.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            try
            {
                if (Parameter is QueryRequest queryRequest)
                {
                    switch ((QueryType)queryRequest.QueryType)
                    {
                        case QueryType.OpenOrdersOptionTrade:
                        case QueryType.FilteredOpenOrdersOptionTradeRecords:
                        case QueryType.PaginationOptionOpenOrders:
                        case QueryType.PaginationFilterOptionOpenOrders:
                            IsOpenOrder = true;
                            break;

                        default:
                            IsOpenOrder = false;
                            break;
                    }

                    var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);

                    // The provider's connection state enum is cast to int and observed on the
                    // dispatcher for binding.
                    connectionStateSubscription = provider.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);
                    if (provider != null)
                    {
                        // Only Add, Remove and Update reasons pass. Each change set is split into
                        // three lists off the UI thread, then applied on the dispatcher; for
                        // example, three adds and one update give (3 items, empty, 1 item).
                        gridDataSubscription = provider.GetData<IObservableCache<Order, string>>(queryRequest.QueryObject).Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove, ChangeReason.Update).Select(updates =>
                        {
                            var add = updates.Where(x => x.Reason.Equals(ChangeReason.Add)).Select(y => y.Current).ToList();
                            var remove = updates.Where(x => x.Reason.Equals(ChangeReason.Remove)).Select(y => y.Current).ToList();
                            var updatedItems = updates.Where(x => x.Reason.Equals(ChangeReason.Update)).Select(y => y.Current).ToList();
                            return (add, remove, updatedItems);
                        }).ObserveOnDispatcher().Subscribe(updates =>
                        {
                            // With filtering enabled, the bound filter is removed while rows
                            // change and put back afterwards, so it is cleared and set once around
                            // each batch.
                            string searchstring = FilterString;
                            if (IsFilterEnabled)
                            {
                                FilterString = null;
                            }
                            if (updates.Item1.Any())
                            {
                                // Within one change set, adds are applied before removes; 500 is
                                // handed through to the collection's range methods.
                                Data.AddRange(updates.Item1, 500);
                            }

                            if (updates.Item2.Any())
                            {
                                Data.RemoveRange(updates.Item2, 500);
                            }
                            // Updated orders are not written into Data here; the update list is
                            // used only to find rejections.
                            if (updates.Item3.Any())
                            {
                                foreach (var Item in updates.Item3)
                                {
                                    // A popup appears for each rejected order in the batch, and
                                    // only when the window setting allows it.
                                    if (Item.StatusDesc == "Rejected" && BlotterOptionTradeWindowSettings.IsRejectReasonMessageboxAllowed)
                                    {
                                        ShowNonModalMessag(Item);
                                    }
                                }
                            }
                            if (IsFilterEnabled)
                            {
                                FilterString = searchstring;
                            }

                            // Set after all changes in the batch, so the count matches Data as
                            // shown.
                            OrdersCount = Data.Count;
                        });

                    }

                    // Cleared to null so that a query which is not for open orders leaves no total
                    // subscription behind.
                    gridDataSubscription_OpenSharesTotal?.Dispose();
                    gridDataSubscription_OpenSharesTotal = null;
                    if (IsOpenOrder)
                    {
                        // QueryWhenChanged sums over every cache item after each change; orders
                        // with LeavesQty 100 and 250 give 350.
                        gridDataSubscription_OpenSharesTotal = provider.GetData<IObservableCache<Order, string>>(queryRequest.QueryObject).Connect().QueryWhenChanged(query =>
                        {
                            return query.Items.Sum(x => x.LeavesQty);
                        }).Subscribe(x =>
                        {
                            OpenSharesTotal = x;
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception during setup is logged and swallowed, so subscriptions created
                // before it stay in place.
                _logger.Error(ex, ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Acts only on a real row and a selected colour other than fully transparent white. It
        /// builds a linked object that holds the row's symbol.
        /// </summary>
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            if (e.NewRow != null && !string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
            {
                dynamic linkedObj = new ExpandoObject();
                linkedObj.Symbol = ((Order)e.NewRow).Symbol;
            }
        }

        /// <summary>
        /// Runs for every progress property change. IsFileError is reset first, so the
        /// notifications raised by these resets find it false and the error is shown once.
        /// </summary>
        void BarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ProgressBarModel.IsFileError)
            {
                ProgressBarModel.IsFileError = false;
                ProgressBarModel.ShowProgressbar = false;
                ProgressBarModel.ProgressValue = 0;
                // Invoke runs the message box on the dispatcher that owns the service.
                MessageBoxService.Dispatcher.Invoke(() => MessageBoxService.ShowMessage(ProgressBarModel.ErrorMsg, "Error", MessageButton.OK, MessageIcon.Error));
            }
        }

        /// <summary>
        /// An empty property name means all properties changed, so it is handled like a TimeZone
        /// change.
        /// </summary>
        void GeneralSettingsWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TimeZone":
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        /// <summary>
        /// A configured zone found in CmbTimeZones uses its TimeZoneInfo entry, or UTC if the entry
        /// has none; an empty or unknown zone uses local time. The offset is taken at the current
        /// instant, so one daylight-saving state applies to all rows.
        /// </summary>
        void UpdateTransactTimeExpression()
        {
            var timeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            TimeZoneInfo timezoneobj;
            if (!string.IsNullOrEmpty(timeZone) && StaticData.Instance.CmbTimeZones.Contains(timeZone))
            {
                timezoneobj = StaticData.Instance.CmbTimeZones[timeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);
            }
            else
            {
                timezoneobj = TimeZoneInfo.Local;
            }

            // Invariant culture keeps '.' as the decimal mark; an offset of 5.5 hours gives
            // "AddHours([TransactTime], 5.5)".
            TransactTimeExpression = $"AddHours([TransactTime], {timezoneobj.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }

        /// <summary>
        /// Server unsubscriptions happen only when Parameter is a QueryRequest and OpenOrdersQuery
        /// is set. Local subscriptions are disposed in every case.
        /// </summary>
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            _logger.Info("{Class} : {Method}, Closing window", nameof(BlotterOptionTradeViewModel),
                nameof(CurrentDispatcher_ShutdownStarted));
            var queryRequest = Parameter as QueryRequest;
            if (queryRequest != null)
            {
                if (OpenOrdersQuery != null)
                {
                    if (Parameter != null)
                    {
                        Unsubscribe(queryRequest);
                    }

                    // When pagination is allowed, the open-orders query is left subscribed on the
                    // server.
                    if (OpenOrdersQuery != null && !IsPaginationAllow)
                    {
                        Unsubscribe(OpenOrdersQuery);
                    }
                    if (IsOpenOrder && !IsPaginationAllow && Parameter != null)
                    {
                        Unsubscribe(queryRequest);
                    }
                }
            }

            // Detaches from the settings singleton, whose event would otherwise keep a reference
            // to this view model.
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;
            gridDataSubscription?.Dispose();
            gridDataSubscription_OpenSharesTotal?.Dispose();
            connectionStateSubscription?.Dispose();
            openOrdersCountSubscription?.Dispose();
            UnSubscribeForLinked();
        }

        /// <summary>
        /// Empties the local grid first, then asks QueryGenerator for an unsubscribe request made
        /// from the query type and key. If no provider is found for it, no request is sent.
        /// </summary>
        private void Unsubscribe(QueryRequest _parameter)
        {
            ClearGrid();
            var queryKey = _parameter.QueryObject.QueryKey;
            var unsubscribeRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)_parameter.QueryType, queryKey);
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsubscribeRequest.Provider);
            provider?.UnSubscribe(unsubscribeRequest.QueryObject);
        }

        #region Commands

        /// <summary>
        /// Acts only on a left click on a row handle from 0 up to Data.Count; negative handles,
        /// such as group rows in DevExpress grids, are ignored. The configured double-click command
        /// picks the action.
        /// </summary>
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            var rowData = e.Source.DataControl.GetRow(e.HitInfo.RowHandle);
            if (e.ChangedButton == MouseButton.Left && e.HitInfo.RowHandle >= 0 && e.HitInfo.RowHandle < Data.Count)
            {
                CommandInfo commandInfo;
                // Modifying requires both the option ticket window and its modify/cancel
                // permission.
                if (BlotterOptionTradeWindowSettings.CommandForDblClick == "ModifyOptionOE" && PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow") && PackageManager.Instance.WindowPermissionIsEnable("OptionTicketWindow", "IsModifyCancelAllowed"))
                {
                    _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick));
                    commandInfo = new CommandInfo()
                    {
                        Command = "ModifyOptionOE",
                        Args = new object[] {
                            "Order",
                            e.Source.DataControl.GetRow(e.HitInfo.RowHandle)
                        }
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick),
                        commandInfo.Command);
                    ActionManager.Instance.PerformAction(commandInfo);
                }
                else if (BlotterOptionTradeWindowSettings.CommandForDblClick == "PopulateOptionOrComplexTicketWindow" && PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsOrderCreationAllowed"))
                {
                    _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick));
                    commandInfo = new CommandInfo()
                    {
                        Command = "PopulateOptionOrComplexTicketWindow",
                        Args = new object[] {
                            "Order",
                            e.Source.DataControl.GetRow(e.HitInfo.RowHandle),
                            true
                        },
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick),
                        commandInfo.Command);
                    ActionManager.Instance.PerformAction(commandInfo);
                }

                else if (BlotterOptionTradeWindowSettings.CommandForDblClick == "OrderAuditTrail")
                {
                    _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick));
                    commandInfo = new CommandInfo()
                    {
                        Command = "PopulateFlyoutOAT",
                        Args = new object[] {
                            "OrderAuditTrail",
                            false,
                            (Order)rowData
                        },
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterOptionTradeViewModel), nameof(RowDoubleClick),
                        commandInfo.Command);
                    ActionManager.Instance.PerformAction(commandInfo);
                }
            }
        }

        /// <summary>
        /// Forwards the first four arguments under the RecreateOrder command; fewer than four
        /// arguments throws when the array is indexed.
        /// </summary>
        public void RecreateOrder(CommandInfo commandInfo)
        {
            CommandInfo eventInfo = new CommandInfo()
            {
                Command = "RecreateOrder",
                Args = new object[] {
                    commandInfo.Args[0],
                    commandInfo.Args[1],
                    commandInfo.Args[2],
                    commandInfo.Args[3]
                }
            };
            ActionManager.Instance.PerformAction(eventInfo);
        }

        /// <summary>
        /// With every filter field empty, the only action is to drop a filtered pagination query
        /// back to unfiltered. Otherwise the filter query is built, skipped if unchanged, and the
        /// old query is unsubscribed before the new one is assigned.
        /// </summary>
        public virtual void ApplyFilter()
        {
            var queryRequest = Parameter as QueryRequest;
            if (queryRequest != null)
            {
                var queryType = (QueryType)queryRequest.QueryType;
                if (string.IsNullOrEmpty(Symbol) && (Account == null || Account.Count<1) && (OrdType == null || OrdType.Count<1) && (Destination == null || Destination.Count<1))
                {

                    if (queryType == QueryType.PaginationFilterOptionOrder || queryType == QueryType.PaginationFilterOptionOpenOrders)
                    {
                        ClearFilter();
                    }
                    return;
                }
                var filterQuery = UIHelper.GetFilterQueryForPagination(Symbol,Account,OrdType,Destination,null);
                if (CurrentFilterQuery == filterQuery)
                {
                    return;
                }
                CurrentFilterQuery = filterQuery;

                Unsubscribe(queryRequest);
                if (IsOpenOrder)
                {
                    // Assigning Parameter starts OnParameterChanged, which subscribes to the new
                    // query; the key joins the query type name and the filter text.
                    Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOptionOpenOrders, false, CurrentFilterQuery,  "", $"{QueryType.PaginationFilterOptionOpenOrders}_{CurrentFilterQuery}");
                }
                else
                {
                    Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOptionOrder, false, CurrentFilterQuery,  "", $"{QueryType.PaginationFilterOptionOrder}_{CurrentFilterQuery}");
                }
            }
        }

        /// <summary>
        /// If the query is already unfiltered pagination, only the fields are cleared. Otherwise it
        /// unsubscribes and switches to the unfiltered pagination query that matches IsOpenOrder.
        /// </summary>
        public virtual void ClearFilter()
        {
            var queryRequest = Parameter as QueryRequest;
            if (queryRequest != null)
            {
                var queryType = (QueryType)queryRequest.QueryType;
                if (queryType == QueryType.PaginationOptionOrder || queryType == QueryType.PaginationOptionOpenOrders)
                {
                    ClearFilterFields();
                    return;
                }
                Unsubscribe(queryRequest);
                ClearFilterFields();
                if (IsOpenOrder)
                {
                    Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionOpenOrders, false, "", "", "");
                }
                else
                {
                    Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionOrder, false, "", "", "");
                }
            }
        }

        private void ClearFilterFields()
        {
            // Assigning null before "" makes sure at least one change notification reaches the
            // bindings, even when Symbol was already empty.
            Symbol = null;
            Symbol = "";
            Account = null;
            OrdType = null;
            Destination= null;
            CurrentFilterQuery = "";
        }
        /// <summary>
        /// The feed is disposed before Data is cleared, so the old query's pipeline adds no more
        /// rows afterwards.
        /// </summary>
        private void ClearGrid()
        {
            gridDataSubscription?.Dispose();
            gridDataSubscription = null;
            Data.Clear();
        }
        /// <summary>
        /// Subscribes to the linked-window stream for the colour, ignoring repeated values, and
        /// keeps the handle for UnSubscribeForLinked.
        /// </summary>
        private void SubscribeForLinked(string color)
        {
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).DistinctUntilChanged().ObserveOnDispatcher().Subscribe();
        }

        private void UnSubscribeForLinked()
        {
            // With no colour selected, the linked subscription is left as it is.
            if (string.IsNullOrEmpty(selectedColor))
            {
                return;
            }
            linkedWindowSubscription?.Dispose();
            _logger.Info("{Class} : {Method}, Un-Link Blotter window with color code {selectedColor}", nameof(BlotterOptionTradeViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }

        /// <summary>
        /// Shows the order ID and reject text in a centered non-modal box, so grid updates continue
        /// while it is open.
        /// </summary>
        private void ShowNonModalMessag(Order order)
        {
            NonModalMessageBoxService.Show(
                    $"Order ID : {order.QOrderID} \nReason : {order.Text}",
                    "Order Rejected",
                    MessageBoxButton.OK,
                    null,
                    null,
                    MessageBoxOptions.ServiceNotification,
                    WindowStartupLocation.CenterScreen);
        }

        #endregion
        #endregion
    }
}
