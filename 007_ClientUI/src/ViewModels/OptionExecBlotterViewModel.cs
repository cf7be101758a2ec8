/*
 * View model for a blotter grid of option executions, fed by a streaming data provider. Setting
 * Parameter to a QueryRequest connects to the provider. Connection state and the provider's
 * execution cache are then streamed into Data on the dispatcher, and ExecutionCount is kept
 * current; without pagination, a running total of LastShares is also kept. ApplyFilter and
 * ClearFilter first unsubscribe the current query, then assign a new request to Parameter, which
 * starts the whole subscription path again. The general time-zone setting drives a grid expression
 * that shifts TransactTime, and dispatcher shutdown unsubscribes and disposes everything.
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
using Client.UI.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DynamicData;
using NLog;
using Client.Global;
using ReportExporter;
using ReportExporter.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress builds a proxy subclass from this POCO type: its virtual properties raise change
    /// notifications, and it calls OnParameterChanged and OnParentViewModelChanged when those
    /// properties are set.
    /// </summary>
    [POCOViewModel]
    public class OptionExecBlotterViewModel : ISupportParameter, IDefaultInputBinding, ISupportParentViewModel
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Stream that feeds Data; ClearGrid disposes it and sets it to null before another query
        /// is subscribed.
        /// </summary>
        private IDisposable gridDataSubscription;
        /// <summary>
        /// Created only when pagination is not allowed; ClearGrid does not touch it.
        /// </summary>
        private IDisposable gridDataSubscription_LastShareTotal;
        public CustomObservableCollection<Execution> Data { get; set; } = new CustomObservableCollection<Execution>();

        private IDisposable connectionStateSubscription;
        public virtual string Symbol { get; set; } = "";
        public virtual ShowSearchPanelMode ShowSearchPanelMode { get; set; } = ShowSearchPanelMode.Always;

        /// <summary>
        /// Static, so each new instance replaces the service that every instance's progress error
        /// handler uses.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;

        private IDisposable linkedWindowSubscription;

        #region Constructor

        /// <summary>
        /// UpdateTransactTimeExpression runs here so the grid has an expression before any
        /// time-zone setting changes.
        /// </summary>
        public OptionExecBlotterViewModel()
        {
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            BlotterOptionTradeWindowSettings = Managers.Settings.Instance.BlotterOptionTradeWindowSettings;

            ProgressBarModel = new ReportProgressBarModel();
            ProgressBarModel.PropertyChanged += BarModel_PropertyChanged;

            MessageBoxService = new CustomMessageBoxService();

            // CurrentDispatcher is the dispatcher of the thread that builds this object, so
            // cleanup runs when that dispatcher shuts down, not when the view closes.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;

            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;

            UpdateTransactTimeExpression();
        }

        /// <summary>
        /// Reacts to any property change of the progress model. IsFileError is cleared first, so a
        /// change notification raised by these resets finds it false and does not show the message
        /// again.
        /// </summary>
        private void BarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ProgressBarModel.IsFileError == true)
            {
                ProgressBarModel.IsFileError = false;
                ProgressBarModel.ShowProgressbar = false;
                ProgressBarModel.ProgressValue = 0;
                // Invoke runs the message box synchronously on the message box service's
                // dispatcher.
                MessageBoxService.Dispatcher.Invoke(() => MessageBoxService.ShowMessage(ProgressBarModel.ErrorMsg, "Error", MessageButton.OK, MessageIcon.Error));
            }
        }

        #endregion Constructor

        #region For ParentViewModel

        public virtual object ParentViewModel { get; set; }

        /// <summary>
        /// Listens to the parent's property changes so that BlotterType can follow the enclosing
        /// tab.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += NotifyProperty_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Acts only when the parent is a TabForOptionTradeViewModel and its BlotterType changed.
        /// For the two option order blotter types, pagination follows a window permission, and an
        /// allowed pagination hides the grid's search panel.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel is TabForOptionTradeViewModel tabViewModel)
            {
                if (ParentViewModel != null && e.PropertyName == nameof(TabForOptionTradeViewModel.BlotterType))
                {
                    BlotterType = tabViewModel.BlotterType;
                    if (BlotterType == BlotterViewType.OptionOrderBlotter || BlotterType == BlotterViewType.OptionOrderBlotterPersisted)
                    {
                        IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("BlotterOptionTradeWindow", "AllowPaginationOptionBlotter");
                        if (IsPaginationAllow)
                        {
                            ShowSearchPanelMode = ShowSearchPanelMode.Never;
                        }
                    }
                }
            }
        }

        #endregion For ParentViewModel

        #region FocusChange

        private string selectedColor { get; set; }
        /// <summary>
        /// Builds an object holding the focused execution's symbol, but only when a row is focused
        /// and selectedColor is set to something other than #00FFFFFF.
        /// </summary>
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            if (e.NewRow != null && !String.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
            {
                dynamic objExpand = new ExpandoObject();
                objExpand.Symbol = ((Execution)(e.NewRow)).Symbol;
            }
        }

        #endregion FocusChange

        #region classfilds

        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }

        public virtual string TransactTimeExpression { get; set; }
        public virtual int ExecutionCount { get; set; }
        public virtual double LastSharesTotal { get; set; }
        public virtual ReportProgressBarModel ProgressBarModel { get; set; }
        public virtual List<object> Account { get; set; }
        public virtual bool IsPaginationAllow { get; set; }
        public string CurrentFilterQuery { get; set; }
        public BlotterViewType BlotterType { get; set; }
        public virtual string FilterString { get; set; }
        public virtual bool IsFilterEnabled { get; set; }

        public virtual BlotterOptionTradeWindowSettings BlotterOptionTradeWindowSettings { get; set; }

        #endregion classfilds

        #region OnCreate

        private void GeneralSettingsWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GeneralSettingsWindowSettings.TimeZone):
                // An empty property name is the usual signal that every property changed, so the
                // expression is rebuilt then too.
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        /// <summary>
        /// Uses the chosen zone when it is known, the local zone when the setting is empty or
        /// unknown, and UTC when the entry has no TimeZoneInfo. The offset is taken at the current
        /// moment, so a later daylight-saving change needs a rebuild. Example: a zone at UTC+5:30
        /// gives "AddHours([TransactTime], 5.5)"; invariant culture keeps the period, not a comma,
        /// as the decimal separator.
        /// </summary>
        private void UpdateTransactTimeExpression()
        {
            var selectedTimeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            TimeZoneInfo timeZoneInfo;
            if (string.IsNullOrEmpty(selectedTimeZone) || !StaticData.Instance.CmbTimeZones.Contains(selectedTimeZone))
            {
                timeZoneInfo = TimeZoneInfo.Local;
            }
            else
            {
                timeZoneInfo = StaticData.Instance.CmbTimeZones[selectedTimeZone].GetValueOrDefault(nameof(TimeZoneInfo), TimeZoneInfo.Utc);
            }
            TransactTimeExpression = $"AddHours([TransactTime], {timeZoneInfo.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }

        #endregion OnCreate

        #region OnClose

        /// <summary>
        /// Shutdown cleanup: stop the server query, dispose every stream, and detach from settings
        /// and the linked window.
        /// </summary>
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (Parameter != null)
            {
                if (Parameter is QueryRequest _queryRequest)
                {
                    Unsubscribe(_queryRequest);
                    if (IsPaginationAllow == false)
                    {
                        Unsubscribe(_queryRequest);
                    }
                }
            }
            gridDataSubscription?.Dispose();
            gridDataSubscription_LastShareTotal?.Dispose();
            connectionStateSubscription?.Dispose();

            // Detaching from the singleton settings keeps that object from holding a reference to
            // this view model.
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;

            UnSubscribeForLinked();
        }

        /// <summary>
        /// Empties the grid first, disposing its stream and clearing Data. It then builds an
        /// unsubscribe request for the same query type and key and sends it to that request's
        /// provider. If no provider is found, nothing is sent.
        /// </summary>
        public void Unsubscribe(QueryRequest _parameter)
        {
            _logger.Info("{Class} : {Method}, Closing Execution order.", nameof(OptionExecBlotterViewModel), nameof(Unsubscribe));
            ClearGrid();
            var queryKey = _parameter.QueryObject.QueryKey;
            var unsubscibeRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)_parameter.QueryType, queryKey);
            var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsubscibeRequest.Provider);
            dataProvider?.UnSubscribe(unsubscibeRequest.QueryObject);
        }

        #endregion OnClose

        #region OnLoad

        public virtual object Parameter { get; set; }

        public InputBindingCollection DefaultInputBindings { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }

        public virtual int ConnectionState { get; set; } = 0;

        /// <summary>
        /// Loads the application's hotkeys into the bindings the view uses.
        /// </summary>
        public void Onload()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }

        /// <summary>
        /// The proxy calls this each time Parameter is assigned, including from ApplyFilter and
        /// ClearFilter, and each call overwrites the stored subscriptions.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            try
            {
                if (Parameter is QueryRequest _queryRequest)
                {
                    var _dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(_queryRequest.Provider);
                    connectionStateSubscription = _dataProvider.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);
                    if (_dataProvider != null)
                    {
                        // Only Add and Remove changes pass, so updates and refreshes of existing
                        // executions never reach the grid. Each batch is split into added and
                        // removed lists before it moves to the dispatcher.
                        gridDataSubscription = _dataProvider.GetData<IObservableCache<Execution, string>>(_queryRequest.QueryObject).Connect()
                       .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                       .Select(updates =>
                       {
                           var addedItems = updates
                               .Where(x => x.Reason.Equals(ChangeReason.Add))
                               .Select(y => y.Current)
                               .ToList();
                           var removedItems = updates
                               .Where(x => x.Reason.Equals(ChangeReason.Remove))
                               .Select(y => y.Current)
                               .ToList();
                           return (addedItems, removedItems);
                       })
                       .ObserveOnDispatcher()
                       .Subscribe(updates =>
                       {
                           var searchStr = FilterString;

                           // In Dev-express they are using "in" operator in filter string in case the date field is from [2019..2021]
                           // This is expression is not compeletly supporter in dev-express. It is support only for Numeric Field,
                           // Therefor we are removeing the grid filter sting before appying the data to grid.
                           if (IsFilterEnabled)
                           {
                               FilterString = null;
                           }
                           // Added rows go in before removed rows leave, and both go through the
                           // collection's range methods with a batch argument of 500.
                           if (updates.addedItems.Any())
                           {
                               Data.AddRange(updates.addedItems, 500);
                           }
                           if (updates.removedItems.Any())
                           {
                               Data.RemoveRange(updates.removedItems, 500);
                           }
                           // After appying the data, reappying the filter.
                           if (IsFilterEnabled)
                           {
                               FilterString = searchStr;
                           }
                           // Counts Data after both range operations, so the count matches what
                           // the grid shows.
                           ExecutionCount = Data.Count;
                       });

                        if (!IsPaginationAllow)
                        {
                            // A second connection to the same cache. QueryWhenChanged sums the
                            // whole cache on every change: executions of 100, 200 and 50 shares
                            // give 350. It has no ObserveOnDispatcher, so LastSharesTotal is set
                            // on the thread the cache notifies on.
                            gridDataSubscription_LastShareTotal = _dataProvider.GetData<IObservableCache<Execution, string>>(_queryRequest.QueryObject).Connect()
                                .QueryWhenChanged(query => query.Items.Sum(x => x.LastShares))
                                .Subscribe(x => LastSharesTotal = x);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and subscriptions made before it stay
                // active.
                _logger.Error(ex, ex.Message);
            }
        }

        #endregion OnLoad

        #region Grid Setting

        /// <summary>
        /// With no symbol and no account, the filtered query is dropped if one is active; otherwise
        /// nothing happens. A filter equal to CurrentFilterQuery is ignored, which avoids a
        /// needless resubscribe. Otherwise the current query is unsubscribed, and a new request
        /// keyed by query type plus filter goes into Parameter, which subscribes it.
        /// </summary>
        public virtual void ApplyFilter()
        {
            if (Parameter is QueryRequest _queryRequest)
            {
                var qryType = (QueryType)(_queryRequest.QueryType);

                if (string.IsNullOrEmpty(Symbol) && (Account == null || Account.Count < 1))
                {
                    if (qryType == QueryType.PaginationFilterOptionExecutions)
                    {
                        ClearFilter();
                    }
                    return;
                }

                var filterQry = UIHelper.GetFilterQueryForPagination(Symbol, Account, null, null, null);
                if (CurrentFilterQuery == filterQry)
                {
                    return;
                }
                CurrentFilterQuery = filterQry;
                Unsubscribe(_queryRequest);

                var getfillterQryRequest = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterOptionExecutions, false, CurrentFilterQuery, "", $"{QueryType.PaginationFilterOptionExecutions}_{CurrentFilterQuery}");
                Parameter = getfillterQryRequest;
            }
        }

        /// <summary>
        /// On an unfiltered query only the fields are reset. On the filtered query, it is
        /// unsubscribed and Parameter goes back to the plain paginated executions request.
        /// </summary>
        public virtual void ClearFilter()
        {
            if (Parameter is QueryRequest _queryRequest)
            {
                if (_queryRequest.QueryType != (int)QueryType.PaginationFilterOptionExecutions)
                {
                    ClearFilterFields();
                    return;
                }
                Unsubscribe(_queryRequest);
                ClearFilterFields();
                Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionExecutions, false, "", "", "");
            }
        }

        private void ClearFilterFields()
        {
            // Passing through null makes both assignments real changes, even when Symbol was
            // already empty.
            Symbol = null;
            Symbol = "";
            // Clearing CurrentFilterQuery lets ApplyFilter run again afterwards for a filter that
            // was used before.
            Account = null;
            CurrentFilterQuery = "";
        }

        /// <summary>
        /// Only the main grid stream is dropped here; the LastShares total and connection state
        /// subscriptions remain.
        /// </summary>
        private void ClearGrid()
        {
            gridDataSubscription?.Dispose();
            gridDataSubscription = null;
            Data.Clear();
        }

        #region MixView

        public void ChangeColor(RoutedEventArgs args)
        {
            
        }

        /// <summary>
        /// Keeps the linked-window stream for this color, with repeated values suppressed, so that
        /// UnSubscribeForLinked can dispose it.
        /// </summary>
        private void SubscribeForLinked(string color)
        {
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).DistinctUntilChanged()
                    .ObserveOnDispatcher()
                    .Subscribe();
        }

        /// <summary>
        /// Returns early when no color is selected, so it only disposes and logs for a linked
        /// window.
        /// </summary>
        private void UnSubscribeForLinked()
        {
            if (String.IsNullOrEmpty(selectedColor))
            {
                return;
            }
            linkedWindowSubscription?.Dispose();
            _logger.Info("{Class} : {Method}, Un-Link Option Blotter window with color code {selectedColor}.", nameof(OptionExecBlotterViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }

        #endregion MixView

        #endregion Grid Setting
    }
}
