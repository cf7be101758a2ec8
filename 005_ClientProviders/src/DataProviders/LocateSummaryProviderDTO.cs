/*
 * Keeps one live cache of locate summaries per query key, shared by every caller of that key, fed
 * from the same "LocateEndPointDTO" endpoint. GetData registers a caller under a lock, builds the
 * cache and its disposables, and only the first caller sends the request and starts merging server
 * updates by ID on a private scheduler thread. UnSubscribe lowers the count, and when the last
 * caller leaves it resends the request and disposes and removes the key's cache and subscriptions.
 * Initialize has to succeed first, because it sets the endpoint and the static mapper both calls
 * use.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AutoMapper;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;

namespace Client.Providers.DataProviders
{
    public class LocateSummaryProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        public string ProviderID => "LocateSummaryProviderDTO";

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Serialises all server updates onto one thread, so the single ChangeAwareCache reused by
        /// Scan for a query is changed in order and never concurrently.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;

        /// <summary>
        /// query, subscriberCounter and queryDisposable share QueryKey as key and are guarded
        /// together by lock(query); the caches, counts and disposables for a key are added and
        /// removed as a group.
        /// </summary>
        private Dictionary<string, IObservableCache<LocateSummary, string>> query = new Dictionary<string, IObservableCache<LocateSummary, string>>();
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Static per class: all LocateSummaryProviderDTO instances share one mapper, and the last
        /// Initialize wins.
        /// </summary>
        private static Mapper mapper { get; set; }

        /// <summary>
        /// Replays the most recent endpoint state to each new subscriber, starting at Initializing.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Initializing);

        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(QueryDetail requestInfo)
        {
            // Rejects a null or empty key before any state is changed.
            if (string.IsNullOrEmpty (requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(LocateSummaryProviderDTO), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string queryKey = requestInfo.QueryKey;
            _logger.Info ("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(LocateSummaryProviderDTO), nameof(GetData), ProviderID, queryKey);
            // Created on every call; on a repeat call it is only registered for disposal, never
            // fed.
            var postChanges = new Subject<ChangeAwareCache<LocateSummary, string>>();
            IObservableCache<LocateSummary, string> value;
            CompositeDisposable disposables;

            lock (query)
            {
                // TryGetValue leaves 0 for an unseen key, so the first caller stores 1.
                subscriberCounter.TryGetValue (queryKey, out int subscriberCount);
                _logger.Debug ("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(LocateSummaryProviderDTO), nameof(GetData), queryKey);
                subscriberCounter.AddOrUpdate (queryKey, subscriberCount + 1);
                _logger.Info ("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(LocateSummaryProviderDTO), nameof(GetData), queryKey);
                // Logs the count as read, before the increment.
                _logger.Debug ("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(LocateSummaryProviderDTO), nameof(GetData), queryKey, subscriberCount);

                if (!queryDisposable.ContainsKey(key: queryKey))
                {
                    _logger.Info ("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(LocateSummaryProviderDTO), nameof(GetData), queryKey);
                    queryDisposable.Add (key: queryKey, value: new CompositeDisposable());
                }

                // Built on every call; if the key already has a cache this one is discarded,
                // though its subject stays in the composite until UnSubscribe.
                value = postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith (queryDisposable[queryKey]);
                disposables = queryDisposable[queryKey];

                if (query.ContainsKey(queryKey))
                {
                    _logger.Info ("{Class} : {Method},Data is already Subscribed for {reqQuery}.", nameof(LocateSummaryProviderDTO), nameof(GetData), queryKey);
                    // Later callers get the first caller's cache and leave before the Send below,
                    // so the server stream is opened only once per key.
                    return query[queryKey];
                }
                
                _logger.Debug ("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof (LocateSummaryProviderDTO), nameof (GetData), queryKey);
                query.Add (queryKey, value);
                _logger.Info ("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof (LocateSummaryProviderDTO), nameof (GetData), queryKey);
            }

            var request = mapper.Map<QueryRequestDTO>(requestInfo);
            // Each server update's EventData.Value is mapped to LocateSummary items and stored by
            // ID in the seed ChangeAwareCache; that state is pushed to the subject, whose
            // CaptureChanges yields only the changes since the previous update for the returned
            // cache to apply. Resending item B with new values becomes an update, a new ID an add.
            // The subscription is owned by the key's composite.
            endPoint.Send (request).ObserveOn (scheduler).Scan (new ChangeAwareCache<LocateSummary, string>(), (state, update) => { mapper.Map<List<LocateSummary>>(update.EventData?.Value).ForEach(locate => state.AddOrUpdate(locate, locate.ID)); return state; }).Do (state => postChanges.OnNext (state)).Subscribe().DisposeWith (disposables);
            return value;
        }

        /// <summary>
        /// Casts the object result; asking for an incompatible type throws InvalidCastException.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo) => (TResult)GetData (requestInfo);

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Returns false, leaving the mapper unset, if the endpoint is missing or not of the
            // expected generic type.
            this.endPoint = endPointManager.GetEndPoint ("LocateEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;
            if (this.endPoint == null)
            {
                _logger.Error("{Class} : {Method}, LocateEndPointDTO is null.", nameof(LocateSummaryProviderDTO), nameof(GetData));
                return false;
            }

            if (this.endPoint is IServerState serverState)
            {
                // Mirrors the endpoint's connection state into ConnectionState.
                serverState.ConnectionState.Subscribe (x => connectionState.OnNext (x));
            }

            mapper = new Mapper (new MapperConfiguration (cfg =>
                                                                       {
                                                                           cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                                                                           cfg.CreateMap<LocateSummaryDTO, LocateSummary>();
                                                                       }));
            return true;
        }

        public void UnSubscribe (QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty (requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string queryKey = requestInfo.QueryKey;
            lock (query)
            {
                // Unknown keys are ignored.
                if (subscriberCounter.TryGetValue (key: queryKey, value: out int subscriberCount))
                {
                    _logger.Debug ("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                    // Stores one less than the count read; a key with 3 callers needs 3 calls
                    // before the check below passes.
                    subscriberCounter.AddOrUpdate (queryKey, subscriberCount - 1);
                    _logger.Info ("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                    _logger.Debug ("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey, subscriberCount);
                    // Only the caller that reads a count of 1 or less starts teardown.
                    if (subscriberCount <= 1)
                    {
                        var request = mapper.Map<QueryRequestDTO>(requestInfo);
                        // Resends the mapped request without subscribing to the observable Send
                        // returns.
                        endPoint.Send (request);

                        if (query.ContainsKey(queryKey))
                        {
                            //Disposable objects associated with a query are disposed of here to clean up resources and prevent memory leaks.
                            _logger.Debug ("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            query[queryKey]?.Dispose();
                            _logger.Info ("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            _logger.Debug ("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            query.Remove(queryKey);
                            _logger.Info ("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                        }

                        if (queryDisposable.ContainsKey(queryKey))
                        {
                            _logger.Debug ("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            // Stops the update stream and disposes every subject added for the
                            // key, so the removed cache receives nothing more.
                            queryDisposable [queryKey]?.Dispose();
                            _logger.Info ("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            _logger.Debug ("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                            // The count for the key stays in subscriberCounter after teardown.
                            queryDisposable.Remove (queryKey);
                            _logger.Info ("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof (LocateSummaryProviderDTO), nameof(UnSubscribe), queryKey);
                        }
                    }
                }
            }
        }
    }
}
