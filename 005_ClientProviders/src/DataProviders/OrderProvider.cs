/*
 * Serves order streams for requests given as ExpandoObjects, and all callers of GetData for a
 * QueryKey share one live cache. Initialize resolves the query end point and relays its connection
 * state. GetData and UnSubscribe then pass the raw ExpandoObject to it without conversion. A
 * caller that finds no cache for its key sends the request and folds each reply's event data into
 * a change-aware cache on one scheduler thread; later callers get the existing cache. UnSubscribe
 * counts callers down and tears the cache and its subscriptions down at the last one, and a reply
 * with event type 9 forces that teardown from within the stream. The counter, cache and disposable
 * dictionaries are touched only under a lock on query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Dynamic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.LibBO.Transactional;
using DynamicData;
using 
    Client.Global.Extensions;
using Client.Providers.Interfaces;
using Client.Communication.Interfaces;
using Client.Communication;
using NLog;

namespace Client.Providers.DataProviders
{
    public partial class OrderProvider : IStreamableDataProvider
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        public string ProviderID => "Orders";

        /// <summary>
        /// Set only by a successful Initialize; GetData and UnSubscribe use it without a null
        /// check.
        /// </summary>
        private ICommunicationEndPoint<ExpandoObject, ExpandoObject>? endPoint;
        /// <summary>
        /// Single thread that runs every reply's fold, including the type 9 teardown, one message
        /// at a time.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        private Dictionary<string, IObservableCache<Order, string>> query = new Dictionary<string, IObservableCache<Order, string>>();

        /// <summary>
        /// Reads fields of a reply by name through GetValue; eventDataSelector yields the reply's
        /// raw order items.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>(nameof(Order.ID));
        private Func<ExpandoObject, long> eventTypeSelector = exObj => exObj.GetValue<long>("EventType");
        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

        /// <summary>
        /// Checks only that a QueryKey member exists, so a request whose QueryKey is null or empty
        /// still passes.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

        /// <summary>
        /// Per-key caller count; the entry is removed at teardown, so a later GetData starts again
        /// from 1.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Holds, per key, the Subject that feeds the cache and the reply subscription, both
        /// disposed together at teardown.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Starts at Off and replays the latest state to new subscribers.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Off);

        public IObservable<EndPointState> ConnectionState => connectionState;


        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OrderProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var querykey = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OrderProvider), nameof(GetData), ProviderID, querykey);
            var postChanges = new Subject<ChangeAwareCache<Order, string>>();
            IObservableCache<Order, string> result;
            CompositeDisposable disposables;
            lock (query)
            {
                // A missing key reads as 0, so the first caller stores 1; the Debug line logs the
                // old value, 0 for that caller.
                subscriberCounter.TryGetValue(querykey, out var subscriberCount);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                subscriberCounter.AddOrUpdate(querykey, subscriberCount + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderProvider), nameof(GetData), querykey, subscriberCount);
                // Later callers share the existing cache and send nothing.
                if (query.ContainsKey(querykey))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                    return query[querykey];
                }
                if (!queryDisposable.ContainsKey(querykey))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                    queryDisposable.Add(querykey, new CompositeDisposable());
                }
                // CaptureChanges turns each pushed ChangeAwareCache into the changes made since
                // the last push, and AsObservableCache exposes them as the cache returned to every
                // caller of this key.
                result =
                    postChanges.Select(state => state.CaptureChanges())
                              .AsObservableCache();
                postChanges.DisposeWith(queryDisposable[querykey]);
                disposables = queryDisposable[querykey];
                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(OrderProvider), nameof(GetData), querykey);
                query.Add(querykey, result);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(OrderProvider), nameof(GetData), querykey);
            }
            // The request goes out after the lock is released; its subscription joins the key's
            // CompositeDisposable so teardown ends it.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Order, string>(), (state, exObj) =>
                {
                    // The seeded ChangeAwareCache lives for the whole request and is mutated by
                    // every reply on the scheduler thread.
                    var eventType = eventTypeSelector(exObj);
                    _logger.Debug("{Class} : {Method}, Received data message for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                    // Event type 9 ends the query for every subscriber through UnSubscribe on the
                    // scheduler thread, and the cache is torn down.
                    if (eventType == 9) // Either all requests for query are closed or query is closed from server hence need to close.
                    {
                        _logger.Debug("{Class} : {Method}, Closed request for query {reqQuery}, Unsubscribin the data.", nameof(OrderProvider), nameof(GetData), querykey);
                        // The lock is reentrant for this thread, so UnSubscribe can take it again.
                        // Setting the count to 1 makes its decrement reach zero whatever the
                        // caller count was; three callers still collapse into one teardown. A key
                        // already removed is left alone.
                        lock (query)
                        {
                            if (subscriberCounter.ContainsKey(querykey))
                                subscriberCounter[querykey] = 1;
                            UnSubscribe(requestInfo);
                        }
                        _logger.Info("{Class} : {Method}, Closed request for query {reqQuery}, Unsubscribed the data.", nameof(OrderProvider), nameof(GetData), querykey);
                        // Returned unchanged, so this message adds no order changes.
                        return state;
                    }
                    // Each event-data item is converted to an Order, null results are dropped, and
                    // EditDiff applies the list against the cache contents using orderSLAComparer.
                    state.EditDiff(eventDataSelector(exObj)
                                    .Select(eventData => eventData.ConvertJTokenToObject<Order>())
                                    .WhereNotNull(), orderSLAComparer);
                    _logger.Info("{Class} : {Method}, Received data message for {reqQuery}.", nameof(OrderProvider), nameof(GetData), querykey);
                    return state;
                }).Do(state => postChanges.OnNext(state))
                .Subscribe()
                .DisposeWith(disposables);
            return result;
        }

        /// <summary>
        /// Casts the shared cache; an incompatible TResult throws InvalidCastException.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Gives false when no end point is registered under that name or its request and
            // response types are not both ExpandoObject.
            endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
            if (endPoint is null)
            {
                _logger.Error("{Class} : {Method}, QueryEndpoint is null.", nameof(OrderProvider), nameof(Initialize));
                return false;
            }
            if (endPoint is IServerState serverState)
            {
                // Relays each end point state to ConnectionState subscribers.
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            }
            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var querykey = querySelector(requestInfo);
            // Also entered from the type 9 path, which already holds this lock on the scheduler
            // thread.
            lock (query)
            {
                // Keys with no counter entry, including those already torn down, are ignored, so
                // extra UnSubscribe calls do nothing.
                if (subscriberCounter.TryGetValue(querykey, out int subscriberCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                    // Teardown runs only on the call that moves the count from 1 to 0, and it
                    // removes the count entry.
                    subscriberCounter.AddOrUpdate(querykey, subscriberCount - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderProvider), nameof(UnSubscribe), querykey, subscriberCount);
                    // With two callers, the first UnSubscribe stores 1 and keeps the cache; the
                    // second reads 1 and runs the teardown below.
                    if (subscriberCount == 1)
                    {
                        subscriberCounter.Remove(querykey);
                        // The original request object is handed to the end point again, and the
                        // returned observable is discarded.
                        _ = endPoint.Send(requestInfo);
                        if (query.ContainsKey(querykey))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            // Disposing the cache and then the CompositeDisposable stops the reply
                            // subscription and the Subject, so no later reply updates the removed
                            // cache.
                            query[querykey]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            query.Remove(querykey);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                        }
                        if (queryDisposable.ContainsKey(querykey))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            queryDisposable[querykey]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                            queryDisposable.Remove(querykey);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(OrderProvider), nameof(UnSubscribe), querykey);
                        }
                    }
                }
            }
        }
    }
}
