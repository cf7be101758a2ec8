/*
 * Shows a complex order's audit trail as one package section plus one section per leg. When the
 * parent window view model is set, it copies the order and the historical flag. A historical order
 * is read once from the archive service. Otherwise a continuous query request is built and
 * assigned to Parameter, and OnParameterChanged subscribes to the streaming provider that the
 * request names. Rows from either source go through AddItem, where GetViewModel picks PackageVM or
 * a leg item keyed by LegRefID and the row is appended to that item's Data. Both subscriptions are
 * replaced on each parameter change and disposed when the dispatcher shuts down.
 */
using AutoMapper;
using DevExpress.Mvvm.DataAnnotations;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Communication;
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Controls;
using Client.UI.Data;
using DevExpress.Mvvm;
using Client.UI.Managers;
using Client.UI.Utilities;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Xml.Linq;
using ProtoBuf;
using System.Windows.Media.Animation;
using System.Diagnostics.Eventing.Reader;
using Client.Services;
using Client.Providers.Utilities;
using AutoMapper.Execution;
using System.Windows.Media.Media3D;


namespace Client.UI.ViewModels.Complex
{
    [POCOViewModel]
    public class ComplexAuditTrailViewModel : OrderAuditTrailViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        private IDisposable gridDataSubscription;
        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Sort key for the streamed cache, LegRefID first and VersionMaj second; for example, rows
        /// (L2,v1), (L1,v3), (L1,v1) sort as L1 v1, L1 v3, L2 v1.
        /// </summary>
        private SortExpressionComparer<AuditTrail> comparer = SortExpressionComparer<AuditTrail>
                                                                     .Ascending(p => p.LegRefID)
                                                                     .ThenByAscending(p => p.VersionMaj);
        /// <summary>
        /// Created lazily by GetViewModel on the first non-leg row that is added; it stays null
        /// until then.
        /// </summary>
        public virtual ComplexAuditTrailItemViewModel PackageVM { get; set; }
        /// <summary>
        /// Leg sections keyed by ItemID, which GetViewModel sets to the leg's LegRefID, so each leg
        /// gets exactly one section.
        /// </summary>
        public virtual ObservableKeyedCollection<string, ComplexAuditTrailItemViewModel> ComplexLegsVM { get; set; } = new ObservableKeyedCollection<string, ComplexAuditTrailItemViewModel>(x => x.ItemID);
        

        /* Constructors */
        public ComplexAuditTrailViewModel() 
        {
            _logger.Info("{Class} : {Method}, Loading Complex Order Audit Trail View.", nameof(ComplexAuditTrailViewModel), nameof(ComplexAuditTrailViewModel));
            // General marks this as the container rather than the package or a leg section.
            EntityType = ENEntityType.General;
            // This view model's own subscriptions are released when the window's dispatcher shuts
            // down, as the base class releases its own.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.ShutdownStarted += (sender, e) => { connectionStateSubscription?.Dispose(); gridDataSubscription?.Dispose(); };
        }

