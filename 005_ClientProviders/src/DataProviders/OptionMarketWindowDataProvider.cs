/*
 * Serves option chain market data as shared observable lists, one per RequestType and Symbol pair,
 * and counts how many callers hold each list. GetData checks the request, increments the count
 * under a lock on query, and either returns the cached list or builds a new one. A new list is fed
 * by a pipeline over the option chain cache, which pairs each added chain row with put and call L1
 * quotes. UnSubscribe runs on a background thread and decrements the count. When the last holder
 * leaves, it unregisters every put and call symbol, disposes the items, the list and the upstream
 * subscription, and drops the cache entries.
 */
using System.Collections.Generic;
using System.Dynamic;
using Client.Providers.Interfaces;
using System;
using System.Collections.Concurrent;
using NLog;
using Client.Communication.Interfaces;
using Client.MktLibBO.BusinessObjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Client.Global.Extensions;
using Client.Providers.Utilities;
using DynamicData;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using Client.Communication;
using System.Threading;

namespace Client.Providers.DataProviders
{
    public class OptionMarketWindowDataProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One event loop thread is shared by every query; SubscribeOn moves each option chain
        /// subscription onto it.
        /// </summary>
        readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Maps a query key to the list handed to every caller of that key; it is also the object
        /// locked to keep this map, queryDisposables and subscriberCounter in step.
        /// </summary>
        private ConcurrentDictionary<string, IObservableList<OptionMktData>> query = new ConcurrentDictionary<string, IObservableList<OptionMktData>>();
        /// <summary>
        /// Both RequestType and Symbol must be present; otherwise GetData and UnSubscribe throw
        /// InvalidOperationException.
        /// </summary>
        Func<ExpandoObject, bool> _SymbolQueryExists = exObj => exObj.ExistsValue("RequestType") && exObj.ExistsValue("Symbol");

        /// <summary>Selector method to generate symbol query path</summary>
        Func<ExpandoObject, string> _SymbolQuerySelector = exObj => string.Concat(exObj.GetValueOrDefault("RequestType", (string)null), "_", exObj.GetValueOrDefault("Symbol", (string)null));
        /// <summary>
        /// Holds the upstream subscription for each query key so it can be disposed when the last
        /// holder unsubscribes.
        /// </summary>
        private ConcurrentDictionary<string, CompositeDisposable> queryDisposables = new ConcurrentDictionary<string, CompositeDisposable>();
        /// <summary>
        /// Net count of GetData calls minus UnSubscribe calls per key; cache hits are counted too.
        /// </summary>
        private ConcurrentDictionary<string, int> subscriberCounter = new ConcurrentDictionary<string, int>();

        /// <summary>Get and Set Provider ID</summary>
        public string ProviderID => "OptionMarketWindowDataProvider";

        public IObservable<EndPointState> ConnectionState { get; set; }

        /// <summary>Provide data as per request and return object list</summary>
        /// <param name="requestInfo">Request information in dynamic object</param>
        public object GetData(ExpandoObject requestInfo)
        {
            if (!_SymbolQueryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", "OptionMarketWindowDataProvider", nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            // Key is RequestType, an underscore, then Symbol; for example "Chain" and "ABC" give
            // "Chain_ABC".
            var reqQuery = _SymbolQuerySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", "OptionMarketWindowDataProvider", nameof(GetData), ProviderID, reqQuery);
            IObservableList<OptionMktData> eventDataLists;

            string symbol = requestInfo.GetValueOrDefault("Symbol", (string)null);

            /* MARKET DATA PERMISSIONS 
             * MODIFICATION BEGIN
             */
            List<string> permissions = requestInfo.GetValueOrDefault("Permissions", (List<string>)null);
            // Without Permissions nothing is counted or cached, and UnSubscribe returns early in
            // the same case, so the counts stay balanced.
            if (permissions == null)
            {
                // The empty sequence is wrapped as a change set so the caller still gets an
                // IObservableList<OptionMktData>, just with no items.
                return Observable.Empty<IEnumerable<OptionMktData>>().ToObservableChangeSet().AsObservableList();
            }
            /*
             * MODIFICATION END
             */

            Subject<ChangeAwareList<OptionMktData>> postChanges;
            CompositeDisposable disposables;

            lock (query)
            {
                // TryGetValue leaves counter at 0 for an unseen key, so the first subscriber
                // stores 1.
                subscriberCounter.TryGetValue(reqQuery, out int counter);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, counter + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(GetData), reqQuery);
                // Logs the count as it was before this increment.
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", "OptionMarketWindowDataProvider", nameof(GetData), reqQuery, counter);

                // A cached key returns the shared list without starting another upstream
                // subscription; the count was already raised above.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method},  Data is already Subscribed for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(GetData), reqQuery);
                    return query[reqQuery];
                }

