/*
 * Serves audit-trail records for a query as a live DynamicData cache, keyed by record ID and
 * shared by every caller that asks for the same query key. GetData counts a subscriber and returns
 * the existing cache if there is one. Otherwise it builds a cache fed by a Subject, maps the
 * request with AutoMapper, sends it to the endpoint and folds each reply into a ChangeAwareCache
 * whose captured changes are pushed to the Subject. UnSubscribe lowers the count and, when the
 * last subscriber leaves, tears down the cache and the stream. Initialize must run and succeed
 * first, because it sets the endpoint and the mapper that both methods use.
 */
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AutoMapper;

namespace Client.Providers.DataProviders
{
    public class OrderAuditTrailDTO : IStreamableDataProvider<QueryDetail>
    {
        #region Private Member(s)
        private readonly Logger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One dedicated thread shared by all queries, so the Scan step of every stream handles one
        /// reply at a time.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Holds the shared cache for each query key; it is also the lock object that guards this
        /// dictionary and the two below.
        /// </summary>
        private Dictionary<string, IObservableCache<AuditTrail, string>> query = new Dictionary<string, IObservableCache<AuditTrail, string>>();
        /// <summary>
        /// Number of GetData calls not yet matched by an UnSubscribe, per query key.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per query key, holds the feeding Subject and the endpoint subscription, so one Dispose
        /// ends both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        /// <summary>
        /// Reports left until Initialize links it to an endpoint that implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.left);
        #endregion


        #region Public Properties

        public string ProviderID => "OrderAuditTrailDTO";

        /// <summary>
        /// Static, so every instance shares it and each Initialize call replaces it; it is null
        /// until the first successful Initialize.
        /// </summary>
        private static Mapper mapper { get; set; }
        #endregion

        #region Communication Endpoints
        /// <summary>
        /// Set by Initialize, so GetData and UnSubscribe need a successful Initialize before they
        /// are called.
        /// </summary>
        ICommunicationEndPoint<QueryRequestDTO, Communication.DTOs.Data> endPoint = null;
        #endregion

        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Throws InvalidOperationException when QueryKey is null or empty; otherwise returns an
        /// IObservableCache&lt;AuditTrail, string&gt;, the same instance for repeated calls with a
        /// key that is still cached.
        /// </summary>
        public object GetData(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, {ProviderID} - Request must contains query for server.", nameof(OrderAuditTrailDTO), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = requestInfo.QueryKey;
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), ProviderID, reqQuery);

            var postChanges = new Subject<ChangeAwareCache<AuditTrail, string>>();
            IObservableCache<AuditTrail, string> sharedObservableCache;
            CompositeDisposable composite;

            //Lock in multithread.
            lock (query)
            {
                // A missing key leaves count at 0, so the first caller stores 1; the count logged
                // below is the value before the increment.
                _ = subscriberCounter.TryGetValue(reqQuery, out int count);

                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, count + 1);
                _logger.Info("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery, count);
                //If Observable already in cache then return cached Observable.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                    // A repeat request, such as a second GetData for key "Q" that raises the count
                    // from 1 to 2, reuses the running stream and sends nothing to the server.
                    return query[reqQuery];
                }
                else if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each Subject value becomes the changes captured since the previous value, and
                // AsObservableCache(true) applies them to a locked cache that callers observe.
                sharedObservableCache = postChanges.Select(state => state.CaptureChanges()).AsObservableCache(true);

                composite = queryDisposable[reqQuery];
                // Registered so that UnSubscribe can dispose the Subject together with the
                // endpoint subscription added below.
                postChanges.DisposeWith(composite);
                //else add new observable of query in cache.
                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);

                // Stored before the request is sent and while the lock is still held, so a
                // concurrent GetData for the same key reuses this cache instead of starting a
                // second request.
                query.Add(reqQuery, sharedObservableCache);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
            }

            // Runs outside the lock and uses the QueryDetail to QueryRequestDTO map created in
            // Initialize.
            var mappedRequest = mapper.Map<QueryRequestDTO>(requestInfo);

            // Scan carries one ChangeAwareCache through every reply of this request and passes the
            // same instance on, so CaptureChanges sees only what the latest reply changed. Errors
            // and completion also go to the Subject, and stream errors are logged here rather than
            // thrown.
            endPoint.Send(mappedRequest)
            .ObserveOn(scheduler)
            .Scan(new ChangeAwareCache<AuditTrail, string>(),
                (state, ExpandoData) =>
                {
                    // Records are keyed by ID, so a record that arrives again with an ID already
                    // held replaces the earlier one.
                    mapper.Map<List<AuditTrail>>(ExpandoData.EventData?.Value).ForEach(trail => state.AddOrUpdate(trail, trail.ID));
                    return state;
                })
            .Do(postChanges.OnNext, postChanges.OnError, postChanges.OnCompleted)
            .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Streaming failed for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery))
            .DisposeWith(composite);

            //return observableCache, the caller could watch it and apply various rx operators e.g. filtering
            return sharedObservableCache;
        }

        /// <summary>
        /// Casts the object result, so TResult must be a type the returned cache converts to,
        /// otherwise InvalidCastException is thrown.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo) => (TResult)GetData(requestInfo);

        /// <summary>
        /// Returns false and leaves the mapper unset when "QueryEndPointDTO" is missing or is not
        /// an ICommunicationEndPoint&lt;QueryRequestDTO, Data&gt;.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Communication.DTOs.Data>;
            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, QueryEndPointDTO is null.", nameof(OrderAuditTrailDTO), nameof(GetData));
                return false;
            }
            //Check Query Endpoint implement Server State.
            if (endPoint is IServerState serverState)
            {
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            }
            // The request map is used by both GetData and UnSubscribe; the audit-trail map
            // converts server DTOs into AuditTrail records.
            mapper = new Mapper(new MapperConfiguration(cfg =>
            {
                _ = cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                _ = cfg.CreateMap<Communication.DTOs.AuditTrailDTO, AuditTrail>();
            }));
            return true;

        }

        /// <summary>
        /// Throws when QueryKey is null or empty, and does nothing for a key that has no count
        /// entry.
        /// </summary>
        public void UnSubscribe(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = requestInfo.QueryKey;
            //Lock in multithread.
            lock (query)
            {
                var status = subscriberCounter.TryGetValue(reqQuery, out int count);

                //If subscriber count is zero then dispose cached data.
                if (status)
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                    // Example: two subscribers give a count of 2, the stored count becomes 1 and
                    // teardown is skipped; the next call reads 1 and tears everything down.
                    subscriberCounter.AddOrUpdate(reqQuery, count - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery, count);

                    if (count <= 1)
                    {
                        // Removing the entry lets the next GetData start again from a count of 0.
                        subscriberCounter.Remove(reqQuery);
                        var mappedRequest = mapper.Map<QueryRequestDTO>(requestInfo);
                        // Sends the mapped request to the endpoint again before the local
                        // teardown.
                        endPoint.Send(mappedRequest);
                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            // Disposes the shared cache that callers received, then removes it so
                            // the next GetData builds a new cache and sends a new request.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                        }
                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            // Disposes the Subject and the endpoint subscription, so no further
                            // replies for this key are folded.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(OrderAuditTrailDTO), nameof(GetData), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
