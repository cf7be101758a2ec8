/*
 * Streams level-2 quote rows for a topic query as a shared DynamicData cache. GetData sends the
 * query to a query endpoint and reads the symbol list from the TopicID field of the reply. It then
 * requests each symbol on a second endpoint and flattens every reply into Ask and Bid rows keyed
 * by side and market maker. Callers with the same query share one cache, and a per-query counter,
 * symbol list and CompositeDisposable, guarded by locking the query dictionary, let UnSubscribe
 * tear everything down when the last caller leaves. Initialize must run first, because GetData and
 * UnSubscribe use both endpoints without null checks.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DevExpress.XtraPrinting.Native;
using DynamicData;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class LegacyL2DataProvider : IStreamableDataProvider<SymbolData>
    {

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Single dedicated thread on which both endpoint subscriptions are made through
        /// SubscribeOn.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint2;

        /// <summary>
        /// Shared cache per query string; it also serves as the lock for every per-query dictionary
        /// below, which are only read or changed while holding it.
        /// </summary>
        private Dictionary<string, IObservableCache<L2Data, string>> query = new();

        /// <summary>
        /// Reads the TopicID field of a query reply as the symbol list; it returns null when the
        /// field is absent, and such a reply is ignored.
        /// </summary>
        private Func<ExpandoObject, IEnumerable<object>> dataSelector = (exObj) => exObj.GetValueOrDefault("TopicID", default(IEnumerable<object>));

        /// <summary>
        /// A request is valid only if QueryKey is non-empty, but the query actually sent and used
        /// as the key is TopicQuery from querySelector.
        /// </summary>
        private Func<SymbolData, bool> queryExists = (exObj) => !string.IsNullOrEmpty(exObj.QueryKey);

        private Func<SymbolData, string> querySelector = (exObj) => exObj.TopicQuery;

        /// <summary>
        /// Number of outstanding GetData calls per query; UnSubscribe tears the query down when the
        /// stored count is 1.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new();

        private Dictionary<string, CompositeDisposable> queryDisposables = new();

        /// <summary>
        /// Symbol list taken from the first usable reply per query; it is reused for later replies
        /// and for the per-symbol messages sent on unsubscribe.
        /// </summary>
        private Dictionary<string, IEnumerable<object>> symbolsList = new();

        /// <summary>
        /// Starts as Disconnected and replays the latest state to new subscribers; Initialize feeds
        /// it from the L2 endpoint.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);

        public string ProviderID => nameof(LegacyL2DataProvider);

        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        ///  Gets the data.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Request must contains query for server.</exception>
        public object GetData(SymbolData requestInfo)
        {
            // Throws before any counter changes, so a rejected request needs no matching
            // UnSubscribe.
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(LegacyL2DataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException(" Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(LegacyL2DataProvider), nameof(GetData), ProviderID, reqQuery);
            var state = new ChangeAwareCache<L2Data, string>();
            IObservableCache<L2Data, string> finalValue = default;
            Subject<bool> postChanges;
            CompositeDisposable disposables;
            lock (query)
            {
                // TryGetValue leaves count at 0 for a new query, so the first caller stores 1;
                // callers that receive the cached result are counted too.
                subscriberCounter.TryGetValue(reqQuery, out int count);
                subscriberCounter.AddOrUpdate(reqQuery, count + 1);

                // A second caller for the same query gets the existing cache and returns before
                // any request is sent, so each query goes out once while subscribed.
                if (query.ContainsKey(reqQuery))
                {
                    return query[reqQuery];
                }
                if (!queryDisposables.ContainsKey(reqQuery))
                {
                    queryDisposables.Add(reqQuery, new CompositeDisposable());
                }
                // Each L2 row change calls OnNext(true), and the Where/Select pipeline then
                // captures the changes made to state since the last capture and pushes them as one
                // changeset into the shared cache.
                postChanges = new Subject<bool>();
                // The subject and all later subscriptions join the query's composite, so disposing
                // it in UnSubscribe stops every stream for the query.
                postChanges.DisposeWith(queryDisposables[reqQuery]);
                disposables = queryDisposables[reqQuery];
                finalValue = postChanges
                            .Where(x => x)
                            .Select(x => state.CaptureChanges())
                            .AsObservableCache();

                query.Add(reqQuery, finalValue);
            }

            // The request is sent outside the lock, and the reply handler retakes the lock only to
            // read shared state. Every reply carrying a TopicID list sends a request for each
            // stored symbol.
            endPoint.Send(new Dictionary<uint, string> { { 2, reqQuery } })
                .SubscribeOn(scheduler)
                .Subscribe((update) =>
                {
                    if (update is null)
                        return;

                    var newData = dataSelector(update);
                    if (newData is null)
                        return;
                    IEnumerable<object> symbols;
                    lock (query)
                    {
                        // A reply that arrives after UnSubscribe disposed the composite is
                        // dropped, so no symbol requests are made for a torn-down query.
                        if (disposables.IsDisposed)
                            return;
                        // Only the first list is stored; later replies with different TopicID
                        // contents still iterate the stored list.
                        if (!symbolsList.ContainsKey(reqQuery))
                        {
                            symbolsList.Add(reqQuery, dataSelector(update));
                        }
                        symbols = symbolsList[reqQuery];
                    }
                    /*
                     * Sends individual requests for firms and listens to responses
                     */
                    foreach (var symbolId in symbols)
                    {
                        var individual = endPoint2.Send(new Dictionary<uint, string> { { 1, symbolId.ToString() } }).SubscribeOn(scheduler);
                        // SelectMany over the built dictionary emits one entry per side for each
                        // L2 reply, as a key/value pair whose value is that side's field map.
                        individual.SelectMany(x =>
                        {
                            var result = new Dictionary<string, Dictionary<string, object>>();
                            string marketMakerId = x.GetValueOrDefault("MarketMakerId", default(string));
                            // A reply without a MarketMakerId produces no rows, because the cache
                            // key is built from it.
                            if (string.IsNullOrEmpty(marketMakerId))
                                return result;
                            foreach (var item in x)
                            {
                                // Helper.L2DatakeyValuePairs maps a raw field name to a pair of
                                // side and field name; fields not in the map are dropped.
                                if (Helper.L2DatakeyValuePairs.TryGetValue(item.Key, out Pair<string, string> resultantKey))
                                {
                                    if (!result.TryGetValue(resultantKey.First, out Dictionary<string, object> resultList))
                                    {
                                        resultList = new Dictionary<string, object>();
                                        result.Add(resultantKey.First, resultList);
                                    }
                                    resultList.Add(resultantKey.Second, item.Value);
                                }
                            }
                            // Example: MarketMakerId X with fields on both sides gives rows keyed
                            // A:X and B:X, so each market maker holds at most one row per side,
                            // and later replies overwrite it.
                            if (result.ContainsKey("Ask"))
                            {
                                result["Ask"].Add("MapKey", $"A:{marketMakerId}");
                                result["Ask"].Add("Maker", $"{marketMakerId}");
                                result["Ask"].Add("MakerDescription", $"{marketMakerId}");
                            }
                            if (result.ContainsKey("Bid"))
                            {
                                result["Bid"].Add("MapKey", $"B:{marketMakerId}");
                                result["Bid"].Add("Maker", $"{marketMakerId}");
                                result["Bid"].Add("MakerDescription", $"{marketMakerId}");
                            }
                            return result;
                        }).Subscribe((change) =>
                        {
                            // The field map is converted to L2Data through a JSON object, so the
                            // mapped field names must match the L2Data property names.
                            var l2Data = JObject.FromObject(change.Value).ToObject<L2Data>();
                            // Keyed by the A:/B: MapKey added above.
                            state.AddOrUpdate(l2Data, change.Value["MapKey"] as string);
                            postChanges.OnNext(true);
                        }).DisposeWith(disposables);
                    }
                }).DisposeWith(disposables);
            return finalValue;
        }
        /// <summary>
        /// The cast fails unless TResult is compatible with IObservableCache&lt;L2Data, string&gt;.
        /// </summary>
        public TResult GetData<TResult>(SymbolData requestInfo) => (TResult)GetData(requestInfo);
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as casts yield null when an endpoint is missing or uses another message type,
            // and either case fails initialization.
            endPoint = endPointManager.GetEndPoint("MktQueryEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;
            endPoint2 = endPointManager.GetEndPoint("MktL2EndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;

            if (endPoint is null || endPoint2 is null)
            {
                _logger.Error("{Class} : {Method}, MktQueryEndPoint or MktL2EndPoint is null.", nameof(LegacyL2DataProvider), nameof(Initialize));
                return false;
            }
            (endPoint2 as IServerState)?.ConnectionState.Subscribe(connectionState);

            return true;
        }

        /// <summary>
        /// Unscribes the specified request information.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <exception cref="System.InvalidOperationException">Request must contains query for server.</exception>
        public void UnSubscribe(SymbolData requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(LegacyL2DataProvider), nameof(UnSubscribe), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);
            lock (query)
            {
            // Queries never requested are ignored. Example: two GetData calls leave the count at
            // 2; the first UnSubscribe lowers it to 1 and keeps the streams, and the second lowers
            // it to 0 and tears down.
            if (subscriberCounter.TryGetValue(reqQuery, out int subscriberCount))
            {
                subscriberCounter.AddOrUpdate(reqQuery, subscriberCount - 1);
                if (subscriberCount == 1)
                {
                    // A key-3 message goes to the L2 endpoint for each stored symbol, then one
                    // key-3 message with the query goes to the query endpoint.
                    if (symbolsList.ContainsKey(reqQuery))
                    {
                        foreach (var symbol in symbolsList[reqQuery])
                        {
                            endPoint2.Send(new Dictionary<uint, string> { { 3, symbol as string } });
                        }
                        symbolsList.Remove(reqQuery);
                    }
                    endPoint.Send(new Dictionary<uint, string> { { 3, reqQuery } });

                    // Disposing the cache and then the composite ends the subject and every
                    // endpoint subscription; the counter entry stays at 0, so a later GetData
                    // starts again from 1.
                    if (query.ContainsKey(reqQuery))
                    {
                        query[reqQuery]?.Dispose();
                        query.Remove(reqQuery);
                    }
                    if (queryDisposables.ContainsKey(reqQuery))
                    {
                        queryDisposables[reqQuery]?.Dispose();
                        queryDisposables.Remove(reqQuery);
                    }
                }
            }
            }
        }
    }
}
