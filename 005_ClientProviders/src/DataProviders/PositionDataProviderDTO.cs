/*
 * Builds one shared live cache per query key, joining positions with their locate summaries and
 * Level 1 quotes. GetData counts callers per key. The first caller for a key creates the cache and
 * starts a pipeline: positions come from the upstream provider found in Initialize, and locates
 * come from the provider named by the request's inner query. A Scan over the joined changes keeps
 * one change-aware cache, and a subject passes its captured changes into the returned cache. When
 * the last caller calls UnSubscribe, both upstream queries, the quote subscriptions, the rows and
 * the disposables are released.
 */
using Client.Global.Extensions;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.Communication;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using _Utils = Client.Providers.Utilities.Helper;

namespace Client.Providers.DataProviders
{
    public class PositionDataProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// These dictionaries are keyed by QueryKey. queries and subscriberCounter are changed
        /// under lock(queries) in GetData and UnSubscribe.
        /// </summary>
        private Dictionary<string, IObservableCache<PositionWithMKTDataObject, string>> queries = new Dictionary<string, IObservableCache<PositionWithMKTDataObject, string>>();
        /// <summary>
        /// Returns true only when the expando has a "QueryObject" member that itself holds a
        /// "QueryKey"; querySelector reads that key as a string.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = (exObj) => exObj.ExistsValue("QueryObject") && exObj.GetValue<ExpandoObject>("QueryObject").ExistsValue("QueryKey");
        private Func<ExpandoObject, string> querySelector = (exObj) => exObj.GetValue<ExpandoObject>("QueryObject").GetValue<string>("QueryKey");
        /// <summary>
        /// Reference count per query key. After the last unsubscribe the entry stays at zero rather
        /// than being removed, so a later GetData counts up from zero again.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// One CompositeDisposable per key, holding the change subject and the join subscription;
        /// disposing it stops that key's pipeline.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        /// <summary>
        /// Stays null until Initialize runs; GetData checks it before wiring the pipeline.
        /// </summary>
        private IStreamableDataProvider<QueryDetail> dataProvider = null;
        /// <summary>
        /// Starts at Disconnected; as a BehaviorSubject it hands each new subscriber the latest
        /// state at once.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);
        // Locate changes reach the joins on this thread, not under the locate cache's lock.
        private readonly EventLoopScheduler locateScheduler = new EventLoopScheduler();


        public string ProviderID => "PositionsWithMktDataDTO";

        public IObservable<EndPointState> ConnectionState => this.connectionState;

        #region GetData