                postChanges = new Subject<ChangeAwareList<OptionMktData>>();

                // CaptureChanges returns only what was added to the accumulated list since the
                // previous capture, so the observable list receives incremental changes rather
                // than the whole list each time.
                eventDataLists = postChanges.Select(state =>
                {
                    var changes = state.CaptureChanges();
                    return changes;
                }).AsObservableList();

                // An existing CompositeDisposable for the key is reused rather than replaced.
                if (!queryDisposables.ContainsKey(reqQuery))
                {
                    queryDisposables.AddOrUpdate(reqQuery, new CompositeDisposable());
                }
                disposables = queryDisposables[reqQuery];

                _logger.Debug("{Class} : {Method},  Adding {reqQuery} data in Cache.", nameof(OptionMarketWindowDataProvider), nameof(GetData), reqQuery);
                // The list is cached inside the lock before the upstream subscription starts, so a
                // concurrent caller with the same key takes the cache hit path instead of building
                // a second pipeline.
                query.AddOrUpdate(reqQuery, eventDataLists);
                _logger.Info("{Class} : {Method},  Added {reqQuery} data in Cache.", nameof(OptionMarketWindowDataProvider), nameof(GetData), reqQuery);
            }

            // Runs outside the lock. Only Add changes from the option chain cache are used, and
            // Scan keeps one ChangeAwareList as state across all updates. Its output, errors and
            // completion are forwarded to postChanges, and the subscription is stored in this
            // key's disposables.
            Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, string>>(symbol, permissions).Connect().WhereReasonsAre(ChangeReason.Add).SubscribeOn(scheduler)
            .Scan(new ChangeAwareList<OptionMktData>(-1), (state, OptionChainDataUpdate) =>
            {
                // A null update leaves the state unchanged; Scan still emits it, and
                // CaptureChanges then reports no new changes.
                if (OptionChainDataUpdate == null)
                {
                    _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", "OptionMarketWindowDataProvider", nameof(GetData), ProviderID);
                    return state;
                }
                foreach (var item in OptionChainDataUpdate)
                {
                    // Each chain row is paired with a put quote and a call quote, and either quote
                    // may be null.
                    var od = new OptionMktData(item.Current, GetMarketDataObject(item.Current.PutSymbolData, permissions), GetMarketDataObject(item.Current.CallSymbolData, permissions));
                    state.Add(od);
                }

                return state;

            }).Subscribe(x => postChanges.OnNext(x), ex => postChanges.OnError(ex), () => postChanges.OnCompleted()).DisposeWith(disposables);

