/*
 * Drives an order blotter grid. It streams orders from the provider named by a QueryRequest held
 * in Parameter into the Data collection, keeps order counts and open-share totals current, and
 * reports the connection state. Because the properties are POCO-generated, assigning Parameter,
 * OpenOrdersQuery or ParentViewModel runs the matching On…Changed method. Search and Clear
 * therefore switch the grid between filtered and unfiltered pagination queries just by
 * unsubscribing the old query and assigning a new Parameter. Property changes on a parent
 * TabsViewModel feed the blotter type, link color and open-order query. Dispatcher shutdown
 * unsubscribes queries and disposes every stream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AutoMapper;
using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Utilities;
using Client.UI.Views;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DynamicData;
using DynamicData.Binding;
using NLog;
using static NLog.LogLevel;
using DevExpress.Data;
using DevExpress.Xpf.LayoutControl;
using Client.Global;
using System.Windows.Controls;
using Client.UI.Settings;
using Client.UI.Interfaces;
using System.Windows.Controls.Primitives;
using ReportExporter;
using ReportExporter.Model;
using System.Collections.ObjectModel;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The POCO attribute makes the runtime-generated subclass raise change notification for
    /// virtual properties and call protected OnXxxChanged methods after a change;
    /// OnParameterChanged, OnOpenOrdersQueryChanged and OnParentViewModelChanged depend on this.
    /// </summary>
    [POCOViewModel]
    public class BlotterViewModel : ISupportParameter, IDefaultInputBinding, ISupportParentViewModel
    {
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Handle to the change-set stream that fills Data; it is created in OnParameterChanged and
        /// disposed by ClearGrid or at shutdown, so stale orders stop arriving before the grid is
        /// emptied.
        /// </summary>
        private IDisposable? gridDataSubscription;
        /// <summary>
        /// Stream that recomputes OpenSharesTotal; it is created only for open-order queries when
        /// pagination is off.
        /// </summary>
        private IDisposable? gridDataSubscription_OpenSharesTotal;
        /// <summary>
        /// Mirrors the provider's connection state into ConnectionState on the dispatcher thread.
        /// </summary>
        private IDisposable? connectionStateSubscription;
        /// <summary>
        /// Holds the subscription for the currently linked color; it is disposed whenever the link
        /// is removed or replaced.
        /// </summary>
        private IDisposable? linkedWindowSubscription;
        /// <summary>
        /// Count stream for the parent's open-order query; it is disposed and rebuilt on each
        /// OpenOrdersQuery change.
        /// </summary>
        private IDisposable? openOrdersCountSubscription;

        /// <summary>
        /// Static and reassigned by every constructor, so all blotter instances share the service
        /// created most recently; it is passed into modify commands and used for error boxes.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;

        /// <summary>
        /// Normally a QueryRequest; every method that uses it pattern-matches it first, so any
        /// other value makes them do nothing.
        /// </summary>
        public virtual object Parameter { get; set; }
        /// <summary>
        /// Grid rows, changed only in dispatcher batches from OnParameterChanged and cleared by
        /// ClearGrid; OrdersCount is copied from its Count after each batch.
        /// </summary>
        public CustomObservableCollection<Order> Data { get; set; } = new();
        public virtual OrderBlotterWindowSettings OrderBlotterWindowSettings { get; set; }
        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }
        public ObservableCollection<object> VisibleData { get; set; } = new();
        public InputBindingCollection DefaultInputBindings { get; set; }
        /// <summary>
        /// Integer form of the provider's connection state enum.
        /// </summary>
        public virtual int ConnectionState { get; set; }
        public virtual string Symbol { get; set; } = "";
        /// <summary>
        /// Criteria-style strings shift TransactTime and ExpireTime by the configured time zone's
        /// current UTC offset; UpdateTransactTimeExpression rebuilds them.
        /// </summary>
        public virtual string TransactTimeExpression { get; set; }
        public virtual string ExpireTimeExpression { get; set; }
        public virtual int OrdersCount { get; set; }
        public virtual int OpenOrder { get; set; }
        /// <summary>
        /// Sum of CompleteLeaveQty across the open-order cache; it is kept only when IsOpenOrder is
        /// true and pagination is off.
        /// </summary>
        public virtual decimal OpenSharesTotal { get; set; }
        public virtual bool IsOpenOrder { get; set; }
        public virtual ReportProgressBarModel ProgressBarModel { get; set; }
        /// <summary>
        /// Filled by Onload from the static route data.
        /// </summary>
        public virtual ObservableCollection<ExpandoObject> Routes { get; set; } = new ObservableCollection<ExpandoObject>();
        #region General Filter
        public virtual object ParentViewModel { get; set; }
        public virtual QueryRequest OpenOrdersQuery { get; set; }
        public virtual string SearchedString { get; set; }
        public virtual List<object> Account { get; set; }
        public virtual List<object> OrdType { get; set; }
        public virtual List<object> Destination { get; set; }
        public virtual bool IsUnknownAccountBlotter { get; set; }
        public virtual bool IsPaginationAllow { get; set; }
        /// <summary>
        /// Not virtual, so it raises no notification; it remembers the last pagination filter key
        /// so that Search can skip a request whose criteria have not changed.
        /// </summary>
        public string FilterKeyword { get; set; }
        public virtual BlotterViewType BlotterType { get; set; }
       
        #endregion

        //Allow Locate 
        public virtual bool IsLocateAllowedPermission { get; set; }

        //Filter
        public virtual string FilterString { get; set; }
        /// <summary>
        /// When true, FilterString is blanked while each batch of rows is applied and then
        /// restored.
        /// </summary>
        public virtual bool IsFilterEnabled { get; set; }
      

        #region Color Picker
        /// <summary>
        /// Hex text of the link color chosen in the color editor; it stays empty until the first
        /// choice, and #00FFFFFF is treated as no link.
        /// </summary>
        private string selectedColor { get; set; }
        #endregion

        /// <summary>
        /// Settings are assigned before their PropertyChanged handler is attached and before the
        /// time expressions are built, because UpdateTransactTimeExpression reads the time zone
        /// from them.
        /// </summary>
        public BlotterViewModel()
        {
            MessageBoxService = new CustomMessageBoxService();
            ProgressBarModel = new ReportProgressBarModel();
            // Lets file-export errors reported by the progress model surface as a message box.
            ProgressBarModel.PropertyChanged += BarModel_PropertyChanged;
            OrderBlotterWindowSettings = Managers.Settings.Instance.OrderBlotterWindowSettings;
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            // Evaluated once per instance, so a permission change later does not reach an existing
            // blotter.
            IsLocateAllowedPermission = PackageManager.Instance.WindowPermissionIsEnable("BlotterWindow", nameof(WindowPermissions.IsLocateAllowed));
            //The ShutdownStarted Event gets raised when the Shutdown method is called outside of an event handler, and shutdown appears to have been initiated. 
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            // Time zone edits in general settings rebuild the time expressions; the handler is
            // detached at dispatcher shutdown.
            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;
            // Initialize the expressions with timezone offset
            UpdateTransactTimeExpression();
           
        }

        /// <summary>
        /// Replaces the Routes collection instance rather than filling the existing one.
        /// </summary>
        public void Onload()
        {
            Routes = StaticDataUtility.GetRoutesAssignedToAccounts();
        }

        /// <summary>
        /// Switches to a filtered pagination query built from Symbol, Account, OrdType and
        /// Destination; assigning Parameter at the end is what starts the new subscription.
        /// </summary>
        public virtual void Search()
        {
            if(Parameter is QueryRequest param)
            {
                var qType = (QueryType)param.QueryType;
                // All four criteria empty means there is nothing to filter on: a filtered query
                // falls back to the unfiltered one through Clear, and any other query is left
                // alone.
                if(string.IsNullOrEmpty(Symbol) && (Account == null || Account.Count < 1) && (OrdType == null || OrdType.Count < 1) && (Destination == null || Destination.Count < 1))
                {
                    if(qType == QueryType.PaginationFilterOrder || qType == QueryType.PaginationFilterOpenOrders)
                    {
                        Clear();
                    }
                    return;
                }
                // The keyword is both the query filter and part of the request key; identical
                // criteria give an identical keyword, which the next check uses to stop a
                // duplicate resubscription.
                var newKeyword = UIHelper.GetFilterQueryForPagination(Symbol,Account,OrdType,Destination);
                if (FilterKeyword == newKeyword)
                {
                    return;
                }
                FilterKeyword = newKeyword;
                // Unsubscribing first clears the grid and releases the server-side query before
                // the replacement is assigned.
                Unsubscribe(Parameter);
                // IsOpenOrder keeps the new query in the same family. For example, an open-order
                // blotter with keyword K gets PaginationFilterOpenOrders with key
                // "PaginationFilterOpenOrders_K", and the Parameter setter then runs
                // OnParameterChanged.
                Parameter = IsOpenOrder ? QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOpenOrders, false, newKeyword, "", $"{QueryType.PaginationFilterOpenOrders}_{newKeyword}") :
                                            QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOrder, false, newKeyword, "", $"{QueryType.PaginationFilterOrder}_{newKeyword}");
            }
        }

        /// <summary>
        /// Resets filter criteria and returns to the unfiltered pagination query of the same
        /// open/all family.
        /// </summary>
        public virtual void Clear()
        {
            if(Parameter is QueryRequest param)
            {
                var qType = (QueryType)param.QueryType;
                // Already on unfiltered pagination, so only the input fields are reset and the
                // live subscription is kept.
                if(qType == QueryType.PaginationOrder || qType == QueryType.PaginationOpenOrders)
                {
                    ClearFilterFields();
                    return;
                }
                // Any other query, whether filtered or non-paginated, is unsubscribed and replaced
                // by unfiltered pagination.
                Unsubscribe(Parameter);
                ClearFilterFields();
                Parameter = IsOpenOrder ? QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOpenOrders, false, "") :
                                                QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOrder, false, "");
            }
        }

        /// <summary>
        /// Resetting FilterKeyword to "" lets a later Search with the previous criteria go through
        /// instead of being treated as unchanged.
        /// </summary>
        private void ClearFilterFields()
        {
            // This is to trigger property changed even if values are assigned to null or empty for the first time
            Symbol = null;Symbol = "";
            // Null list criteria count as empty in Search's all-empty check.
            Account = null;
            OrdType = null;
            Destination = null;
            FilterKeyword = "";
        }

        /// <summary>
        /// Disposes the grid stream before clearing Data, so no batch from the old query is added
        /// after the clear; OrdersCount is left at its last value.
        /// </summary>
        private void ClearGrid()
        {
            gridDataSubscription?.Dispose();
            gridDataSubscription = null;
            Data.Clear();
          

        }

      

      

        /// <summary>
        /// Called by the POCO proxy after ParentViewModel is assigned; it attaches to the parent's
        /// change events and copies the parent's current open-order query.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            // implement logic after parent view model was set
            //Subscribe property changed for the dependency property

            if (ParentViewModel != null)
            {
                if (ParentViewModel is INotifyPropertyChanged notifyParent)
                {
                    notifyParent.PropertyChanged += NotifyProperty_PropertyChanged;
                }
            }
            // Copying OpenOrdersParam here covers a value the parent set before this view model
            // was attached, since the change handler only sees later changes.
            if ((ParentViewModel != null) && (ParentViewModel is TabsViewModel tParentvm))
            {
                if (tParentvm.OpenOrdersParam != OpenOrdersQuery)
                {
                    // Assigning it triggers OnOpenOrdersQueryChanged, which builds the open-order
                    // count subscription.
                    OpenOrdersQuery = tParentvm.OpenOrdersParam;
                }

            }
        }


        /// <summary>
        /// This function triggied when the parent viewmodel ha some property change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for every parent property change; only a TabsViewModel parent is handled.
            if (ParentViewModel != null)
            {
                if (ParentViewModel is TabsViewModel tabsViewModel)
                {
                    //Set the parent view model
                    if (tabsViewModel.ParentViewModel is BlotterWindowViewModel blotterWindowVM)
                    {
                        // Refreshed on every parent change, whatever the property name, from the
                        // tab parent's own BlotterWindowViewModel parent.
                        IsUnknownAccountBlotter = blotterWindowVM.IsUnknownAccountBlotter;
                    }

                    switch (e.PropertyName)
                    {
                        //change the blotter background color based on the set color
                        case "ColorArgs":
                            // The parent can forward the color editor's event, so linking goes
                            // through the same path as a local color pick.
                            ChangeColor(tabsViewModel.ColorArgs);
                            break;
                        case "OpenOrdersParam":

                            // The comparison avoids reassigning the same query, which would
                            // rebuild the count subscription.
                            if (OpenOrdersQuery != tabsViewModel.OpenOrdersParam)
                            {
                                OpenOrdersQuery = tabsViewModel.OpenOrdersParam;
                            }
                            break;
                        case nameof(BlotterType):// checking menu item blottertype
                            BlotterType = tabsViewModel.BlotterType;
                            if (BlotterType == BlotterViewType.OrderBlotter || BlotterType == BlotterViewType.OrderBlotterPersisted)
                            {
                                // For order blotters pagination depends on the window permission;
                                // other blotter types keep the value they already had.
                                IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible(nameof(BlotterWindow), nameof(WindowPermissions.AllowPaginationBlotter));
                            }
                            else if(BlotterType == BlotterViewType.UnknowOrderBlotter)
                            {
                                // The unknown-order blotter type forces the unknown-account mode,
                                // which limits double-click to the audit trail.
                                IsUnknownAccountBlotter = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Any previous count stream is dropped first, so at most one count subscription exists;
        /// with pagination on, OpenOrder stops updating.
        /// </summary>
        protected void OnOpenOrdersQueryChanged()
        {
            // Open order count only subscribed if pagination is disabled
            openOrdersCountSubscription?.Dispose();
            if (OpenOrdersQuery != null && !IsPaginationAllow)
            {
                var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(OpenOrdersQuery.Provider);
                // CountChanged pushes the cache's item count, so OpenOrder tracks how many open
                // orders the query currently holds.
                openOrdersCountSubscription = provider.GetData<IObservableCache<Order, string>>(OpenOrdersQuery.QueryObject).CountChanged.Subscribe(x => OpenOrder = x);
            }
        }

        #region Grid events
        //Focused row change Handler for grid FocusedRowChange event

        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            // A focus change publishes the focused order's symbol to windows sharing the link
            // color; with no color or the #00FFFFFF value nothing is sent.
            if (e.NewRow != null)
            {
                dynamic newMessage = new ExpandoObject();
                newMessage.Symbol = ((Order)e.NewRow).Symbol;
                if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
                    LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, newMessage);
            }
        }

        //Row Double click handler for  grid's MouseDoubleClick Event
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            //Ignore dbl click from unknown blotter only order audit trail command is allowe and other command should be ignored
            if(IsUnknownAccountBlotter && OrderBlotterWindowSettings.CommandForDblClick != "OrderAuditTrail")
            {
                // In an unknown-account blotter every double-click command except OrderAuditTrail
                // is ignored.
                return;
            }

            // Only left-button double-clicks act; the handle check skips negative handles and
            // handles at or beyond Data.Count.
            if (e.ChangedButton == MouseButton.Left)
            {
                // Get the row corresponding the the row handle under the mouse
                if (e.HitInfo.RowHandle >= 0 && e.HitInfo.RowHandle < Data.Count)
                {
                    // The configured command string picks one branch, and each branch except
                    // OrderAuditTrail also needs its target window to be allowed; if the check
                    // fails nothing happens and no other branch is tried.
                    if (OrderBlotterWindowSettings.CommandForDblClick == "ModifyL2" && PackageManager.Instance.CheckIsWindowAllowed(nameof(LevelIIWindow)))
                    {
                        _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterViewModel), nameof(RowDoubleClick));
                        // The modify commands get the row object plus the shared message box
                        // service so that the action can report problems.
                        var dblClickCommand = new CommandInfo() { Command = "ModifyL2", Args = new object[] { "Order", e.Source.DataControl.GetRow(e.HitInfo.RowHandle), MessageBoxService }};
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterViewModel), nameof(RowDoubleClick), dblClickCommand.Command);
                        ActionManager.Instance.PerformAction(dblClickCommand);
                    }
                    else if (OrderBlotterWindowSettings.CommandForDblClick == "ModifyOE" && PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow)) && PackageManager.Instance.WindowPermissionIsEnable(nameof(TicketWindow), nameof(WindowPermissions.IsModifyCancelAllowed)))
                    {
                        _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterViewModel), nameof(RowDoubleClick));
                        var dblClickCommand = new CommandInfo() { Command = "ModifyOE", Args = new object[] { "Order", e.Source.DataControl.GetRow(e.HitInfo.RowHandle), MessageBoxService } };
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterViewModel), nameof(RowDoubleClick), dblClickCommand.Command);
                        ActionManager.Instance.PerformAction(dblClickCommand);
                    }
                    else if (OrderBlotterWindowSettings.CommandForDblClick == "PopulateOE" && PackageManager.Instance.CheckIsWindowAllowed(nameof(TicketWindow))
                        && PackageManager.Instance.WindowPermissionIsEnable(nameof(BlotterWindow), nameof(WindowPermissions.IsOrderCreationAllowed)))
                    {
                        _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterViewModel), nameof(RowDoubleClick));
                        // PopulateOE passes true and the unknown-account flag instead of the
                        // message box service.
                        var dblClickCommand = new CommandInfo() { Command = "PopulateOE", Args = new object[] { "Order", e.Source.DataControl.GetRow(e.HitInfo.RowHandle), true,IsUnknownAccountBlotter } };
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterViewModel), nameof(RowDoubleClick), dblClickCommand.Command);
                        ActionManager.Instance.PerformAction(dblClickCommand);
                    }
                    else if (OrderBlotterWindowSettings.CommandForDblClick == "PopulateChart" && PackageManager.Instance.CheckIsWindowAllowed(nameof(ChartWindow)))
                    {
                        _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterViewModel), nameof(RowDoubleClick));
                        // The chart only needs the symbol, so the row is cast to Order here.
                        var dblClickCommand = new CommandInfo() { Command = "PopulateChart", Args = new object[] { ((Order)(e.Source.DataControl.GetRow(e.HitInfo.RowHandle))).Symbol } };
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterViewModel), nameof(RowDoubleClick), dblClickCommand.Command);
                        ActionManager.Instance.PerformAction(dblClickCommand);
                    }
                    else if (OrderBlotterWindowSettings.CommandForDblClick == "OrderAuditTrail")
                    {
                        _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(BlotterViewModel), nameof(RowDoubleClick));
                        // The audit trail command goes out under the name PopulateFlyoutOAT with
                        // the Order as the third argument.
                        var dblClickCommand = new CommandInfo() { Command = "PopulateFlyoutOAT", Args = new object[] { "OrderAuditTrail", false, (Order)(e.Source.DataControl.GetRow(e.HitInfo.RowHandle)) } };
                        _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(BlotterViewModel), nameof(RowDoubleClick), dblClickCommand.Command);
                        ActionManager.Instance.PerformAction(dblClickCommand);
                    }
                }
            }
        }

        //Handler for grid RecreateOrder command message
        public void RecreateOrder(CommandInfo commandInfo)
        {
            // Added args[0] and args[0] as isncenter and command type to handle different scenario
            var recreateOrderCommand = new CommandInfo() { Command = "RecreateOrder", Args = new object[] { commandInfo.Args[0], commandInfo.Args[1], commandInfo.Args[2], commandInfo.Args[3] } };
            // Forwards only the first four incoming arguments; fewer than four throws
            // IndexOutOfRangeException.
            ActionManager.Instance.PerformAction(recreateOrderCommand);
        }

        //ChangeColor Handler for Color Edit Link
        // if none is selected then remove the old subscription even if same color is selected
        public void ChangeColor(RoutedEventArgs args)
        {
            // The event source must be a PopupColorEdit; otherwise sender is null and reading Text
            // throws.
            var sender = args.Source as PopupColorEdit;
            // Example: linked to #FF0000 and choosing #00FFFFFF removes the link and stores
            // #00FFFFFF, so FocusedRowChange stops publishing.
            if (sender.Text == "#00FFFFFF")
            {
                UnSubscribeForLinked();
                selectedColor = sender.Text;
            }
            else
            {
                // Choosing #FF0000 again keeps the old link and subscribes once more; choosing
                // #00FF00 removes the #FF0000 link first.
                if (sender.Text != selectedColor)
                {
                    //This will unsubscribe the old subscription
                    UnSubscribeForLinked();
                }
                /*Subscribion takes place regardless of whether a user selects the same color
                  or different colors it is cost effective to subscribe to the same color again*/
                selectedColor = sender.Text;
                // Subscribing when the same color is picked again overwrites
                // linkedWindowSubscription with a new handle.
                SubscribeForLinked(sender.Text);
                _logger.Info("{Class} : {Method}, Link Blotter window with color code {source}", nameof(BlotterViewModel), nameof(ChangeColor), sender.Text);
            }
        }

        //This method takes the color id and subscribe the observable for that id from the LinkedWindowManager 
        //and perform some action 
        private void SubscribeForLinked(string color)
        {
            // Subscribe() with no handlers attaches to the color's stream without acting on its
            // values here; the returned handle is what UnSubscribeForLinked disposes.
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).DistinctUntilChanged().ObserveOnDispatcher().Subscribe();
        }

        //This method unsubscribe from the obersable exist for the color id from the LinkedWindowManager 
        //by passing the id  of the selected color
        private void UnSubscribeForLinked()
        {
            // With no color ever chosen there is nothing to release, so the manager is not called.
            if (string.IsNullOrEmpty(selectedColor))
                return;
            linkedWindowSubscription?.Dispose();
            // The manager is told about the color as well as the local handle being disposed.
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);
            _logger.Info("{Class} : {Method}, Un-Link Blotter window with color code {selectedColor}", nameof(BlotterViewModel), nameof(UnSubscribeForLinked), selectedColor);

        }
        #endregion

        // Data subscriptions

        /// <summary>
        /// The property change triggered only if the properties changed from the UserControl not if some global changes happened outside the usercontrol 
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            // Sets up the data streams for the new query; Search and Clear unsubscribe the old
            // query before assigning Parameter.
            try
            {
                // IsOpenOrder is derived from the query type here, and Search, Clear and shutdown
                // read it later.
                if (Parameter is QueryRequest qparam)
                {
                    // While subscribing to a open order request, set IsOpenOrder to true
                    if (((QueryType)qparam.QueryType).EqualsAny( QueryType.OpenOrders, QueryType.FilteredOpenOrdersRecords, QueryType.PaginationOpenOrders, QueryType.PaginationFilterOpenOrders))
                    {
                        IsOpenOrder = true;
                    }
                    else
                        IsOpenOrder = false;
                    
                    // The provider is looked up by the name carried in the request, so different
                    // requests can stream from different providers.
                    var ordersProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(qparam.Provider);
                    // Connection state updates are marshalled to the dispatcher before
                    // ConnectionState is set.
                    connectionStateSubscription = ordersProvider.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);
                    if (ordersProvider != null)
                    {
                        // Each change set is cut down to adds, removes and updates and split into
                        // three lists, then handed to the dispatcher. Example: 3 adds, 1 remove
                        // and 2 updates give Item1 with 3 orders appended, Item2 with 1 removed,
                        // and Item3 with 2 checked for rejection.
                        gridDataSubscription = ordersProvider.GetData<IObservableCache<Order, string>>(qparam.QueryObject)
                            .Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove, ChangeReason.Update)
                            .Select(updates => (updates.Where(x => x.Reason.Equals(ChangeReason.Add)).Select(y => y.Current).ToList(),
                                updates.Where(x => x.Reason.Equals(ChangeReason.Remove)).Select(y => y.Current).ToList(),
                                updates.Where(x => x.Reason.Equals(ChangeReason.Update)).Select(y => y.Current).ToList())).ObserveOnDispatcher()
                            .Subscribe(updates =>
                            {
                                // The filter text is saved before it is blanked so that it can be
                                // restored after the rows change.
                                var tempKeyword = FilterString;
                                if (IsFilterEnabled)
                                {
                                    FilterString = null; //Avoid false count row && on removing, it causes cell limit validation
                                }
                                // The range calls on the custom collection receive 500 as their
                                // second argument.
                                if (updates.Item1.Any())
                                    Data.AddRange(updates.Item1, 500);
                                if (updates.Item2.Any())
                                    Data.RemoveRange(updates.Item2, 500);
                                if (updates.Item3.Any())
                                    foreach (var order in updates.Item3)
                                    {
                                        // Updated orders are only checked here; a rejection opens
                                        // a non-modal box when the setting allows it, once for
                                        // each rejected update that arrives.
                                        if (order.StatusDesc == "Rejected" && OrderBlotterWindowSettings.IsRejectReasonMessageboxAllowed)
                                            ShowNonModalMessag(order);
                                    }

                                if (IsFilterEnabled)
                                {
                                    FilterString = tempKeyword;
                                }
                                // Taken after adds and removes, so the count matches the rows just
                                // applied.
                                OrdersCount = Data.Count;
                            });
                    }

                    // If it is open order and pagination mode is not enable, then subscribe to get the total open qty
                    if (IsOpenOrder && !IsPaginationAllow)
                    {
                        // QueryWhenChanged sums CompleteLeaveQty over every cached order after
                        // each change. For example, open orders with 100 and 250 leaves give 350;
                        // an empty cache gives 0.
                        gridDataSubscription_OpenSharesTotal = ordersProvider.GetData<IObservableCache<Order, string>>(qparam.QueryObject)
                            .Connect().QueryWhenChanged(query => query.Items.Sum(x => x.CompleteLeaveQty))
                            .Subscribe(x => OpenSharesTotal = x);
                    }
                }
            }
            catch (Exception ex)
            {
                // Setup failures are logged at Info level and swallowed, so the property setter
                // never throws.
                _logger.Info(ex, ex.Message);
            }
        }
        /// <summary>
        /// This handler triggered when dispatcher is getting shutdown, resources are removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Tears down all streams when the dispatcher shuts down.
            _logger.Info("{Class} : {Method}, Closing window", nameof(BlotterViewModel), nameof(CurrentDispatcher_ShutdownStarted));
            // Server-side unsubscription runs only when Parameter is a QueryRequest and an
            // open-order query is set.
            if (Parameter is QueryRequest && OpenOrdersQuery != null)
            {
                if (Parameter != null)
                {
                    Unsubscribe(Parameter);
                }
                if (OpenOrdersQuery != null && !IsPaginationAllow)
                {
                    this.Unsubscribe(OpenOrdersQuery);
                }
                if (IsOpenOrder && !IsPaginationAllow && Parameter != null)
                {
                    Unsubscribe(Parameter);
                }
            }
            // Detaches from the global settings object, which outlives this view model and would
            // otherwise keep this instance reachable.
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;
            // Local subscriptions are disposed whatever the query state.
            gridDataSubscription?.Dispose();
            gridDataSubscription_OpenSharesTotal?.Dispose();
            connectionStateSubscription?.Dispose();
            openOrdersCountSubscription?.Dispose();
            UnSubscribeForLinked();
        }

        /// <summary>
        /// Releases a query both locally and on the provider.
        /// </summary>
        private void Unsubscribe(object _parameter)
        {
            // The grid is emptied before the server-side request is sent.
            ClearGrid();
            if (_parameter is QueryRequest queryRequest)
            {
                // The unsubscribe request is built from the original query type and its key, so it
                // addresses the same subscription that was opened.
                var queryKey = queryRequest.QueryObject.QueryKey;
                var request = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)queryRequest.QueryType, queryKey);
                var ordersUnsubProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(request.Provider);
                // The null-conditional call skips the request when no provider is registered under
                // that name.
                ordersUnsubProvider?.UnSubscribe(request.QueryObject);
            }
        }

        /// <summary>
        /// Runs for every progress model property change and acts only while IsFileError is set.
        /// </summary>
        private void BarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsFileError is reset first, so a later change event sees it false and the error box
            // opens once per error.
            if (ProgressBarModel.IsFileError)
            {
                ProgressBarModel.IsFileError = false;
                ProgressBarModel.ShowProgressbar = false;
                ProgressBarModel.ProgressValue = 0;
                // Dispatcher is needed as any exception will break the BackGroundworker flow
                MessageBoxService.Dispatcher.Invoke(() => MessageBoxService.ShowMessage(ProgressBarModel.ErrorMsg, "Error", MessageButton.OK, MessageIcon.Error));
            }
        }

        /// <summary>
        /// An empty property name means every property may have changed, so it is handled the same
        /// as a TimeZone change.
        /// </summary>
        private void GeneralSettingsWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GeneralSettings.TimeZone):// Timezone changes
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }


        //Update the TransactTimeExpression and ExpireTimeExpression based on the timezone
        private void UpdateTransactTimeExpression()
        {
            // Reads the global settings object directly rather than the instance's property.
            var timestr = Managers.Settings.Instance.GeneralSettings.TimeZone;
            // Falls back to the local zone when the setting is empty or unknown, and to UTC when
            // the entry has no TimeZoneInfo value.
            var timezone = string.IsNullOrEmpty(timestr) || !StaticData.Instance.CmbTimeZones.Contains(timestr) ? TimeZoneInfo.Local : StaticData.Instance.CmbTimeZones[timestr].GetValueOrDefault<TimeZoneInfo>("TimeZoneInfo", TimeZoneInfo.Utc);
            // The offset is taken for the current instant, so a daylight-saving change later is
            // not reflected until the next refresh. Example: an offset of -5 gives
            // AddHours([TransactTime], -5); a half-hour zone gives 5.5, with an invariant dot.
            TransactTimeExpression = $"AddHours([TransactTime], {timezone.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
            ExpireTimeExpression = $"AddHours([ExpireTime], {timezone.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }
        //Message box that opens when a rejected status message is received
        private void ShowNonModalMessag(Order order)
        {
            // The box shows the order's QOrderID and its Text as the reason, with the
            // DefaultDesktopOnly option.
            NonModalMessageBoxService.Show($"Order ID : {order.QOrderID} \nReason : {order.Text}", 
                "Order Rejected", 
                MessageBoxButton.OK, 
                null,
                null,
                MessageBoxOptions.DefaultDesktopOnly
                );
        }
    }
}
