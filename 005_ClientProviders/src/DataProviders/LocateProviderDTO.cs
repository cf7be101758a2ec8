/*
 * Keeps one live, ID-keyed cache of locate details per query key and shares it among all callers
 * of that key. GetData counts subscribers, creates the cache and its disposables under a lock, and
 * opens a server stream only for the first caller. Server updates are mapped and merged into that
 * cache on a dedicated scheduler thread. UnSubscribe counts callers down and, after the last one,
 * sends the request again and disposes the cache and everything tied to the key. Initialize must
 * succeed before either call, since it sets the endpoint and mapper.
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
    public class LocateProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        public string ProviderID => "LocateProviderDTO";

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// One dedicated thread handles every incoming update for every query in order, so the
        /// ChangeAwareCache that Scan reuses is never touched by two threads at once.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;

        /// <summary>
        /// All three dictionaries are keyed by QueryKey and only read or changed inside
        /// lock(query): query holds the cache handed to callers, subscriberCounter the caller
        /// count, and queryDisposable the subjects and stream subscriptions owned by the key.
        /// </summary>
        private Dictionary<string, IObservableCache<LocateDetails, string>> query = new Dictionary<string, IObservableCache<LocateDetails, string>>();
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Static, so one mapper is shared by every instance of this class and replaced by each
        /// Initialize; GetData or UnSubscribe before Initialize finds it unset.
        /// </summary>
        private static Mapper mapper { get; set; }

        /// <summary>
        /// New subscribers get the latest state at once, which is Initializing until the endpoint
        /// reports otherwise.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Initializing);

        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(QueryDetail requestInfo)
        {
            // A null or empty key throws before any counter or cache is touched.
            if (string.IsNullOrEmpty (requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(LocateProviderDTO), nameof(GetData),ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string queryKey = requestInfo.QueryKey;
            _logger.Info ("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(LocateProviderDTO), nameof(GetData), ProviderID, queryKey);
            // A fresh subject is created on every call, even when an existing cache is returned
            // below.
            var postChanges = new Subject<ChangeAwareCache<LocateDetails, string>>();
            IObservableCache<LocateDetails, string> value;
            CompositeDisposable disposables;

            lock (query)
            {
                // A missing key yields 0, so the first caller for "X" records 1 and the second
                // records 2.
                subscriberCounter.TryGetValue (queryKey, out int subscriberCount);

                _logger.Debug ("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(LocateProviderDTO), nameof(GetData), queryKey);
                subscriberCounter.AddOrUpdate (queryKey, subscriberCount + 1);
                _logger.Info ("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(LocateProviderDTO), nameof(GetData), queryKey);
                // The count logged here is the value read before the increment.
                _logger.Debug ("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(LocateProviderDTO), nameof(GetData), queryKey, subscriberCount);

                // The composite is created once per key and reused by later callers until
                // UnSubscribe disposes it.
                if (!this.queryDisposable.ContainsKey(key: queryKey))
                {
                    _logger.Info ("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(LocateProviderDTO), nameof(GetData), queryKey);
                    this.queryDisposable.Add (key: queryKey, value: new CompositeDisposable());
                }

                // This cache is built before the existing-key check; when a cache already exists
                // it is not returned, but its subject is still added to the key's composite and
                // disposed with it.
                value = postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith (queryDisposable[queryKey]);
                disposables = queryDisposable[queryKey];

                if (query.ContainsKey(queryKey))
                {
                    _logger.Info ("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(LocateProviderDTO), nameof(GetData), queryKey);
                    // Repeat callers share the first cache, and returning here skips the Send
                    // below, so only the first caller opens a server stream.
                    return query[queryKey];
                }

                _logger.Debug ("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof (LocateProviderDTO), nameof (GetData), queryKey);
                query.Add (queryKey, value);
                _logger.Info ("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof (LocateProviderDTO), nameof (GetData), queryKey);
            }

            // Runs outside the lock, so mapping and sending do not block other keys.
            var request = mapper.Map<QueryRequestDTO>(requestInfo);
            // Scan keeps one ChangeAwareCache and, per update, maps EventData.Value to
            // LocateDetails and adds or updates each by ID; the cache's subject then emits it,
            // CaptureChanges takes the changes since the last capture, and the cache applies them.
            // E.g. update {A,B} adds A and B; a later {B,C} updates B and adds C. The subscription
            // joins the key's composite.
            endPoint.Send (request).ObserveOn (scheduler).Scan (new ChangeAwareCache<LocateDetails, string>(), (state, update) => { mapper.Map<List<LocateDetails>>(update.EventData?.Value).ForEach(locate => state.AddOrUpdate(locate, locate.ID)); return state; }).Do (state => postChanges.OnNext (state)).Subscribe().DisposeWith (disposables);
            return value;
        }

        /// <summary>
        /// The caller must ask for a type the returned observable cache can be cast to, or the cast
        /// throws.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo) => (TResult)GetData (requestInfo);

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast gives null both when the endpoint is missing and when it has another
            // type; then false is returned and nothing else is set.
            this.endPoint = endPointManager.GetEndPoint ("LocateEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;
            if (this.endPoint == null)
            {
                _logger.Error("{Class} : {Method}, LocateEndPointDTO is null.", nameof(LocateProviderDTO), nameof(Initialize));
                return false;
            }

            if (this.endPoint is IServerState serverState)
            {
                // Forwards every endpoint state into this provider's own state subject.
                serverState.ConnectionState.Subscribe (x => connectionState.OnNext (x));
            }

            mapper = new Mapper (new MapperConfiguration (cfg =>
                                                                       {
                                                                           cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                                                                           cfg.CreateMap<LocateDetailsDTO, LocateDetails>();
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
                // A key never passed to GetData does nothing.
                if (subscriberCounter.TryGetValue (key: queryKey, value: out int subscriberCount))
                {
                    _logger.Debug ("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                    // subscriberCount is the value before the decrement: with 2 callers, the first
                    // call stores 1 and keeps the cache, the second reads 1, stores 0 and tears
                    // down.
                    subscriberCounter.AddOrUpdate (queryKey, subscriberCount - 1);
                    _logger.Info ("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                    _logger.Debug ("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey, subscriberCount);
                    // Teardown runs when the count read was 1 or less, including a repeated
                    // UnSubscribe after the count reached 0.
                    if (subscriberCount <= 1)
                    {
                        var request = mapper.Map<QueryRequestDTO>(requestInfo);
                       
                        // The same mapped request is sent again; the observable it returns is not
                        // subscribed here.
                        endPoint.Send (request);

                        if (query.ContainsKey(queryKey))
                        {
                            //Disposable objects associated with a query are disposed of here to clean up resources and prevent memory leaks.
                            _logger.Debug ("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            query[queryKey]?.Dispose();
                            _logger.Info ("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            _logger.Debug ("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            query.Remove(queryKey);
                            _logger.Info ("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                        }

                        if (queryDisposable.ContainsKey(queryKey))
                        {
                            _logger.Debug ("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            // Disposing the composite disposes every subject and Scan subscription
                            // that GetData added for this key, so no further updates reach a
                            // cache.
                            queryDisposable [queryKey]?.Dispose();
                            _logger.Info ("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            _logger.Debug ("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                            // The counter entry is left in place, so a later GetData continues
                            // from the stored value.
                            queryDisposable.Remove (queryKey);
                            _logger.Info ("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof (LocateProviderDTO), nameof(UnSubscribe), queryKey);
                        }
                    }
                }
            }
        }
    }
}