        /// <summary>
        /// Returns the cache for requestInfo.QueryKey, creating it and its pipeline only when no
        /// cache exists yet for that key.
        /// </summary>
        public object GetData(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string queryKey = requestInfo.QueryKey;
            var postChanges = new Subject<ChangeAwareCache<PositionWithMKTDataObject, string>>();
            IObservableCache<PositionWithMKTDataObject, string> queryCache;
            CompositeDisposable disposables;

            lock (queries)
            {
                // Subscriber Registration
                subscriberCounter.TryGetValue(queryKey, out var subscriberCount);

                _logger.Debug("{Class} : {Method}, Subscribing data for {queryKey}.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
                subscriberCounter.AddOrUpdate(queryKey, subscriberCount + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {queryKey}.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
                // The count logged here is the value from before the increment.
                _logger.Debug("{Class} : {Method}, Subscription count of {queryKey} is {count}.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey, subscriberCount);

                // Creating Query Cache
                if (queries.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {queryKey}.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
                    // A repeat caller gets the existing cache and adds no second pipeline, but its
                    // count was already raised above, so it must still call UnSubscribe.
                    return queries[queryKey];
                }

                if (!queryDisposable.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {queryKey}.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
                    // An existing composite for this key is reused rather than replaced.
                    queryDisposable.Add(queryKey, new CompositeDisposable());
                }
                // Each state the Scan pushes into postChanges is turned into the changes made
                // since the last capture, so the public cache receives only deltas. The cache is
                // built with locking on.
                queryCache = postChanges.Select(state => state.CaptureChanges()).AsObservableCache(true);
                postChanges.DisposeWith(queryDisposable[queryKey]);
                // The pipeline is wired outside the lock, so the composite is captured here while
                // still under it.
                disposables = queryDisposable[queryKey];

                _logger.Info("{Class} : {Method}, Adding {queryKey} data in Cache.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
                queries.Add(queryKey, queryCache);
                _logger.Info("{Class} : {Method}, Added {queryKey} data in Cache.", nameof(PositionDataProviderDTO), nameof(GetData), queryKey);
            }

            // Without Initialize the cache is still registered and returned, but it receives no
            // data.
            if (dataProvider != null)
            {
                var innerQueryDetails = requestInfo.InnerQuery;
                // The locate source is looked up by the inner query's provider name; UnSubscribe
                // releases the same provider and query object.
                var locateCaches = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(innerQueryDetails.Provider)
                    .GetData<IObservableCache<LocateSummary, string>>(innerQueryDetails.QueryObject);
                // This one observable feeds all three joins below, so each join subscribes to it
                // separately.
                var locates = locateCaches.Connect().ObserveOn(locateScheduler);

                // Each locate is keyed so that it matches a position's cache key. The first join
                // tries the plain key, then the "-LONG" key, then the "-SHORT" key. A later join's
                // locate is used only when the earlier joins found none, so an exact match wins
                // over LONG, and LONG wins over SHORT.
                dataProvider.GetData<IObservableCache<Position, string>>(requestInfo)
                    .Connect()
                    .LeftJoin(locates,
                                locateRecord => $"{locateRecord.BoothID}-{locateRecord.Symbol}-{locateRecord.Account}",
                                (position, locateRecord) => new { Position = position, locate = locateRecord })
                         .LeftJoin(locates, locateRecord => $"{locateRecord.BoothID}-{locateRecord.Symbol}-{locateRecord.Account}-LONG", (a, locateRecord) => new { a.Position, locate = a.locate.HasValue ? a.locate : locateRecord })
                         .LeftJoin(locates, locateRecord => $"{locateRecord.BoothID}-{locateRecord.Symbol}-{locateRecord.Account}-SHORT", (a, locateRecord) => new { a.Position, locate = a.locate.HasValue ? a.locate : locateRecord })
                    .Scan(new ChangeAwareCache<PositionWithMKTDataObject, string>(), (state, changes) =>
                    {
                        // state is the same ChangeAwareCache instance on every pass, so changes
                        // build up in it until the Select above captures them.
                        foreach (var e in changes)
                        {
                            switch (e.Reason)
                            {
                                // Add and Update are handled the same way: the whole row is
                                // rebuilt with a fresh quote lookup and written under RowKey,
                                // which replaces any earlier row with that key.
                                case ChangeReason.Add:
                                    var data = e.Current.Position;
                                    var L1Quote = GetMarketDataObject(data, requestInfo.MarketDataAggrements);
                                    // A position with no matching locate gets an empty
                                    // LocateSummary, so every row carries a locate object.
                                    PositionWithMKTDataObject positionData = new PositionWithMKTDataObject(data, L1Quote, e.Current.locate.HasValue ? e.Current.locate.Value : new LocateSummary());
                                    state.AddOrUpdate(positionData, RowKey(data));
                                    break;
                                case ChangeReason.Update:
                                    var data1 = e.Current.Position;
                                    var L1Quote1 = GetMarketDataObject(data1, requestInfo.MarketDataAggrements);
                                    PositionWithMKTDataObject positionData1 = new PositionWithMKTDataObject(data1, L1Quote1, e.Current.locate.HasValue ? e.Current.locate.Value : new LocateSummary());
                                    state.AddOrUpdate(positionData1, RowKey(data1));
                                    break;
                                // The quote subscription for the symbol is released before the row
                                // is removed from the state.
                                case ChangeReason.Remove:
                                    var dataToBeRemoved = e.Current.Position;
                                    var L1QuoteToBeRemoved = GetMarketDataObject(dataToBeRemoved, requestInfo.MarketDataAggrements);
                                    PositionWithMKTDataObject positionDataToBeRemoved = new PositionWithMKTDataObject(dataToBeRemoved, L1QuoteToBeRemoved, e.Current.locate.HasValue ? e.Current.locate.Value : new LocateSummary());
                                    UnRegisterSymbol(dataToBeRemoved, requestInfo.MarketDataAggrements);
                                    state.Remove(RowKey(dataToBeRemoved));
                                    break;
                                // Refresh and Moved leave the state unchanged.
                                case ChangeReason.Refresh:
                                case ChangeReason.Moved:
                                    break;
                            }
                        }
                        // The state is returned so the next change batch builds on it, and Do then
                        // posts it to postChanges at once, on the same thread.
                        return state;
                    }).Do(state => postChanges.OnNext(state))
                     .Subscribe()
                     .DisposeWith(disposables);
            }

            // New keys return the newly built cache; repeat keys returned earlier under the lock.
            return queryCache;
        }

        #endregion

        #region UnSubscribe

        /// <summary>
        /// Undoes one GetData call for the key. Teardown happens only when the count before this
        /// call was 1 or less.
        /// </summary>
        public void UnSubscribe(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string queryKey = requestInfo.QueryKey;

            lock (queries)
            {
            // A key with no count entry is ignored, and nothing is released.
            if (subscriberCounter.TryGetValue(queryKey, out var subscriberCount))
            {
                _logger.Debug("{Class} : {Method}, Unsubscribing the data for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);
                subscriberCounter.AddOrUpdate(queryKey, subscriberCount - 1);
                _logger.Info("{Class} : {Method}, Unsubscribed data for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);

                // subscriberCount still holds the value from before the decrement. For example,
                // after two GetData calls the first UnSubscribe sees 2 and keeps the cache; the
                // second sees 1 and tears it down.
                _logger.Debug("{Class} : {Method}, Subscription count of {queryKey} is {count}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey, subscriberCount);
                if (subscriberCount <= 1)
                {
                    // The upstream position query and its inner locate query are released first.
                    // The cached items are then walked to drop their quote subscriptions, and last
                    // the cache and its disposables are disposed.
                    dataProvider.UnSubscribe(requestInfo);
                    GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(requestInfo.InnerQuery.Provider).UnSubscribe(requestInfo.InnerQuery.QueryObject);

                    // The per-row walk and cache disposal run only if a cache was registered for
                    // the key.
                    if (queries.ContainsKey(queryKey))
                    {
                        foreach (var data in queries[queryKey].Items)
                        {
                            _logger.Debug("{Class} : {Method}, Unregistering {Symbol} Symbol for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), data.Position.Symbol, queryKey);
                            UnRegisterSymbol(data.Position, requestInfo.MarketDataAggrements);
                            _logger.Info("{Class} : {Method}, Unregistered {Symbol} Symbol for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), data.Position.Symbol, queryKey);
                            _logger.Debug("{Class} : {Method}, Disposing {Symbol} Data for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), data.Position.Symbol, queryKey);
                            data.Dispose();
                            _logger.Info("{Class} : {Method}, {Symbol} Data Disposed for {queryKey}.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), data.Position.Symbol, queryKey);
                        }

                        _logger.Debug("{Class} : {Method}, Disposing the data for {queryKey} from cache.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);
                        queries[queryKey]?.Dispose();
                        _logger.Info("{Class} : {Method}, Disposed the data for {queryKey} from cache.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);
                        _logger.Debug("{Class} : {Method}, Removing the data for {queryKey} from cache.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);
                        queries.Remove(queryKey);
                        _logger.Info("{Class} : {Method}, Removed the data for {queryKey} from cache.", nameof(PositionDataProviderDTO), nameof(UnSubscribe), queryKey);
                    }

                    // Disposing the composite completes the change subject and ends the join
                    // subscription set up in GetData.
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
        /// Rows are keyed "BoothID-Symbol-Account", as PositionDataProvider keys them, so one symbol
        /// held in two accounts stays two rows.
        /// </summary>
        private static string RowKey(Position position) => $"{position.BoothID}-{position.Symbol}-{position.Account}";

        /// <summary>
        /// Only non-option positions with a symbol are unregistered here; a null or option position
        /// passes through with no call.
        /// </summary>
        private void UnRegisterSymbol(Position position, List<string> MarketDataAggrements)
        {
            if (position is null) return;

            if (!string.IsNullOrEmpty(position.Symbol) && !position.IsOptionTrade)
                _Utils.UnSubscribeL1QuoteDataFromProvider(position.Symbol, MarketDataAggrements);
        }

        #endregion

        #region IDataProvider

        /// <summary>
        /// Casts the result to TResult, so a TResult other than the cache type returned by GetData
        /// throws InvalidCastException.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo) => (TResult)GetData(requestInfo);


        /// <summary>
        /// The endPointManager argument is not used. The upstream "PositionProviderDTO" provider is
        /// looked up by name, and the method always returns true.
        /// </summary>
        public bool Initialize(Communication.Interfaces.IReadOnlyEndPointManager endPointManager)
        {
            this.dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>("PositionProviderDTO");
            // Every state change from the upstream provider is relayed to this provider's
            // ConnectionState; the subscription is not stored.
            dataProvider.ConnectionState.Subscribe(x => this.connectionState.OnNext(x));
            return true;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Chooses the quote source: a non-option position with a symbol uses its symbol, and an
        /// option position with an OptionSymbol goes through the OSI lookup. A null position, or
        /// one without the needed symbol field, returns null.
        /// </summary>
        private L1QuoteData GetMarketDataObject(Position position, List<string> MarketDataAggrements)
        {

            if (position is null) return null;
            if (!position.IsOptionTrade && !string.IsNullOrEmpty(position.Symbol))
                return _Utils.GetL1QuoteDataFromProvider<L1QuoteData>(position.Symbol, MarketDataAggrements);
            else if (position.IsOptionTrade && !string.IsNullOrEmpty(position.OptionSymbol))
                return GetL1OptionsMarketDataFromOSI(position, MarketDataAggrements);

            return null;
        }

        /// <summary>
        /// Builds an OSI from the option symbol, strike, maturity month and year, maturity day, and
        /// put or call, then requests the option quote for it.
        /// </summary>
        private L1QuoteData GetL1OptionsMarketDataFromOSI(Position position, List<string> MarketDataAggrements)
        {
            var OSI = MktLibBoHelper.GetOSIFromOptionsFields(position.OptionSymbol, position.StrikePrice, position.MaturityMonthYear,
                                                                position.MaturityDay, position.PutOrCall);
            if (!string.IsNullOrEmpty(OSI))
                return _Utils.GetOptionL1QuoteDataFromProvider<L1QuoteData>(string.Empty, OSI, MarketDataAggrements);

            // When no OSI can be built, an empty L1QuoteData is returned rather than null, unlike
            // the fallthrough in GetMarketDataObject.
            return new L1QuoteData();
        }
        #endregion
    }
}
