/*
 * Serves position caches enriched with level-one quotes and locate data, with one shared cache per
 * query key. GetData counts subscribers for the key. On the first request it creates a cache fed
 * by a subject, then joins the upstream "Positions" stream with a locate provider's stream. It
 * folds each change set into PositionWithMKTData items and pushes them into that subject.
 * UnSubscribe decrements the count; when the last subscriber leaves, it unsubscribes upstream,
 * releases quote registrations, and disposes the items, the cache and the per-key disposables.
 * Initialize must run first to set the upstream provider; otherwise GetData returns a cache that
 * never fills.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class PositionDataProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One shared cache per query key; a repeat GetData for a key returns the same instance
        /// until the final UnSubscribe removes it.
        /// </summary>
        private Dictionary<string, IObservableCache<PositionWithMKTData, string>> queries = new Dictionary<string, IObservableCache<PositionWithMKTData, string>>();
        /// <summary>
        /// A request is valid only when it carries a QueryObject holding a QueryKey; both public
        /// entry points check this before reading the key.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = exObj => exObj.ExistsValue("QueryObject") && exObj.GetValue<ExpandoObject>("QueryObject").ExistsValue("QueryKey");
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<ExpandoObject>("QueryObject").GetValue<string>("QueryKey");
        /// <summary>
        /// Counts GetData calls per query key. The queries and subscriberCounter dictionaries are
        /// guarded by the lock on queries in GetData and UnSubscribe.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per-key bag holding the feeding subject and the pipeline subscription, so disposing it
        /// in UnSubscribe stops the stream; it is also changed only under the lock on queries.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        /// <summary>
        /// Upstream positions provider, set by Initialize; while it is null, GetData returns a
        /// cache with no feed.
        /// </summary>
        private IStreamableDataProvider<ExpandoObject> dataProvider;
        // Locate changes reach the joins on this thread, not under the locate cache's lock.
        private readonly EventLoopScheduler locateScheduler = new EventLoopScheduler();
        /// <summary>
        /// Starts as Disconnected and replays the latest state to each new subscriber; Initialize
        /// forwards the upstream provider's states into it.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);

        public string ProviderID => "PositionsWithMktData";

        public IObservable<EndPointState> ConnectionState => connectionState;

        [SuppressMessage("Critical Code Smell", "S4158:Empty collections should not be accessed or iterated", Justification = "<Pending>")]
        public object GetData(ExpandoObject requestInfo)
        {
            // A missing QueryObject and a QueryObject without QueryKey both end here, before any
            // state is touched.
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var queryKey = querySelector(requestInfo);

            // Created on every call but only used when this call is the first for the key; a
            // repeat call returns the existing cache and leaves this subject unused.
            var postChanges = new Subject<ChangeAwareCache<PositionWithMKTData, string>>();
            IObservableCache<PositionWithMKTData, string> cache;
            CompositeDisposable disposables;
            lock (queries)
            {
                // A missing key yields 0, so the first subscriber stores 1; two GetData calls
                // leave 2 and need two UnSubscribe calls before teardown.
                subscriberCounter.TryGetValue(queryKey, out int subscriberCounterInNum);
                _logger.Debug("{Class} : {Method}, Subscribing data for {queryKey}.", nameof(PositionDataProvider), nameof(GetData), queryKey);

                subscriberCounter.AddOrUpdate(queryKey, subscriberCounterInNum + 1);

                _logger.Info("{Class} : {Method}, Subscribed data for {queryKey}.", nameof(PositionDataProvider), nameof(GetData), queryKey);

                _logger.Debug("{Class} : {Method}, Subscription count of {queryKey} is {count}.", nameof(PositionDataProvider), nameof(GetData), queryKey, subscriberCounterInNum);

                // The counter is already raised, so a caller that receives the shared cache here
                // still owes one UnSubscribe.
                if (queries.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {queryKey}.", nameof(PositionDataProvider), nameof(GetData), queryKey);

                    return queries[queryKey];
                }

                if (!queryDisposable.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {queryKey}.", nameof(PositionDataProvider), nameof(GetData), queryKey);

                    queryDisposable.Add(queryKey, new CompositeDisposable());
                }

                // CaptureChanges hands over only the changes made since the previous capture, so
                // each Scan result becomes one change set applied to this cache.
                cache = postChanges.Select(state => state.CaptureChanges()).AsObservableCache(true);
                // Tying the subject to the key's composite means UnSubscribe releases the feed by
                // disposing that composite.
                postChanges.DisposeWith(queryDisposable[queryKey]);
                disposables = queryDisposable[queryKey];

                _logger.Info("{Class} : {Method}, Adding {queryKey} data in Cache.", nameof(PositionDataProvider), nameof(GetData), queryKey);
                // Registering the cache before the pipeline is wired lets concurrent callers for
                // the same key share it, even before upstream has emitted anything.
                queries.Add(queryKey, cache);
                _logger.Info("{Class} : {Method}, Added {queryKey} data in Cache.", nameof(PositionDataProvider), nameof(GetData), queryKey);

            }

            // Wiring happens outside the lock, and only the call that created the cache reaches
            // this point.
            if (dataProvider is not null)
            {
                // The locate source is named by the request's LocateCache object: its Provider
                // selects a registered provider and its QueryObject is the query sent to that
                // provider.
                var locateCache = requestInfo.GetValue<ExpandoObject>("LocateCache");
                var locateCacheProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(locateCache.GetValue<string>("Provider"))
                                          .GetData<IObservableCache<ExpandoObject, string>>(locateCache.GetValue<ExpandoObject>("QueryObject"));
                var locates = locateCacheProvider.Connect().ObserveOn(locateScheduler);

                // Three left joins match locates to positions by a key built from the locate's
                // BoothID, Symbol and Account: plain, then with -LONG, then with -SHORT. Each
                // later join keeps an earlier match and only fills a position that still has none.
                // For a locate with BoothID B1, Symbol ABC and Account A7, the keys tried are
                // B1-ABC-A7, B1-ABC-A7-LONG and B1-ABC-A7-SHORT, compared with the position's key
                // in the upstream cache.
                dataProvider?.GetData<IObservableCache<Position, string>>(((IDictionary<string, object>)requestInfo)["QueryObject"] as ExpandoObject)
                                               .Connect()
                                               .LeftJoin(
                               locates,
                               x => $"{((IDictionary<string, object>)x).GetValueOrDefault("BoothID", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Symbol", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Account", null)}",
                               (x, x1) => new
                               {
                                   Position = x,
                                   locate = x1
                               })
                               .LeftJoin(
                                 locates,
                                 x => $"{((IDictionary<string, object>)x).GetValueOrDefault("BoothID", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Symbol", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Account", null)}-LONG",
                                 (x, x1) => new
                                 {
                                     x.Position,
                                     locate = x.locate.HasValue ? x.locate : x1
                                 })
                                 .LeftJoin(
                                 locates,
                               x => $"{((IDictionary<string, object>)x).GetValueOrDefault("BoothID", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Symbol", null)}-{((IDictionary<string, object>)x).GetValueOrDefault("Account", null)}-SHORT",
                               (x, x1) => new
                               {
                                   x.Position,
                                   locate = x.locate.HasValue ? x.locate : x1
                               })
                               .Scan(new ChangeAwareCache<PositionWithMKTData, string>(), (state, update) =>
                               {
                                   // A removal from upstream removes the entry from the shared
                                   // cache; every other change goes through AddOrUpdate.
                                   foreach (var item in update)
                                   {
                                       var change = item.Current;
                                       var position = change.Position;

                                       if (item.Reason == ChangeReason.Remove)
                                       {
                                           // The key is built exactly like the cache key below, so
                                           // the removal hits the entry added for this position.
                                           state.Remove($"{position.BoothID}-{position.Symbol}-{position.Account}");
                                           continue;
                                       }

                                       // If position has exercised then we no need to fill the market data to option transactions.
                                       var marketDataObject = position.IsOptionTrade && position.Exercised ? null : GetMarketDataObject(position, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements"));

                                       // The locate is unwrapped to null when none of the three
                                       // joins matched.
                                       PositionWithMKTData posWithMktData = new PositionWithMKTData(position, marketDataObject, change.locate.HasValue ? change.locate.Value : null);
                                       posWithMktData.DisposableObj = requestInfo;

                                       // LocateList is set only when the matched locate has a
                                       // non-null qtyToBorrowSymbol value.
                                       if (change.locate.HasValue && change.locate.Value.GetValue<string>("qtyToBorrowSymbol") is not null)
                                           posWithMktData.LocateList = new LocateData(change.locate.Value.GetValue<string>("qtyToBorrowSymbol"));

                                       // The shared cache is keyed by BoothID-Symbol-Account, for
                                       // example B1-ABC-A7, independent of the upstream key, so
                                       // two positions with the same three fields overwrite each
                                       // other.
                                       var cacheKey = $"{position.BoothID}-{position.Symbol}-{position.Account}";
                                       state.AddOrUpdate(posWithMktData, cacheKey);

                                       // Quotes are registered on every update of a position,
                                       // while UnSubscribe unregisters each cached item only once.
                                       GetMarketDataObject(position, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements"));
                                   }

                                   // The same ChangeAwareCache instance is returned every time, so
                                   // state accumulates across change sets and the Do step below
                                   // emits it for capture.
                                   return state;
                               })
                               .Do(state => postChanges.OnNext(state))
                               .Subscribe()
                               .DisposeWith(disposables);
            }

            // Returned whether or not the pipeline was wired.
            return cache;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var queryKey = querySelector(requestInfo);

            lock (queries)
            {
            // A key with no counter entry does nothing, leaving upstream and the caches untouched.
            if (subscriberCounter.TryGetValue(queryKey, out int subscriberCounterInNum))
            {
                _logger.Debug("{Class} : {Method}, Unsubscribing the data for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                subscriberCounter.AddOrUpdate(queryKey, subscriberCounterInNum - 1);

                _logger.Info("{Class} : {Method}, Unsubscribed data for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                _logger.Debug("{Class} : {Method}, Unsubscribing the data for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                _logger.Debug("{Class} : {Method}, Subscription count of {queryKey} is {count}.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey, subscriberCounterInNum);

                // The value read before decrementing is checked: with a count of 2, the first call
                // reads 2 and keeps everything, and the second reads 1 and tears down. The counter
                // entry stays at 0 rather than being removed, and the next GetData raises it to 1
                // again.
                if (subscriberCounterInNum <= 1)
                {
                    // Upstream is unsubscribed with the request's QueryObject, the same object
                    // that GetData passed to it.
                    dataProvider?.UnSubscribe(requestInfo.GetValue<ExpandoObject>("QueryObject"));

                    if (queries.ContainsKey(queryKey))
                    {
                        // Each cached item's quote registration is released once, and the item is
                        // disposed before the cache itself.
                        foreach (var item in queries[queryKey].Items)
                        {
                            _logger.Debug("{Class} : {Method}, Unregistering {Symbol} Symbol for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), item.Position.Symbol, queryKey);

                            UnRegisterSymbol(item.Position, requestInfo.GetValueOrDefault<List<string>>("MarketDataAggrements"));

                            _logger.Info("{Class} : {Method}, Unregistered {item.Position.Symbol} Symbol for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), item.Position.Symbol, queryKey);

                            _logger.Debug("{Class} : {Method}, Disposing {item.Position.Symbol} Data for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), item.Position.Symbol, queryKey);

                            item.Dispose();

                            _logger.Info("{Class} : {Method}, Data Disposed for {queryKey}.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);
                        }

                        _logger.Debug("{Class} : {Method}, Disposing the data for {queryKey} from cache.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                        queries[queryKey]?.Dispose();

                        _logger.Info("{Class} : {Method}, Disposed the data for {queryKey} from cache.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                        _logger.Debug("{Class} : {Method}, Removing the data for {queryKey} from cache.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);

                        queries.Remove(queryKey);

                        _logger.Info("{Class} : {Method}, Removed the data for {queryKey} from cache.", nameof(PositionDataProvider), nameof(UnSubscribe), queryKey);
                    }

                    // Disposing the composite disposes the feeding subject and the join pipeline's
                    // subscription, so no further changes arrive for this key.
                    if (queryDisposable.ContainsKey(queryKey))
                    {
                        queryDisposable[queryKey]?.Dispose();
                        queryDisposable.Remove(queryKey);
                    }
                }

            }
            }

        }

        /// <summary>
        /// Only non-option positions with a symbol release a quote here; a null position or any
        /// other position is ignored.
        /// </summary>
        private void UnRegisterSymbol(Position position, List<string> MarketDataAggrements)
        {
            if (position == null) { return; }

            if (!string.IsNullOrEmpty(position.Symbol) && !position.IsOptionTrade)
            {
                Helper.UnSubscribeL1QuoteDataFromProvider(position.Symbol, MarketDataAggrements);
            }
        }

        /// <summary>
        /// Casts the untyped result, so TResult must be a type the returned
        /// IObservableCache&lt;PositionWithMKTData, string&gt; converts to, otherwise the cast
        /// throws.
        /// </summary>
        [SuppressMessage("Critical Code Smell", "S4158:Empty collections should not be accessed or iterated", Justification = "<Pending>")]
        public TResult GetData<TResult>(ExpandoObject requestInfo)
            => (TResult)GetData(requestInfo);

        /// <summary>
        /// Looks up the provider registered as Positions, and returns false with dataProvider left
        /// null when none exists.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<ExpandoObject>>("Positions");
            if (dataProvider is null)
            {
                _logger.Error("{Class} : {Method}, PositionsProvider is null.", nameof(PositionDataProvider), nameof(Initialize));
                return false;
            }
            // Every connection state change of the upstream provider is republished through
            // connectionState.
            dataProvider.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            return true;
        }

        /// <summary>
        /// Chooses the quote source by position type. A non-option symbol gets its level-one quote;
        /// an option with an OptionSymbol goes through its OSI key. Anything else, including a null
        /// position, yields null.
        /// </summary>
        private L1QuoteData GetMarketDataObject(Position position, List<string> MarketDataAggrements)
        {
            if (position == null) { return null; }

            if (!position.IsOptionTrade && !string.IsNullOrEmpty(position.Symbol))
            {
                return Helper.GetL1QuoteDataFromProvider<L1QuoteData>(position.Symbol, MarketDataAggrements);
            }
            else if (position.IsOptionTrade && !string.IsNullOrEmpty(position.OptionSymbol))
            {
                return GetL1OptionsMarketDataFromOSI(position, MarketDataAggrements);
            }
            return null;
        }

        private L1QuoteData GetL1OptionsMarketDataFromOSI(Position position, List<string> MarketDataAggrements)
        {
            // The OSI key is built from the position's OptionSymbol, strike price, maturity
            // month-year, maturity day and put/call fields.
            var osiKey = MktLibBoHelper.GetOSIFromOptionsFields(position.OptionSymbol, position.StrikePrice, position.MaturityMonthYear, position.MaturityDay, position.PutOrCall);
            if (!string.IsNullOrEmpty(osiKey))
            {
                // The quote is requested by OSI key, with an empty string passed as the symbol
                // argument.
                return Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(string.Empty, osiKey, MarketDataAggrements);
            }
            // An empty OSI key gives a new L1QuoteData instead of null, so the caller still
            // receives a quote object.
            return new();
        }
    }
}
