/*
 * Keeps one live server subscription per "Request" string and gives every caller for that string
 * the same observable cache of ranked quote rows, keyed by slot number. GetData counts the caller.
 * For the first caller it builds the cache, sends the request and folds each server message into a
 * ChangeAwareCache whose captured changes reach the cache through a subject. Each message also
 * rebuilds the request's symbol list and releases quote subscriptions for symbols that lose their
 * slot. UnSubscribe counts callers down, and at the last one it stops the server subscription and
 * disposes and removes what GetData created. Initialize must succeed before either call, because
 * it sets the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using Client.Providers.Interfaces;
using Client.Communication;
using Client.Global.Extensions;
using static Client.Global.Extensions.ExpandoExtensions;
using Client.MktLibBO.BusinessObjects;
using NLog;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.Communication.Interfaces;
using DynamicData;
using Client.Providers.Utilities;
using System.Dynamic;

namespace Client.Providers.DataProviders
{
    /// <summary>
    /// Shares one server subscription per "Request" string among all callers. The request's count,
    /// cache, disposables and symbol list are created and removed together under the lock on query.
    /// The symbol lists are also added, removed, read and rebuilt under the lock on symbolsLists,
    /// the only one server messages take.
    /// </summary>
    internal class MktRankingProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// The endpoint subscription is made on this single event-loop thread instead of on the
        /// calling thread.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;
        /// <summary>
        /// Live caches by request string. A key here means the server subscription for that request
        /// is running, so later GetData calls return the stored cache.
        /// </summary>
        private Dictionary<string, IObservableCache<L1QuoteData, int>> query = new Dictionary<string, IObservableCache<L1QuoteData, int>>();
        /// <summary>
        /// Slots read from each message, Symbol01 through Symbol20. The slot number is also the
        /// cache key, so i = 7 reads "Symbol07" into key 7.
        /// </summary>
        private int symbolCount = 20;

        private Func<ExpandoObject, bool> queryExists = exObj => exObj.ExistsValue("Request");
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("Request");
        /// <summary>
        /// Per request, the symbols of the latest message in slot order, with null for slots that
        /// message left empty. UnSubscribe uses these to release quote subscriptions.
        /// </summary>
        private Dictionary<string, List<string>> symbolsLists = new Dictionary<string, List<string>>();


        /// <summary>
        /// Callers per request. The entry stays at zero after the last UnSubscribe, so the next
        /// GetData counts from 0 to 1 and builds everything again.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per request, owns the subject that feeds the cache and the endpoint subscription;
        /// disposing it stops both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        public string ProviderID => nameof(MktRankingProvider);

        /// <summary>
        /// Starts as Disconnected and changes only if Initialize finds an endpoint that reports its
        /// own state.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);
        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktRankingProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException($"Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), ProviderID, reqQuery);
            // Used only if this call builds the cache. A caller that finds an existing cache
            // returns before the subject is attached to anything.
            var postChanges = new Subject<ChangeAwareCache<L1QuoteData, int>>();

            // Message key 1 starts the server subscription for the request string.
            var dict = new Dictionary<uint, string> { { 1, reqQuery } };

            IObservableCache<L1QuoteData, int> x;
            CompositeDisposable disposables;
            lock (query)
            {
                // The count goes up before the cache check, so a caller that receives an existing
                // cache still needs a matching UnSubscribe. The logged count is the value before
                // this call.
                if (!subscriberCounter.TryGetValue(reqQuery, out var number))
                    number = 0;

                _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), ProviderID, reqQuery);

                subscriberCounter.AddOrUpdate(reqQuery, number + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), ProviderID);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(MktRankingProvider), nameof(GetData), ProviderID, number);
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), reqQuery);
                    // Returns the shared instance, so only the first caller reaches the send
                    // below.
                    return query[reqQuery];
                }

                if (!symbolsLists.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Adding SymbolList for {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), reqQuery);
                    // Taken inside the lock on query. Message handling takes only this lock, so
                    // this add cannot overlap a list rebuild.
                    lock (symbolsLists)
                        symbolsLists.Add(reqQuery, new List<string>());
                    _logger.Info("{Class} : {Method}, Added SymbolList for {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), reqQuery);
                }

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each ChangeAwareCache pushed into postChanges yields, through CaptureChanges,
                // the changes since the previous push. AsObservableCache applies those changes to
                // the cache that callers see.
                x = postChanges
                    .Select(state => state.CaptureChanges())
                    .AsObservableCache();

                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                _logger.Info("{Class} : {Method}, Adding Data for {reqQuery}.", nameof(MktRankingProvider), nameof(GetData), reqQuery);
                query.Add(reqQuery, x);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(MktRankingProvider), nameof(GetData), reqQuery);
            }
            // Sent after the lock is released. The subscription joins the request's composite, so
            // disposing it in UnSubscribe ends the stream.
            endPoint.Send(dict)
                    .SubscribeOn(scheduler)
                    .Scan(new ChangeAwareCache<L1QuoteData, int>(), (state, latest) =>
                    {
                        if (latest == null)
                        {
                            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(MktRankingProvider), nameof(GetData), ProviderID);
                            return state;
                        }

                        // Collects symbols whose slot was taken over. They are released after the
                        // loop, outside the lock, once the new rows have been requested. Example:
                        // slot 3 held AAA and the message has Symbol03 = BBB, so AAA is queued and
                        // the BBB row replaces key 3.
                        var doToBeRemovedList = new List<string>();
                        // Not the lock on query: UnSubscribe holds that one while it calls the
                        // endpoint, which may be delivering this message under a lock of its own.
                        // A message that arrives after UnSubscribe removed the request is dropped.
                        lock (symbolsLists)
                        {
                        if (!symbolsLists.TryGetValue(reqQuery, out var symbolsList)) return state;
                        // Rebuilt from scratch for each message, so the list ends with exactly
                        // symbolCount entries.
                        symbolsList.Clear();
                        for (int i = 1; i <= symbolCount; i++)
                        {
                            var doToBeRemoved = latest.GetValueOrDefault<string>($"Symbol{i:00}", null);
                            symbolsList.Add(doToBeRemoved);

                            // A missing or empty slot leaves any row already cached under that key
                            // untouched.
                            if (!string.IsNullOrEmpty(doToBeRemoved))
                            {
                                var cond = state.Lookup(i);
                                if (cond.HasValue)
                                {
                                    doToBeRemovedList.Add(cond.Value.Symbol);
                                }
                                // Builds the row through the helper and passes the caller's
                                // MarketDataAggrements list, which may be null.
                                var newRow = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(doToBeRemoved, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements", null));
                                state.AddOrUpdate(newRow, i);
                            }
                        }
                        }

                        foreach (var item in doToBeRemovedList)
                        {
                            Unsubscribe(item, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements", null));
                        }
                        return state;

                    })
                    .Do(state => postChanges.OnNext(state))
                    .Subscribe()
                    .DisposeWith(disposables);
            return x;
        }

        /// <summary>
        /// Skips null or empty entries, which symbol lists hold for empty slots.
        /// </summary>
        private void Unsubscribe(string symbol, List<string> MarketDataAggrements)
        {
            if (!string.IsNullOrEmpty(symbol))
                Helper.UnSubscribeL1QuoteDataFromProvider(symbol, MarketDataAggrements);
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // Throws InvalidCastException unless TResult can hold the
            // IObservableCache<L1QuoteData, int> that GetData returns.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast yields null both when the endpoint is missing and when its message types
            // differ, and either case returns false.
            endPoint = endPointManager.GetEndPoint("MktEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;

            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, MktEndPoint is null.", nameof(MktRankingProvider), nameof(Initialize));
                return false;
            }

            // An endpoint without IServerState leaves connectionState at Disconnected.
            var serverState = endPoint as IServerState;
            serverState?
                .ConnectionState
                .Subscribe(connectionState);

            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, {ProviderID} - Request must contains query for server.", nameof(MktRankingProvider), nameof(UnSubscribe), ProviderID);
                throw new InvalidOperationException($"Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);
            // number is the count before this call. An unknown request does nothing.
            lock (query)
            {
                if (subscriberCounter.TryGetValue(reqQuery, out var number))
                {
                    {
                        _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                        subscriberCounter.AddOrUpdate(reqQuery, number - 1);
                        _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                        _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery, number);
                        // Only the last caller tears down; any other call only lowers the count.
                        if (number == 1)
                        {
                            // Message key 3 stops the subscription that key 1 started in GetData.
                            endPoint.Send(new Dictionary<uint, string> { { 3, reqQuery } });
                            if (query.ContainsKey(reqQuery))
                            {
                                _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                // The cache is disposed before the composite that owns its source
                                // subject and the endpoint subscription.
                                query[reqQuery]?.Dispose();
                                _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                query.Remove(reqQuery);
                                _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                            }

                            if (queryDisposable.ContainsKey(reqQuery))
                            {
                                _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                queryDisposable[reqQuery]?.Dispose();
                                _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                                queryDisposable.Remove(reqQuery);
                                _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(MktRankingProvider), nameof(UnSubscribe), reqQuery);
                            }

                            if (symbolsLists.ContainsKey(reqQuery))
                            {
                                // Captured before removal so its symbols can still be released.
                                // Once the entry is removed, incoming messages are dropped and no
                                // longer touch this list, so it is iterated outside the lock.
                                var symbolsList = symbolsLists[reqQuery];
                                _logger.Info("{Class} : {Method}, Removing the Symbol List.", nameof(MktRankingProvider), nameof(UnSubscribe));
                                lock (symbolsLists)
                                    symbolsLists.Remove(reqQuery);
                                _logger.Info("{Class} : {Method}, Removed the Symbol List.", nameof(MktRankingProvider), nameof(UnSubscribe));
                                foreach (var item in symbolsList)
                                    Unsubscribe(item, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements", null));
                            }
                        }
                    }
                }
            }
        }
    }
}
