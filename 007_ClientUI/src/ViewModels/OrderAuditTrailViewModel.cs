/*
 * Shows the audit trail of one order in a grid, either streamed live from a data provider or
 * loaded once from the archive for a historical order. Setting ParentViewModel to an
 * OrderAuditTrailWindowViewModel copies the order and its flags, then either starts the archive
 * load or assigns a continuous query to Parameter, whose change subscribes to the provider cache
 * and mirrors adds and removes into Data. Every change to Data refreshes AuditTrailSummary from
 * its first row. The time-zone setting drives both the grid's shifted time expressions and the
 * archive's day range, and dispatcher shutdown unsubscribes the live query and releases the
 * subscriptions.
 */
#region Using Directives

using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UI.Utilities;
using Client.UI.ViewModels.Complex;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

#endregion

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress generates a runtime subclass for this attribute whose virtual properties raise
    /// change notifications and call the matching On...Changed methods, which is how
    /// OnParentViewModelChanged and OnParameterChanged get invoked.
    /// </summary>
    [POCOViewModel]
    public class OrderAuditTrailViewModel : ISupportParentViewModel, ISupportParameter
    {
        #region Constructor & destructor

        public OrderAuditTrailViewModel()
        {
            ArchiveDataService = new ArchiveDataService(StaticData.Instance.OriginatingUserDesc, StaticData.Instance.BoothID);
            // GetType returns the exact runtime type, so only instances of exactly these two types
            // skip Init here; any other type, including a subclass of either, runs Init.
            if (this.GetType() != typeof(ComplexAuditTrailItemViewModel) && this.GetType() != typeof(ComplexAuditTrailViewModel))
            {
                _logger.Info("{Class} : {Method}, Loading Order Audit Trail View.", nameof(OrderAuditTrailViewModel), nameof(OrderAuditTrailViewModel));
                Init();
            }
        }

        #endregion
        #region Public Methods
        public void Init()
        {
            // The hook is attached to the dispatcher of whichever thread runs Init, and its
            // handler is where the live query is unsubscribed.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            OrderBlotterWindowSettings = Managers.Settings.Instance.OrderBlotterWindowSettings;
            BlotterOptionTradeWindowSettings = Managers.Settings.Instance.BlotterOptionTradeWindowSettings;
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            // The handler is detached again in CurrentDispatcher_ShutdownStarted.
            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;
            // The handler must be attached before rows arrive, or AuditTrailSummary would not
            // follow the first additions.
            Data.CollectionChanged += Data_CollectionChanged;
            // Computing the expressions here gives the grid valid values before any time-zone
            // change is raised.
            UpdateTransactTimeExpression();
        }

        private void Data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // FirstOrDefault yields null when Data is empty; for archive data the first row is the
            // earliest TransactTime, because GetOrderAuditTrail sorts ascending.
            AuditTrailSummary = Data.FirstOrDefault();
        }

        #endregion

        #region Properties
        public ObservableCollection<AuditTrail> Data { get; set; } = new ObservableCollection<AuditTrail>();
        protected IArchiveDataService ArchiveDataService { get; private set; }
        public virtual Order OrderforAuditTrail { get; set; }
        public virtual object? Parameter { get; set; }
        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }
        public virtual OrderBlotterWindowSettings OrderBlotterWindowSettings { get; set; }
        public virtual BlotterOptionTradeWindowSettings BlotterOptionTradeWindowSettings { get; set; }
        /// <summary>
        /// Written from two places: the provider's connection-state stream in live mode, and
        /// SetHistoricalOrderData, which sets 2 on success and 0 on failure.
        /// </summary>
        public virtual int ConnectionState { get; set; }
        public virtual string? TransactTimeExpression { get; set; }
        public virtual string? ExpireTimeExpression { get; set; }
        public virtual object? ParentViewModel { get; set; }
        /// <summary>
        /// Created in OnParameterChanged and disposed at dispatcher shutdown.
        /// </summary>
        private IDisposable? gridDataSubscription;
        private IDisposable? connectionStateSubscription;
        public virtual AuditTrail AuditTrailSummary { get; set; }
        public ENEntityType EntityType { get; set; }
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public bool IsHistorialOrder { get; set; }
        public bool IsOptionTrade { get; set; }
        #endregion
        #region Reactive Subscriptions, and Annotated Methods
        protected virtual void OnParentViewModelChanged()
        {
            _logger.Info("{Class} : {Method}, Loading Order Audit Trail.", nameof(OrderAuditTrailViewModel), nameof(OnParentViewModelChanged));
            if (ParentViewModel == null)
                return;
            var ordersVM = ParentViewModel as OrderAuditTrailWindowViewModel;
            if (ordersVM != null)
            {
                _logger.Info("{Class} : {Method}, Getting order from Orders.", nameof(OrderAuditTrailViewModel), nameof(OnParentViewModelChanged));
                OrderforAuditTrail = ordersVM.OrderforAuditTrail;
                IsHistorialOrder = ordersVM.IsHistoricalOrder;
                IsOptionTrade = ordersVM.IsOptionTrade;
                if (OrderforAuditTrail is not null)
                {
                    // EntityType follows the order's own option flag, whereas IsOptionTrade, used
                    // in the archive filter, is copied from the window view model.
                    if (OrderforAuditTrail.IsOptionTrade)
                    {
                        EntityType = ENEntityType.Option;
                    }
                    else
                    {
                        EntityType = ENEntityType.Equity;
                    }
                    // A historical order is read once from the archive; otherwise the continuous
                    // query assigned to Parameter triggers OnParameterChanged, and its key, for
                    // example "AuditTrail_B1_42" for booth B1 and order 42, is rebuilt identically
                    // at shutdown to unsubscribe.
                    if (IsHistorialOrder)
                        SetHistoricalOrderData();
                    else
                        Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.AuditTrail, false, $"(QOrderID = {OrderforAuditTrail.QOrderID} ) AND (BoothID = '{OrderforAuditTrail.BoothID}')", "VersionMaj ASC", $"{QueryType.AuditTrail}_{OrderforAuditTrail.BoothID}_{OrderforAuditTrail.QOrderID}");
                }
            }
        }
        private void GeneralSettingsWindowSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GeneralSettings.TimeZone):
                // An empty property name is the INotifyPropertyChanged signal that every property
                // may have changed, so it also refreshes the expressions.
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        private void UpdateTransactTimeExpression()
        {
            var timezone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            TimeZoneInfo tzi;
            // An unset zone, or a name absent from the zone list, falls back to the machine's
            // local zone; a listed entry without a TimeZoneInfo value falls back to UTC.
            if (string.IsNullOrEmpty(timezone) || !StaticData.Instance.CmbTimeZones.Contains(timezone))
            {
                tzi = TimeZoneInfo.Local;
            }
            else
            {
                tzi = StaticData.Instance.CmbTimeZones[timezone].GetValueOrDefault<TimeZoneInfo>("TimeZoneInfo", TimeZoneInfo.Utc);
            }
            // The offset is taken at the current instant and printed with the invariant culture,
            // so a zone at +5.5 hours gives "AddHours([TransactTime], 5.5)" with a dot regardless
            // of UI culture.
            TransactTimeExpression = $"AddHours([TransactTime], {tzi.GetUtcOffset(System.DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
            ExpireTimeExpression = $"AddHours([ExpireTime], {tzi.GetUtcOffset(System.DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }
        public void Onload()
        {

        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            _logger.Info("{Class} : {Method}, Closing window.", nameof(OrderAuditTrailViewModel), nameof(CurrentDispatcher_ShutdownStarted));
            // Parameter holds a QueryRequest only in live mode, so a historical view has nothing
            // to unsubscribe.
            var queryRequest = this.Parameter as QueryRequest;
            if (queryRequest != null)
            {
                var uq = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)queryRequest.QueryType, $"{QueryType.AuditTrail}_{OrderforAuditTrail.BoothID}_{OrderforAuditTrail.QOrderID}");
                var dp = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(uq.Provider);
                if (dp != null)
                {
                    dp.UnSubscribe(uq.QueryObject);
                }
            }
            // This detaches from the GeneralSettings instance current at shutdown.
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;
            this.gridDataSubscription?.Dispose();
            this.connectionStateSubscription?.Dispose();
        }
        protected virtual void OnParameterChanged()
        {
            try
            {
                var queryRequest = this.Parameter as QueryRequest;
                if (queryRequest != null)
                {
                    var dProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);
                    if (dProvider != null)
                    {
                        // ObserveOnDispatcher makes the ConnectionState change notifications fire
                        // on the dispatcher thread.
                        this.connectionStateSubscription = dProvider.ConnectionState.ObserveOnDispatcher().Subscribe(x => { this.ConnectionState = (int)x; });
                        this.gridDataSubscription = dProvider.GetData<IObservableCache<AuditTrail, string>>(queryRequest.QueryObject)
                            .Connect()
                            .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                            .ObserveOnDispatcher()
                            .Subscribe(updates =>
                            {
                                foreach (var change in updates)
                                    switch (change.Reason)
                                    {
                                        case ChangeReason.Add:
                                            Data.Add(change.Current);
                                            break;
                                        case ChangeReason.Remove:
                                            Data.Remove(change.Current);
                                            break;
                                    }
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure only the message is logged and no further attempt is made to
                // subscribe.
                this._logger.Error("{Class} : {Method}, Error = {Error}", nameof(OrderAuditTrailViewModel), nameof(OnParameterChanged), ex.Message);
            }
        }
        private async void SetHistoricalOrderData()
        {
            try
            {
                // This awaits the archive call without blocking the calling thread; a failure
                // is caught below.
                var auditTrailData = await this.GetOrderAuditTrail();   
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    this.ConnectionState = 2;
                    // AddRange raises CollectionChanged, which sets AuditTrailSummary to the
                    // earliest row.
                    Data.AddRange(auditTrailData);
                }));
            }
            catch (Exception ex)
            {
                this.ConnectionState = 0;
                this._logger.Error("{Class} : {Method}, Error = {Error}", nameof(OrderAuditTrailViewModel), nameof(SetHistoricalOrderData), ex.Message);
                Data = new ObservableCollection<AuditTrail>();
            }
        }
        private async Task<List<AuditTrail>> GetOrderAuditTrail()
        {
            ArchiveFilterSet filters = new ArchiveFilterSet();
            // The filters are ANDed, so a row must match booth, client, order id, symbol, the day
            // window and the option flag.
            filters.AddFilter(new ArchiveDataFilter("boothID", OrderforAuditTrail.BoothID, "="));
            filters.And().AddFilter(new ArchiveDataFilter("clientID", OrderforAuditTrail.ClientID, "="));
            filters.And().AddFilter(new ArchiveDataFilter("qOrderID", OrderforAuditTrail.QOrderID.ToString(), "="));
            filters.And().AddFilter(new ArchiveDataFilter("symbol", OrderforAuditTrail.Symbol, "="));
            // The window spans the order's whole calendar day in the chosen zone, shifted to UTC:
            // for a zone at -5 hours, 00:00 becomes 05:00 and the end of day moves by the same
            // five hours.
            filters.And().AddFilter(new ArchiveDataFilter("transactTime", UpdateTransactTime(ObjectToDateTimeConverter.TryConvertToDateTime(DateUtils.ToStartOfDay(OrderforAuditTrail.TransactTime, DateUtils.DateTimeUniversalSODFormat))).ToString(DateUtils.DateTimeUniversalFormat), ">="));
            filters.And().AddFilter(new ArchiveDataFilter("transactTime", UpdateTransactTime(ObjectToDateTimeConverter.TryConvertToDateTime(DateUtils.ToEndOfDay(OrderforAuditTrail.TransactTime, DateUtils.DateTimeUniversalEODFormat))).ToString(DateUtils.DateTimeUniversalFormat), "<="));
            filters.And().AddFilter(new ArchiveDataFilter("isOptionTrade", IsOptionTrade.ToString(), "="));
            var jsonObj = await ArchiveDataService.GetAuditTrailsAsync(-1, 0, filters);
            // Rows are ordered by TransactTime ascending, so the summary row is the earliest
            // event.
            return jsonObj.Data.OrderBy(x => x.TransactTime).ToList();
        }

        private DateTime UpdateTransactTime(DateTime? transactTime)
        {
            var timezone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            TimeZoneInfo tzi;
            if (string.IsNullOrEmpty(timezone) || !StaticData.Instance.CmbTimeZones.Contains(timezone))
            {
                tzi = TimeZoneInfo.Local;
            }
            else
            {
                tzi = StaticData.Instance.CmbTimeZones[timezone].GetValueOrDefault<TimeZoneInfo>("TimeZoneInfo", TimeZoneInfo.Utc);
            }

            // Subtracting the zone offset turns a zone-local time into UTC, using the offset at
            // the current instant rather than at the order's date; a null input throws
            // InvalidOperationException from Value, which SetHistoricalOrderData's catch handles.
            return transactTime.Value.AddHours(-tzi.GetUtcOffset(System.DateTime.UtcNow).TotalHours);
        }
        #endregion
    }
}