            // Returned at once; items arrive later on the scheduler thread.
            return eventDataLists;
        }

        /// <summary>
        /// The result is cast to TResult, so TResult must be a type the returned list can be cast
        /// to, or an InvalidCastException is thrown.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        /// <summary>
        /// No setup is done; the endpoint manager is ignored and true is returned.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            return true;
        }

        /// <summary>
        /// Returns null for missing symbol data or when both Symbol and OSISymbol are empty;
        /// otherwise fetches the quote using both identifiers and the given agreements.
        /// </summary>
        private L1QuoteData GetMarketDataObject(OptionSymbolData symbolData, List<string> MarketDataAggrements)
        {
            if (symbolData == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(symbolData.Symbol) || !string.IsNullOrEmpty(symbolData.OSISymbol))
            {
                return Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(symbolData.Symbol, symbolData.OSISymbol, MarketDataAggrements);
            }

            return null;
        }

        /// <summary>
        /// Returns immediately; all work runs on a new background thread, so an exception thrown
        /// there does not reach the caller.
        /// </summary>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            new Thread(() =>
            {
                if (!_SymbolQueryExists(requestInfo))
                {
                    _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), ProviderID);
                    throw new InvalidOperationException("Request must contains query for server.");
                }
                var reqQuery = _SymbolQuerySelector(requestInfo);
                _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), ProviderID, reqQuery);

                /* MARKET DATA PERMISSIONS 
                *  MODIFICATION BEGIN
                */
                List<string> permissions = requestInfo.GetValueOrDefault("Permissions", (List<string>)null);
                if (permissions == null)
                {
                    return;
                }
                /*
                 * MODIFICATION END
                 */

                lock (query)
                {
                // An unknown key is ignored.
                if (subscriberCounter.TryGetValue(reqQuery, out int counter))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                    subscriberCounter.AddOrUpdate(reqQuery, counter - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery, counter);

                    // counter is the value before the decrement, so this branch runs for the last
                    // holder. For example, two GetData calls store 2; the first UnSubscribe stores
                    // 1 and skips this; the second sees 1, stores 0 and tears down.
                    if (counter <= 1)
                    {
                        if (query.ContainsKey(reqQuery))
                        {
                            foreach (OptionMktData item in query[reqQuery].Items)
                            {
                                _logger.Debug("{Class} : {Method}, Unregistering {Symbol} Symbol for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.PutSymbolData?.Symbol, reqQuery);

                                // Unregistering uses the request's MarketDataAggrements entry,
                                // which may be null, not its Permissions entry.
                                UnRegisterSymbol(item.OptionChainData.PutSymbolData, requestInfo.GetValueOrDefault("MarketDataAggrements", (List<string>)null));

                                _logger.Info("{Class} : {Method}, Unregistered {item.OptionChainData.PutSymbolData.Symbol} Symbol for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.PutSymbolData?.Symbol, reqQuery);
                                _logger.Debug("{Class} : {Method}, Unregistering {item.OptionChainData.CallSymbolData.Symbol} Symbol for {reqQuery}.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.CallSymbolData?.Symbol, reqQuery);

                                UnRegisterSymbol(item.OptionChainData.CallSymbolData, requestInfo.GetValueOrDefault("MarketDataAggrements", (List<string>)null));

                                _logger.Debug("{Class} : {Method}, Disposing {item.OptionChainData.CallSymbolData.Symbol} Data for {reqQuery}.",
                                    "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.CallSymbolData?.Symbol, reqQuery);
                                _logger.Debug("{Class} : {Method}, Disposing {item.OptionChainData.PutSymbolData.Symbol} and {item.OptionChainData.CallSymbolData.Symbol} Data for {reqQuery}.",
                                    "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.PutSymbolData?.Symbol, item.OptionChainData.CallSymbolData?.Symbol, reqQuery);

                                // Each item is disposed only after both of its symbols have been
                                // unregistered.
                                item.Dispose();

                                _logger.Info("{Class} : {Method}, {item.OptionChainData.PutSymbolData.Symbol} and {item.OptionChainData.CallSymbolData.Symbol} Data Disposed for {reqQuery}.",
                                    "OptionMarketWindowDataProvider", nameof(UnSubscribe), item.OptionChainData.PutSymbolData?.Symbol, item.OptionChainData.CallSymbolData?.Symbol, reqQuery);
                            }

                            _logger.Info("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                            // The shared list is disposed before its cache entry is removed;
                            // callers still holding it keep a disposed list.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                            query.RemoveIfExist(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", "OptionMarketWindowDataProvider", nameof(UnSubscribe), reqQuery);
                        }
                        // Disposing the CompositeDisposable ends the upstream option chain
                        // subscription for this key.
                        if (queryDisposables.ContainsKey(reqQuery))
                        {
                            queryDisposables[reqQuery]?.Dispose();
                            queryDisposables.RemoveIfExist(reqQuery);
                        }
                    }
                }
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Null symbol data, such as a chain row with no put or call side, is skipped.
        /// </summary>
        private void UnRegisterSymbol(OptionSymbolData optionSymbolData, List<string> MarketDataAggrements)
        {
            if (optionSymbolData != null)
            {
                Helper.UnSubscribeOptionL1QuoteDataFromProvider(optionSymbolData.Symbol, optionSymbolData.OSISymbol, MarketDataAggrements);
            }
        }
    }
}