        /* Methods */
        protected override void OnParentViewModelChanged()
        {
            // Nothing can be loaded until a parent supplies the order.
            if(ParentViewModel == null) 
            {
                return;
            }

            if (ParentViewModel is ComplexAuditTrailWindowViewModel) 
            {
                var parent = ParentViewModel as ComplexAuditTrailWindowViewModel;
                _logger.Info("{Class} : {Method}, Getting Complex Order.", nameof(ComplexAuditTrailViewModel), "OnParentViewModelChanged");
                // The order and the historical flag are copied from the window view model, which
                // is the only parent type this method handles.
                this.OrderforAuditTrail = parent.OrderforAuditTrail;
                this.IsHistorialOrder = parent.IsHistorialOrder;

                if (OrderforAuditTrail != null)
                {
                    // Historical orders are loaded from the archive and return before Parameter is
                    // set, so no live subscription is made for them.
                    if (IsHistorialOrder)
                    {
                        SetHistoricalOrderData();
                        return;
                    }

                    // Filters on the order ID and booth, doubling any single quote in BoothID so
                    // the string literal stays intact (O'B becomes O''B), and orders by
                    // VersionMaj. The last argument is built from QueryType.AuditTrail, the booth
                    // and the order ID, e.g. AuditTrail_B1_42.
                    this.Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.ComplexAuditTrail, false, $"(QOrderID = {OrderforAuditTrail.QOrderID} ) AND (BoothID = '{OrderforAuditTrail.BoothID?.Replace("'", "''")}')", "VersionMaj ASC",
                        $"{QueryType.AuditTrail}_{OrderforAuditTrail.BoothID}_{OrderforAuditTrail.QOrderID}");
                }
            }
        }

        protected override void OnParameterChanged()
        {
            try
            {
                _logger.Info("{Class} : {Method}, Subscribing Audit Trail Details for Complex Order.", nameof(ComplexAuditTrailViewModel), "OnParameterChanged");
                if (Parameter is QueryRequest)
                {
                    var queryRequest = Parameter as QueryRequest;
                    // The provider is looked up by the name that the request carries.
                    var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);
                    // Earlier subscriptions are disposed before new ones are made, so a second
                    // parameter does not feed the same sections twice.
                    connectionStateSubscription?.Dispose();
                    gridDataSubscription?.Dispose();
                    gridDataSubscription = null;

                    // Mirrors the provider's connection state as an integer on the UI thread.
                    connectionStateSubscription = provider.ConnectionState.ObserveOnDispatcher().Subscribe(x =>
                    {
                        ConnectionState = (int)x;
                    });

                    if (provider != null)
                    {
                        // Only adds and removes pass the filter, so updated or refreshed records
                        // change nothing in the sections. Changes are observed on the dispatcher
                        // because each section's Data is bound to the UI.
                        gridDataSubscription = provider.GetData<IObservableCache<AuditTrail, string>>(queryRequest.QueryObject)
                                                        .Connect().Sort(comparer).WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove).ObserveOnDispatcher().Subscribe(updates =>
                                                        {
                                                            foreach (var change in updates)
                                                            {
                                                                switch (change.Reason)
                                                                {
                                                                    case ChangeReason.Add:

                                                                        AddItem(change.Current);
                                                                        break;
                                                                    case ChangeReason.Remove:
                                                                        RemoveItem(change.Current);
                                                                        break;
                                                                }
                                                            }
                                                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while setting up the subscriptions is logged and swallowed, leaving
                // the view without live data.
                _logger.Error(ex, ex.Message);
            }
        }

        private void AddItem(AuditTrail item)
        {
            var model = GetViewModel(item);
            if (model == null) { return; } 

            // The first package row to arrive becomes AuditTrailSummary; later package rows do not
            // replace it.
            if (model.EntityType == ENEntityType.Complex && AuditTrailSummary == null) 
            {
                AuditTrailSummary = item;
            }
            
            // Each section's Data is created on its first row.
            if (model.Data == null) 
            {
                model.Data = new ObservableCollection<AuditTrail>();
            }
            model.Data.Add(item);
        }

        private void RemoveItem(AuditTrail item)
        {
            // Passing false looks the section up without creating one for a row that has not been
            // added.
            var model = GetViewModel(item,false);
            // A section with no rows has nothing to remove.
            if (model.Data == null || model.Data.Count <= 0) { return; }
            model.Data.Remove(item);
        }

        private ComplexAuditTrailItemViewModel GetViewModel(AuditTrail item, bool isAddItem = true) 
        {
            // Routes a row to its section; when isAddItem is true, a missing section is created on
            // the spot.
            if (!item.IsLeg)
            {
                // With isAddItem false and no package yet, PackageVM is returned as null.
                if (this.PackageVM == null & isAddItem)
                {
                    // Created through ViewModelSource so the POCO proxy is used. Its ItemID is "0"
                    // and its header is hidden.
                    this.PackageVM = ViewModelSource.Create<ComplexAuditTrailItemViewModel>(() => new ComplexAuditTrailItemViewModel(ENEntityType.Complex));
                    this.PackageVM.ItemID = "0";
                    this.PackageVM.ShowHeader = false;
                }
                return this.PackageVM;
            }

            else if (item.IsLeg)
            {
                if (!this.ComplexLegsVM.Contains(item.LegRefID) & isAddItem)
                {
                    var entityType = ENEntityType.OptionLeg;
                    // A leg counts as an option leg unless IsOption is false, in which case it is
                    // a stock leg.
                    if (!item.IsOption) 
                    {
                        entityType = ENEntityType.StockLeg;
                    }
                    var legItemVM = ViewModelSource.Create<ComplexAuditTrailItemViewModel>(() => new ComplexAuditTrailItemViewModel(entityType));
                    legItemVM.ItemID = item.LegRefID;
                    this.ComplexLegsVM.Add(legItemVM);
                    return legItemVM;
                }
                else if (this.ComplexLegsVM.Contains(item.LegRefID))
                {
                    return this.ComplexLegsVM[item.LegRefID];
                }
            }
            // Reached only when a removal names a leg that has no section.
            return null;
        }

        private async void SetHistoricalOrderData() 
        {
            try
            {
                // ConnectionState is set to 2 before the archive call and to 0 if the call or the
                // adding fails.
                this.ConnectionState = 2;
                var results = await GetOrderAuditTrail();
                // The archive call is awaited without blocking the calling thread; archive errors
                // are caught below.
                results.ForEach(x => AddItem(x));
            }
            catch (Exception ex) 
            {
                this.ConnectionState = 0;
                _logger.Error("{Class} : {Method}, Error = {Error}", nameof(ComplexAuditTrailViewModel), nameof(SetHistoricalOrderData), ex.Message);
            }
        }

        /// <summary>
        /// Builds an archive query that requires booth, client, order ID and symbol to match,
        /// limits transact time to the calendar day of the order's TransactTime with both ends
        /// inclusive, and keeps complex trades only. The rows are returned ordered by TransactTime
        /// ascending.
        /// </summary>
        private async Task<List<AuditTrail>> GetOrderAuditTrail()
        {
            var filter = new ArchiveFilterSet();
            filter.AddFilter(new ArchiveDataFilter("boothID", OrderforAuditTrail.BoothID , "="));
            filter.And().AddFilter(new ArchiveDataFilter("clientID", OrderforAuditTrail.ClientID, "="));
            filter.And().AddFilter(new ArchiveDataFilter("qOrderID", OrderforAuditTrail.QOrderID.ToString(), "="));
            filter.And().AddFilter(new ArchiveDataFilter("symbol", OrderforAuditTrail.Symbol, "="));
            filter.And().AddFilter(new ArchiveDataFilter("transactTime", DateUtils.ToStartOfDay(OrderforAuditTrail.TransactTime, DateUtils.DateTimeUniversalSODFormat), ">="));
            filter.And().AddFilter(new ArchiveDataFilter("transactTime", DateUtils.ToEndOfDay(OrderforAuditTrail.TransactTime, DateUtils.DateTimeUniversalEODFormat), "<="));
            filter.And().AddFilter(new ArchiveDataFilter("isComplexTrade", "true", "="));

            return (from x in (await ArchiveDataService.GetAuditTrailsAsync(-1, 0, filter)).Data orderby x.TransactTime select x).ToList();
        }
    }
}
