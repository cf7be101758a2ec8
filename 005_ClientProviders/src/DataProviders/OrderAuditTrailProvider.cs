/*
 * Serves audit-trail records for a query as a live DynamicData cache shared by all callers of the
 * same query key, with requests and server events carried as ExpandoObjects. GetData reads
 * QueryKey from the request, counts the subscriber and returns an existing cache. Otherwise it
 * builds a cache fed by a Subject, sends the request unchanged to the endpoint and folds each
 * event of type 0 into a ChangeAwareCache keyed by the event's ID. UnSubscribe lowers the count
 * and, at the last subscriber, sends the request again and disposes the cache and the stream.
 * Initialize must succeed first, since it sets the endpoint.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class OrderAuditTrailProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        #region Private Member(s)
        private readonly Logger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One thread shared by all queries, so the Scan step of every stream handles one event at
        /// a time.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Also the lock object that guards this dictionary together with the count and disposable
        /// dictionaries.
        /// </summary>
        private Dictionary<string, IObservableCache<AuditTrail, string>> query = new Dictionary<string, IObservableCache<AuditTrail, string>>();
        /// <summary>
        /// Reads the record key from the raw event's "ID" member; the cache key comes from this
        /// member and not from the converted AuditTrail.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = (exObj) => exObj.GetValue<string>("ID");
        /// <summary>
        /// Only event type 0 is applied, as an add or update; every other type is logged and
        /// dropped.
        /// </summary>
        private Func<ExpandoObject, long> eventTypeSelector = (exObj) => exObj.GetValue<long>("EventType");
        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = (exObj) => exObj.GetValue<IEnumerable<object>>("EventData");
        /// <summary>
        /// Checks only that the request has a QueryKey member; GetData and UnSubscribe throw
        /// InvalidOperationException without it.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = (exObj) => exObj.AsIDictionary().ContainsKey("QueryKey");
        private Func<ExpandoObject, string> querySelector = (exObj) => exObj.GetValue<string>("QueryKey");
        /// <summary>
        /// Counts GetData calls per key that are not yet matched by an UnSubscribe; the entry stays
        /// at 0 after the last UnSubscribe.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per key, holds the feeding Subject and the endpoint subscription, so one Dispose ends
        /// both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        /// <summary>
        /// Reports left until Initialize links it to an endpoint that implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.left);
        #endregion

        #region Public Properties

        public string ProviderID => "OrderAuditTrail";
        #endregion

        #region Communication Endpoints
        /// <summary>
        /// Null until Initialize finds "QueryEndPoint"; GetData and UnSubscribe need it set.
        /// </summary>
        ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint = null;
        #endregion
        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Returns an IObservableCache&lt;AuditTrail, string&gt; typed as object; repeated calls
        /// with the same QueryKey return the same instance while it is cached.
        /// </summary>
        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OrderAuditTrailProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), ProviderID, reqQuery);

            var postChanges = new Subject<ChangeAwareCache<AuditTrail, string>>();
            IObservableCache<AuditTrail, string> sharedObservableCache;
            CompositeDisposable disposables;

            //Lock in multithread.
            lock (query)
            {
                // A missing key gives 0, so the first caller stores 1; the count logged below is
                // the value before the increment.
                _ = subscriberCounter.TryGetValue(reqQuery, out int count);

                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, count + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery, count);
                //If Observable already in cache then return cached Observable.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
                    // Later calls for a cached key, such as a second caller that raises the count
                    // from 1 to 2, share the running stream and send nothing.
                    return query[reqQuery];
                }
                else if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each Subject value yields only the changes captured since the previous one, and
                // these are applied to a cache that AsObservableCache(true) locks for concurrent
                // readers.
                sharedObservableCache = postChanges.Select(state => state.CaptureChanges()).AsObservableCache(true);

                // Registered so that UnSubscribe can dispose the Subject together with the
                // endpoint subscription added below.
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];
                //else add new observable of query in cache.
                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);

                // Stored before the request is sent and while the lock is still held, so a
                // concurrent GetData for the same key reuses this cache.
                query.Add(reqQuery, sharedObservableCache);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
            }

            // The request goes to the server as given, QueryKey included; Scan carries one
            // ChangeAwareCache through every event of this stream, so each emission holds only the
            // latest event's change.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<AuditTrail, string>(),
                    (state, eData) =>
                    {
                        var eventType = eventTypeSelector.Invoke(eData);
                        // Turns the raw event into an AuditTrail through a string form, using the
                        // ToExpando, EventString and ConvertToObject extensions.
                        var eventString = eData.ToExpando().EventString();
                        var eventObject = eventString.ConvertToObject<AuditTrail>();

                        _logger.Info("{Class} : {Method}, Received event {EventData} from server for query {reqQuery}", nameof(OrderAuditTrailProvider), nameof(GetData), eventObject, reqQuery);

                        var key = keySelector(eData);
                        // Example: an event with EventType 0 and ID "A1" adds or replaces the
                        // record under "A1"; an event with EventType 3 is logged and leaves the
                        // state unchanged, so that emission carries no change.
                        switch (eventType)
                        {
                            case 0:  //Added or Updated
                                        // The Scan() Operator accumulates the IObservableCache's sourceList i.e. state object with each individual ExpandoObject.
                                state.AddOrUpdate(eventObject, key);

                                _logger.Info("{Class} : {Method}, Added {EventData} to Cache", nameof(OrderAuditTrailProvider), nameof(GetData), eventObject);
                                break;
                            default:
                                _logger.Info("{Class} : {Method}, Invalid Event type received from server. Entry {EventData} is dropped", nameof(OrderAuditTrailProvider), nameof(GetData), eventObject);
                                break;
                        }
                        eventObject = null;

                        return state;
                    }).Do(postChanges.OnNext)
                    .Subscribe(_ => { }, ex =>
                    {
                        // Errors from the endpoint or from Scan are logged and passed to the
                        // Subject, so observers of the cache receive them; completion is not
                        // forwarded.
                        _logger.Error(ex, "{Class} : {Method}, Stream error for query {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(GetData), reqQuery);
                        postChanges.OnError(ex);
                    }).DisposeWith(disposables);

            // Return observableCache, the caller could watch it and apply various rx operators e.g. filtering.
            return sharedObservableCache;
        }

        /// <summary>
        /// Casts the object result, so TResult must be a type the returned cache converts to,
        /// otherwise InvalidCastException is thrown.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo) => (TResult)GetData(requestInfo);

        /// <summary>
        /// Returns false when "QueryEndPoint" is missing or is not an
        /// ICommunicationEndPoint&lt;ExpandoObject, ExpandoObject&gt;; no mapper is set up, since
        /// requests are sent as given.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, QueryEndpoint is null.", nameof(OrderAuditTrailProvider), nameof(Initialize));
                return false;
            }
            //Check Query Endpoint implement Server State.
            if (endPoint is IServerState serverState)
            {
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            }

            return true;
        }

        /// <summary>
        /// Throws when QueryKey is missing, and does nothing for a key that was never counted.
        /// </summary>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);

            //Lock in multithread.
            lock (query)
            {
                bool status = subscriberCounter.TryGetValue(reqQuery, out int count);

                //If subscriber count is zero then dispose cached data.
                if (status)
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                    // Example: two callers give a count of 2, which is stored as 1, and teardown
                    // is skipped; the next call reads 1, stores 0 and tears down.
                    subscriberCounter.AddOrUpdate(reqQuery, count - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery, count);

                    if (count <= 1)
                    {
                        // Sends the same request to the endpoint again before the local teardown.
                        endPoint.Send(requestInfo);
                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            // Disposes the shared cache that callers received, then removes it so
                            // the next GetData builds a new cache and sends a new request.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            // Disposes the Subject and the endpoint subscription, so no further
                            // events for this key are folded.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(OrderAuditTrailProvider), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
