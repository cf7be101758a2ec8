/*
 * Backs an option-positions grid. A string Parameter ("Default", "PaginationFilter" or filter
 * text) is turned into a streaming QueryRequest, and the provider's cache adds and removes are
 * mirrored into SourceList, which a RealTimeSource feeds to the grid. Assigning Parameter is the
 * one entry point for loading. The POCO-generated setter calls OnParameterChanged, which turns a
 * string into a QueryRequest, assigns it back and re-enters to subscribe. ApplyFilter and
 * ClearFilter must unsubscribe while the old QueryRequest is still in Parameter, then assign a new
 * string. Parent property changes bring in filter and view-type state, focused-row changes keep
 * copies for the shortcut commands, and GetState/SetState persist the filter state and restart the
 * query.
 */
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.UI.Data;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Utils;
using DevExpress.Xpf.ChunkList;
using DevExpress.Xpf.Grid;
using DynamicData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Client.UI.Managers;
using Client.UI.Services;
using System.Reactive.Concurrency;
using NLog;
using Client.LibBO.StaticData;
using System.Globalization;
using Client.Global.Extensions;
using System.Dynamic;
using Client.UI.Interfaces;
using Client.Communication;
using Client.UI.Settings;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The DevExpress POCO attribute makes the framework generate a subclass that overrides each
    /// virtual property to raise PropertyChanged and call a matching On&lt;Name&gt;Changed method,
    /// which is how OnParameterChanged and OnParentViewModelChanged run. Non-virtual properties
    /// such as SourceList, Data, Predicate and CurrentFilterQuery raise no notification.
    /// </summary>
    [POCOViewModel]
    public class OptionPositionViewModel : StateAwareViewModel, IDefaultInputBinding, ISupportParameter, ISupportParentViewModel {
        
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Row store for the grid; only the dispatcher-marshalled subscription in
        /// OnParameterChanged adds and removes items, and UnSubscribeData empties it.
        /// </summary>
        public ChunkList<PositionWithMKTDataObject> SourceList { get; set; } = new ChunkList<PositionWithMKTDataObject>(100, true, true);

        /// <summary>
        /// Subscription to the provider cache for the current QueryRequest; UnSubscribeData
        /// disposes and nulls it so the next query starts a fresh one.
        /// </summary>
        private IDisposable? gridDataSubscription;
        /// <summary>
        /// Holds either a string command or the QueryRequest built from it; OnParameterChanged runs
        /// on each assignment and handles the two forms differently.
        /// </summary>
        public virtual object Parameter { get; set; }
        public virtual int FocusedRowIndex { get; set; }
        /// <summary>
        /// Copy of the focused row rebuilt by UpdateRowCopy and passed to the shortcut commands;
        /// null when no row is focused.
        /// </summary>
        public virtual PositionWithMKTDataObject? FocusedRowUnderlyingObjectCopy { get; set; }
        /// <summary>
        /// Clone of the focused row's Position, or an empty Position when the row has quote data
        /// but no position with an ID.
        /// </summary>
        public Position FocusedPositionRowObjectCopy { get; set; }
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }
        public virtual bool isModify { get; set; }
        public virtual string CurrencyFormat { get; set; }
        public virtual CultureInfo CultureInfoCurrency { get; set; }
        /// <summary>
        /// RealTimeSource bound to SourceList in the constructor; the grid rows it yields are
        /// RealTimeProxyForObject snapshots, which is why FocusedRowChange and UpdateRowCopy read
        /// proxies instead of list items.
        /// </summary>
        public RealTimeSource Data { get; set; } = new RealTimeSource();
        /// <summary>
        /// Set once a row gains focus; UpdateRowCopy rebuilds FocusedRowUnderlyingObjectCopy only
        /// while it is true.
        /// </summary>
        public virtual bool isRowFocoused { get; set; }
        /// <summary>
        /// Integer form of the provider's connection state, updated on the dispatcher.
        /// </summary>
        public virtual int ConnectionState { get; set; }
        
        public virtual object SelectedPositions { get; set; }
        public virtual OptionPositionWindowSettings OptionPositionWindowSettings { get; set; }
        private IDisposable? connectionStateSubscription;
        private IDisposable? linkedWindowSubscription;
        public InputBindingCollection DefaultInputBindings { get; set;}
        /// <summary>
        /// Last string parameter handled by OnParameterChanged; GetState persists it.
        /// </summary>
        public virtual string UpdateParamQuery { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual string Symbol { get; set; } = "";
        public virtual string SearchedString { get; set; }
        public virtual string FilteredFirm { get; set; }
        /// <summary>
        /// Firm accounts copied from the parent window and passed to the add, increase, decrease
        /// and flatten commands.
        /// </summary>
        public virtual List<string> FirmAccounts { get; set; }
        public virtual bool ShowFirmPosition { get; set; }
        public virtual bool IsFiltered { get; set; }
        public virtual string FilteredQuery { get; set; }
        /// <summary>
        /// Copied from the parent; used only to build the cache key of a filtered-records query.
        /// </summary>
        public string Predicate { get; set; }
        private string selectedColor { get; set; }
        /// <summary>
        /// When true, "Default" resolves to the paginated option-positions query instead of the
        /// plain one; its value comes from the window permission.
        /// </summary>
        public virtual bool IsPaginationAllow { get; set; }
        /// <summary>
        /// Account criteria for ApplyFilter; null or empty together with an empty Symbol means no
        /// filter.
        /// </summary>
        public virtual List<object> Account { get; set; }
        /// <summary>
        /// Filter text of the active paginated-filter query; ApplyFilter compares against it to
        /// skip resubscribing for unchanged criteria, and it forms part of the query key.
        /// </summary>
        public string CurrentFilterQuery { get; set; }
        public virtual PositionViewType PositionViewType { get; set; }


        public void Onload()
        {
        }

        public OptionPositionViewModel()
        {

            _logger.Info("{Class} : {Method}, Loading Option Position Window.", nameof(OptionPositionViewModel), nameof(OptionPositionViewModel));
            this.Name = "OptionPositionViewModel";
            // Binding the RealTimeSource to SourceList here means every later Add or Remove on the
            // list reaches the grid through it.
            this.Data.DataSource = this.SourceList;

            this.OptionPositionWindowSettings = Managers.Settings.Instance.OptionPositionWindowSettings;

            // -1 stands for no focused row.
            this.FocusedRowIndex = -1;
            this.FlyoutDataContext = new FlyoutViewModel(this.OptionPositionWindowSettings.FlyoutControlSettings);
            // CreateSpecificCulture returns a new writable culture, so setting the negative
            // pattern does not touch a shared en-US instance; pattern 0 puts negative amounts in
            // parentheses, e.g. ($1.00).
            this.CultureInfoCurrency = CultureInfo.CreateSpecificCulture("en-US");
            this.CultureInfoCurrency.NumberFormat.CurrencyNegativePattern = 0;
            System.Globalization.CultureInfo customCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            customCulture.NumberFormat.CurrencyNegativePattern = 0;
            // Builds the grid's currency format string from the configured text format; see
            // generateCurrencyFormat for a traced example.
            this.CurrencyFormat = generateCurrencyFormat(OptionPositionWindowSettings.Textformat.CurrencyFormat, customCulture);

#pragma warning disable CS8622
            // Any property change on the text format settings rebuilds CurrencyFormat, without
            // checking which property changed.
            this.OptionPositionWindowSettings.Textformat.PropertyChanged += OnPositionWindowSettings_PropertyChanged;
#pragma warning restore CS8622
            // Active is a static localizer, so this assignment applies to grid strings globally,
            // not just to this window.
            GridControlLocalizerEx.Active = new GridControlLocalizerEx();
            ((INotifyPropertyChanged)this).PropertyChanged += OptionPositionViewModel_PropertyChanged;
        }


        /// <summary>
        /// Same rebuild as in the constructor, on a fresh culture each time.
        /// </summary>
        private void OnPositionWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            System.Globalization.CultureInfo customCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            customCulture.NumberFormat.CurrencyNegativePattern = 0;
            this.CurrencyFormat = generateCurrencyFormat(OptionPositionWindowSettings.Textformat.CurrencyFormat, customCulture);
        }



        /// <summary>
        /// Teardown order: stop the connection feed and release the RealTimeSource, then drop the
        /// data stream (which also clears SourceList and notifies the provider), then unlink.
        /// </summary>
        public void Closing()
        {

            _logger.Info("{Class} : {Method}, Shutting down the Position window.", nameof(OptionPositionViewModel), nameof(Closing));
            connectionStateSubscription?.Dispose();
            Data?.Dispose();
            UnSubscribeData();
            UnSubscribeForLinked();

        }

        /// <summary>
        /// Must run while Parameter still holds the QueryRequest being dropped. The unsubscribe
        /// request is built from its query type and key, and a string Parameter skips the provider
        /// call entirely. This is why ApplyFilter and ClearFilter call it before assigning a new
        /// Parameter.
        /// </summary>
        private void UnSubscribeData()
        {
            this.gridDataSubscription?.Dispose();
            gridDataSubscription = null;
            // Clearing the list removes every row through the RealTimeSource, so the grid stays
            // empty until the next query's adds arrive.
            this.SourceList.Clear();

            if (this.Parameter is QueryRequest)
            {
                QueryRequest request = this.Parameter as QueryRequest;
                // Built from the same query type and inner key as the subscription, so the
                // provider can match the two.
                QueryRequest unsubscribeRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)request.QueryType, request.QueryObject.InnerQuery.QueryObject.QueryKey);

                // With no provider registered for the request, only the local side is torn down.
                IStreamableDataProvider<QueryDetail> dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsubscribeRequest.Provider);
                if (dataProvider != null)
                    dataProvider.UnSubscribe(unsubscribeRequest.QueryObject.InnerQuery.QueryObject);
            }
        }


        /// <summary>
        /// Called by the POCO setter on every Parameter change. A string is resolved to a
        /// QueryRequest and written back to Parameter, which calls this method again and takes the
        /// QueryRequest branch. For example, "Default" with IsPaginationAllow false becomes an
        /// OptionPositions request, and the second pass subscribes to its cache.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            try
            {
                _logger.Info("{Class} : {Method}, Fetching data from the provider.", nameof(OptionPositionViewModel), nameof(OnParameterChanged));

                if (this.Parameter is string)
                {
                    string query = this.Parameter as string;
                    _logger.Info("{Class} : {Method}, Setting Parameter for Position.", nameof(OptionPositionViewModel), nameof(OnParameterChanged));
                    // "Default" chooses the paginated or plain query from IsPaginationAllow, so
                    // that flag must be settled first, as SetState arranges.
                    if (query == "Default")
                    {
                        this.UpdateParamQuery = query;
                        if (IsPaginationAllow)
                            this.Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionPositions, false, "", "", "");
                        else
                            this.Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OptionPositions, false, "", "", "");
                    }
                    else if (query == "PaginationFilter")
                    {
                        this.UpdateParamQuery = query;
                        // The cache key joins the query type name, an underscore and
                        // CurrentFilterQuery, so each distinct filter gets its own key.
                        this.Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOptionPositions, false, this.CurrentFilterQuery, "", $"{QueryType.PaginationFilterOptionPositions}_{this.CurrentFilterQuery}");
                    }
                    else
                    {
                        // Any other string is treated as filter text for the filtered-records
                        // query; its key is built from Predicate, not from the text itself.
                        this.UpdateParamQuery = query;
                        this.Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredOptionPositionRecords, false, this.UpdateParamQuery, "", $"{QueryType.FilteredOptionPositionRecords}_{this.Predicate}");
                    }
                }
                else if (this.Parameter is QueryRequest)
                {
                    QueryRequest request = this.Parameter as QueryRequest;

                    IStreamableDataProvider<QueryDetail> dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(request.Provider);


                    // Connection state changes are marshalled to the dispatcher before they update
                    // the bound ConnectionState.
                    this.connectionStateSubscription = dataProvider.ConnectionState
                        .ObserveOnDispatcher()
                        .Subscribe(x => this.ConnectionState = (int)x);


                    if (dataProvider != null)
                    {
                        // Only Add and Remove pass WhereReasonsAre, so changes to items already in
                        // the cache do not touch SourceList here; ObserveOnDispatcher keeps every
                        // list change on the UI thread.
                        this.gridDataSubscription = dataProvider.GetData<IObservableCache<PositionWithMKTDataObject, string>>(request.QueryObject.InnerQuery.QueryObject)
                                                                                                .Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                                                                                                .ObserveOnDispatcher()
                                                                                                .Subscribe(updates =>
                                                                                                {
                                                                                                    // A batch may hold several changes, applied in
                                                                                                    // arrival order.
                                                                                                    foreach (var update in updates)
                                                                                                    {

                                                                                                        switch (update.Reason)
                                                                                                        {
                                                                                                            case ChangeReason.Add:
                                                                                                                this.SourceList.Add(update.Current);
                                                                                                                break;

                                                                                                            case ChangeReason.Remove:
                                                                                                                this.SourceList.Remove(update.Current);
                                                                                                                break;
                                                                                                        }

                                                                                                    }
                                                                                                });

                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in this method is logged and not rethrown to whoever assigned
                // Parameter.
                _logger.Error(ex, ex.Message);
            }


        }
        /// <summary>
        /// Reacts to this view model's own PositionViewType changes, whether they come from the
        /// parent mirror or from SetState.
        /// </summary>
        private void OptionPositionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PositionViewType")
            {
                if (this.PositionViewType == PositionViewType.OptionPositionWindow || this.PositionViewType == PositionViewType.OptionPositionWindowPersisted)
                {
                    // A filtered window keeps its current pagination flag; otherwise the
                    // permission decides whether "Default" uses the paginated query.
                    if (!this.IsFiltered)
                        this.IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("OptionPositionWindow", "AllowPaginationOptionPosition");
                }

            }
        }
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            _ = e.ChangedButton;
        }

        /// <summary>
        /// Runs a shortcut key's position action on the focused row: the command and arguments the
        /// portfolio summary's row menu sends for an option row, under this window's permissions,
        /// settings and firm filter.
        /// </summary>
        public void ExecuteOptionCommand(string commandType)
        {
            _logger.Info("{Class} : {Method}, Executing Option Position command = {Command}", nameof(OptionPositionViewModel), nameof(ExecuteOptionCommand), commandType);
            CommandInfo commandInfo = new CommandInfo();
            // Each Args array is ordered and ends with the permission flag for that action.
            switch (commandType)
            {
                // The three cases share one command; commandType itself goes into Args to tell
                // them apart.
                case "_Increase":
                case "_Decrease":
                case "_Flatten":
                    commandInfo.Command = "OpenOptionQOE";
                    commandInfo.Args = new object[] { "Position", commandType, FocusedRowUnderlyingObjectCopy, OptionPositionWindowSettings.IsConfirmationMessageboxAllowed, FirmAccounts, FilteredFirm, PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "IsOrderCreationAllowed") };
                    break;
                // Adding does not use the focused row, so no row copy is passed.
                case "_Add":
                    commandInfo.Command = "OpenOptionMPForAdd";
                    commandInfo.Args = new object[] { "AddPosition", "AddNew", FirmAccounts, FilteredFirm, PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "AddPosition") };
                    break;
                case "_Update":
                    commandInfo.Command = "PopulateFlyoutOptionMP";
                    commandInfo.Args = new object[] { "UpdatePosition", commandType, FocusedRowUnderlyingObjectCopy, "Update", PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "UpdatePosition") };
                    break;
                case "_Delete":
                    commandInfo.Command = "DeleteOptionPosition";
                    // A new CustomMessageBoxService is created on each call and passed along with
                    // the text format settings.
                    commandInfo.Args = new object[] { "DeletePosition", FocusedRowUnderlyingObjectCopy, commandType, OptionPositionWindowSettings.IsConfirmationMessageboxAllowed, new CustomMessageBoxService(), OptionPositionWindowSettings.Textformat, PackageManager.Instance.WindowPermissionIsEnable("OptionPositionWindow", "DeletePosition") };
                    break;
            }
            ActionManager.Instance.PerformAction(commandInfo);
        }

        /// <summary>
        /// Runs when the parent is assigned; a null parent is ignored.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {

            if (this.ParentViewModel == null) return;

            var mwvm = this.ParentViewModel as INotifyPropertyChanged;
            if (mwvm != null)
            {
                // From here on, parent property changes flow into NotifyProperty_PropertyChanged.
                mwvm.PropertyChanged += NotifyProperty_PropertyChanged;
            }
            if (this.ParentViewModel is IStateInfoHolder stateInfoHolder)
            {
                // Hands this view model to the parent's state registry.
                stateInfoHolder.RegisterState(this);
            }
        }

    
        /// <summary>
        /// Mirrors selected properties from an OptionPositionWindowViewModel parent; other parent
        /// types and other property names are ignored.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.ParentViewModel != null)
            {

                OptionPositionWindowViewModel viewModel = this.ParentViewModel as OptionPositionWindowViewModel;

                if (viewModel != null)
                {
                    switch (e.PropertyName)
                    {
                        case "Predicate":
                            this.Predicate = viewModel.Predicate;
                            break;

                        // The filter query, firm and accounts are copied together whenever
                        // IsFiltered changes, so they stay in step.
                        case "IsFiltered":
                            this.IsFiltered = viewModel.IsFiltered;
                            this.FilteredQuery = viewModel.FilteredQuery;
                            this.FilteredFirm = viewModel.SelectedFirm;
                            this.FirmAccounts = viewModel.FirmAccounts;
                            break;
                        case "PositionViewType":
                            // Assigning PositionViewType also fires
                            // OptionPositionViewModel_PropertyChanged; the check below sets the
                            // flag for OptionPositionWindow even when filtered.
                            this.PositionViewType = viewModel.PositionViewType;
                            if (this.PositionViewType == PositionViewType.OptionPositionWindow)
                                this.IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("OptionPositionWindow", "AllowPaginationOptionPosition");
                           
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// A null new row clears the copy. Otherwise the proxy snapshot is copied and, when
        /// selectedColor is set and not "#00FFFFFF", the focused symbol is published to linked
        /// windows of that color.
        /// </summary>
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            
            if (e.NewRow != null)
            {
                RealTimeProxyForObject newRow = e.NewRow as RealTimeProxyForObject;
                isRowFocoused = true;
                UpdateRowCopy(newRow!);
                if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
                {
                    // The published payload is a dynamic object carrying only a Symbol member.
                    dynamic obj = new ExpandoObject();
                    obj.Symbol = FocusedRowUnderlyingObjectCopy.Position.Symbol;
                    LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, obj);
                }
            }
            else
            {
                FocusedRowUnderlyingObjectCopy = null;
            }
        }
        /// <summary>
        /// Builds a custom .NET "positive;negative" format string from the culture. The integer
        /// part is "#" plus, for each group size, the group separator and that many "#". For en-US
        /// (group sizes {3}, "$", positive pattern 0) with "C2" and negative pattern 0, this gives
        /// "#,###" then "#,###0.00", so the result is "$#,###0.00;($#,###0.00)".
        /// </summary>
        public string generateCurrencyFormat(string currencyFormat, CultureInfo culture)
        {
            string positiveCurrencyFormat = "#";
            for (int i = 0; i < culture.NumberFormat.CurrencyGroupSizes.Length; i++)
            {
                positiveCurrencyFormat += culture.NumberFormat.NumberGroupSeparator;
                for (int j = 0; j < culture.NumberFormat.CurrencyGroupSizes[i]; j++)
                {
                    positiveCurrencyFormat += "#";
                }
            }
            int decimalPlaces;
            // currencyFormat needs at least two characters. Only index 1 is read as one digit, so
            // a non-digit or 0 gives no decimal part and "C12" gives one place.
            if (int.TryParse(currencyFormat[1].ToString(), out decimalPlaces) && decimalPlaces > 0)
            {
                // The "0" before the separator forces a leading digit for values below one, giving
                // 0.50 rather than .50.
                positiveCurrencyFormat += "0" + culture.NumberFormat.CurrencyDecimalSeparator;
                for (int i = 0; i < decimalPlaces; i++)
                {
                    positiveCurrencyFormat += "0";
                }
            }
            string positiveFormat = GetPositiveFormat(culture.NumberFormat.CurrencyPositivePattern, culture.NumberFormat.CurrencySymbol, positiveCurrencyFormat);
            string negativeFormat = GetNegativeFormat(culture.NumberFormat.CurrencyNegativePattern,
                                                        culture.NumberFormat.NegativeSign,
                                                        culture.NumberFormat.CurrencySymbol,
                                                        positiveCurrencyFormat);
            return positiveFormat + ";" + negativeFormat;
        }

        /// <summary>
        /// Maps .NET CurrencyPositivePattern values 0 to 3 to a layout of symbol and number; any
        /// other value returns null.
        /// </summary>
        public static string GetPositiveFormat(int pattern, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return $"{currSym}{numberFormat}";
                case 1:
                    return $"{numberFormat}{currSym}";
                case 2:
                    return $"{currSym} {numberFormat}";
                case 3:
                    return $"{numberFormat} {currSym}";
            }

            return null;
        }

        /// <summary>
        /// Maps CurrencyNegativePattern values 0 to 15. In the negative section of a custom format
        /// .NET drops the sign, so negsign is placed literally; values outside that range return
        /// null.
        /// </summary>
        public static string GetNegativeFormat(int pattern, string negsign, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return $"({currSym}{numberFormat})";
                case 1:
                    return $"{negsign}{currSym}{numberFormat}";
                case 2:
                    return $"{currSym}{negsign}{numberFormat}";
                case 3:
                    return $"{currSym}{numberFormat}{negsign}";
                case 4:
                    return $"({numberFormat}{currSym})";
                case 5:
                    return $"{negsign}{numberFormat}{currSym}";
                case 6:
                    return $"{numberFormat}{negsign}{currSym}";
                case 7:
                    return $"{numberFormat}{currSym}{negsign}";
                case 8:
                    return $"{negsign}{numberFormat} {currSym}";
                case 9:
                    return $"{negsign}{currSym} {numberFormat}";
                case 10:
                    return $"{numberFormat} {currSym}{negsign}";
                case 11:
                    return $"{currSym} {numberFormat}{negsign}";
                case 12:
                    return $"{currSym} {negsign}{numberFormat}";
                case 13:
                    return $"{numberFormat}{negsign} {currSym}";
                case 14:
                    return $"({currSym} {numberFormat})";
                case 15:
                    return $"({numberFormat} {currSym})";
            }

            return null;
        }


        /// <summary>
        /// Scans the values of the proxy's Content dictionary, which is keyed by property
        /// descriptor, for the Position, L1QuoteData and LocateSummary objects.
        /// </summary>
        public void UpdateRowCopy(RealTimeProxyForObject proxy)
        {
            Dictionary<RealTimePropertyDescriptor, object>? content = proxy.Content;

            Position? p = null;
            L1QuoteData? q = null;
            LocateSummary? locateSummary = null;

            foreach (object obj in content.Values)
            {
                if (obj is Position)
                {
                    Position tmp = obj as Position;
                    // A Position without an ID is skipped, so a row backed only by quote data
                    // leaves p null.
                    if (string.IsNullOrEmpty(tmp.ID))
                        continue;

                    p = tmp;
                }
                else if (obj is L1QuoteData)
                    q = obj as L1QuoteData;
                else if (obj is LocateSummary)
                    locateSummary = obj as LocateSummary;             
            }

            // When neither a position nor a quote was found, nothing is updated and the previous
            // copies remain.
            if (p != null || q != null)
            {
                if (isRowFocoused)
                {
                    // Builds a new wrapper from the parts found in the proxy rather than using the
                    // grid row object itself.
                    FocusedRowUnderlyingObjectCopy = new PositionWithMKTDataObject(p, q, locateSummary);
                }

                FocusedPositionRowObjectCopy = new Position();
                if (p != null)
                    FocusedPositionRowObjectCopy = (Position)((ICloneable)p).Clone();
            }
        }

        /// <summary>
        /// Parameter must already be a QueryRequest, since the cast result is used directly.
        /// </summary>
        public virtual void ApplyFilter()
        {
            var queryType = (QueryType)(Parameter as QueryRequest).QueryType;
            // With no symbol and no account, only a paginated-filter query needs undoing, through
            // ClearFilter; any other query is left as is.
            if (string.IsNullOrEmpty(this.Symbol) && (this.Account == null || this.Account.Count < 1) )
            {
                if (queryType == QueryType.PaginationFilterOptionPositions)
                {
                    ClearFilter();
                }
                return;

            }

            string? query = UIHelper.GetFilterQueryForPagination(this.Symbol, this.Account);

            // Same criteria as the active filter, so the existing subscription is kept.
            if (this.CurrentFilterQuery == query)
                return;

            // Order matters: unsubscribe while Parameter still holds the old request, store the
            // filter text that the "PaginationFilter" case reads, then assign Parameter to trigger
            // it.
            this.UnSubscribeData();
            this.CurrentFilterQuery = query;
            this.Parameter = "PaginationFilter";
        }

        /// <summary>
        /// Parameter must be a QueryRequest, as in ApplyFilter. On the plain OptionPositions query
        /// there is no filter to drop, so only the fields reset; any other query is unsubscribed
        /// and replaced by "Default".
        /// </summary>
        public virtual void ClearFilter()
        {
            if ((Parameter as QueryRequest).QueryType == (int)QueryType.OptionPositions)
            {
                ClearFilterFields();
                return;
            }
            this.UnSubscribeData();

            ClearFilterFields();

            this.Parameter = "Default";
        }

        private void ClearFilterFields()
        {
            this.Symbol = "";
            this.Account = null;
            // Resetting CurrentFilterQuery lets a later ApplyFilter with the same criteria
            // subscribe again.
            this.CurrentFilterQuery = "";
        }
       
        private void SubscribeForLinked(string color)
        {

            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color)
                                                                               .DistinctUntilChanged()
                                                                               .ObserveOnDispatcher()
                                                                               .Subscribe();
        }

        private void UnSubscribeForLinked()
        {

            // Nothing to unlink when no color was chosen.
            if (string.IsNullOrEmpty(selectedColor))
                return;

            linkedWindowSubscription?.Dispose();
            _logger.Info("{Class} : {Method}, Un-Link Position window with color code {selectedColor}.", nameof(OptionPositionViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }

        /// <summary>
        /// Adds this window's filter and view-type fields to the base state so SetState can restore
        /// them.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();

            state.UpdateParamQuery = UpdateParamQuery;
            state.IsFiltered = IsFiltered;
            state.FilteredFirm = FilteredFirm;
            state.FirmAccounts = FirmAccounts;
            state.FilteredQuery = FilteredQuery;
            state.PositionViewType = PositionViewType;

            return state; 
        }

        /// <summary>
        /// Restores the filter fields first, then the view type, then Parameter. The
        /// PositionViewType handler has therefore already set IsPaginationAllow when "Default" is
        /// resolved.
        /// </summary>
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            string query = state.GetValueOrDefault<string>("UpdateParamQuery", null);
            string SelectedFirm = state.GetValueOrDefault<string>("SelectedFirm", "");
                
            this.IsFiltered = state.GetValueOrDefault<bool>("IsFiltered", false);
            this.FilteredFirm = state.GetValueOrDefault<string>("FilteredFirm", "");
            // The accounts come back as List<object> and are cast element by element to strings; a
            // missing entry leaves FirmAccounts null.
            this.FirmAccounts = state.GetValueOrDefault<List<object>>("FirmAccounts",null)?.Cast<string>().ToList();
            this.FilteredQuery = state.GetValueOrDefault<string>("FilteredQuery", null);
            // The view type comes back as a long; a missing entry gives zero.
            this.PositionViewType = (PositionViewType)state.GetValueOrDefault<long>("PositionViewType",0);
            // An unfiltered state with a zero view type becomes the persisted option window, whose
            // change handler then reads the pagination permission.
            if(this.PositionViewType == 0 && !this.IsFiltered)
                this.PositionViewType = PositionViewType.OptionPositionWindowPersisted;


            // A filtered window restarts with its saved filter text, which OnParameterChanged
            // treats as a filtered-records query; otherwise it restarts with "Default".
            if (this.IsFiltered)
                this.Parameter = this.FilteredQuery;
            else
                this.Parameter = "Default";

        }
    }
}
