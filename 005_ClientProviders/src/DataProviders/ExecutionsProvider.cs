/*
 * Serves live, keyed collections of Execution records for each query key, fed by a server stream
 * on an endpoint that exchanges ExpandoObject messages. Initialize must succeed before GetData or
 * UnSubscribe, since both use the endpoint it resolves. GetData counts callers per QueryKey under
 * a lock on the query dictionary. Only the first caller for a key creates the cache and sends the
 * request; later callers get the same cache. Each incoming message is converted to an Execution
 * and folded into the cache under its ID member. UnSubscribe lowers the count and, for the last
 * caller, resends the request and disposes everything held for the key.
 */
using Client.Communication;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using System.Collections.Concurrent;
using DynamicData;
using Client.Providers.Interfaces;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;

namespace Client.Providers.DataProviders
{
    public class ExecutionsProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One event-loop thread per instance handles stream messages one at a time, so each Scan
        /// accumulator is only touched by that thread.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Reads the ID member of an incoming message. The cache key is taken from the raw message,
        /// not from the converted Execution.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = expObj => expObj.GetValue<string>("ID");
                        
        private Func<ExpandoObject, long> eventTypeSelector = expObj => expObj.GetValue<long>("EventType");

        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = expObj => expObj.GetValue<IEnumerable<object>>("EventData");

        /// <summary>
        /// Checks only that a QueryKey member exists, not that its value is non-empty.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = req => req.AsIDictionary().ContainsKey("QueryKey");

        private Func<ExpandoObject, string> querySelector = req => req.GetValue<string>("QueryKey");

        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        /// <summary>
        /// Holds the live cache for each query key and is the lock object for all three
        /// dictionaries; a present key means a stream is already open.
        /// </summary>
        private Dictionary<string, IObservableCache<Execution, string>> query = new Dictionary<string, IObservableCache<Execution, string>>();

        /// <summary>
        /// Counts outstanding GetData calls per key. A key is torn down only when UnSubscribe finds
        /// a count of 1 or less.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Per-key composite that owns the subject and the stream subscription.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Starts Offline and replays the latest state to new subscribers; it is fed only when the
        /// endpoint implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Offline);

        public string ProviderID => "Executions";
        
        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Returns the shared IObservableCache of Execution for the request's QueryKey. It throws
        /// InvalidOperationException when the request has no QueryKey member.
        /// </summary>
        public object GetData(ExpandoObject requestInfo)
        {   
            if (!queryExists(requestInfo)) 
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(ExecutionsProvider),nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            // Not checking for ID type of query is check or not helping in future expansion.
            string reqQuery = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: ProviderID - Request Query: {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery);

            // Kept only if this call is the first for the key; otherwise it is dropped unused.
            var postChanges = new Subject<ChangeAwareCache<Execution, string>>();
            IObservableCache<Execution, string> returnObject;
            CompositeDisposable disposables;
            
            lock (query)
            {
                // A missing key gives 0, so the first caller stores 1 and the second stores 2.
                subscriberCounter.TryGetValue(reqQuery, out int subscriber);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, subscriber + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery, subscriber);

                // The existing cache is shared, and no second request goes to the server.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery);
                    return query[reqQuery];
                }

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }
                              
                // CaptureChanges hands on only the changes made since the previous capture, which
                // the observable cache applies incrementally.
                returnObject = postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                // Kept so the stream subscription can be registered with the key's composite
                // outside the lock.
                disposables = queryDisposable[reqQuery];

                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(ExecutionsProvider), nameof(GetData), reqQuery); 
                query.Add(reqQuery, returnObject);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(ExecutionsProvider), nameof(GetData), reqQuery); 
            }

            // Sends the query detail to the server for opening up stream of execution data.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Execution, string>(), (state, exObj) =>
                {
                    // The same accumulator is reused for every message. ToObject builds an
                    // Execution from the message members, and AddOrUpdate inserts or replaces it
                    // under the message ID. For example, messages with IDs A, B and A yield two
                    // entries, with A holding the later values.
                    state.AddOrUpdate(exObj.ToObject<Execution>(), keySelector(exObj));
                    return state;
                })
                .Do(state => postChanges.OnNext(state))                
                .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Stream error for {reqQuery}.", nameof(ExecutionsProvider), nameof(GetData), reqQuery))
                .DisposeWith(disposables);
            
            // Returned before any data arrives. A stream error is only logged, after which the
            // cache keeps its last contents.
            return returnObject;
        }

        /// <summary>
        /// Casts the shared cache, so TResult must be a type that the
        /// IObservableCache&lt;Execution, string&gt; instance can be cast to; otherwise
        /// InvalidCastException is thrown.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        /// <summary>
        /// Returns false when the manager has no QueryEndPoint, or when that endpoint does not
        /// exchange ExpandoObject in both directions.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Gets endpoint required for provider from EndPointManager
            endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
            
            if (null == endPoint) {
                _logger.Error("{Class} : {Method}, QueryEndpoint is null.",nameof(ExecutionsProvider), nameof(Initialize));
                return false;
            }
            // The subject itself is subscribed as the observer, so completion and errors of the
            // server state reach connectionState as well as its values.
            if (endPoint is IServerState serverState)
                serverState.ConnectionState.Subscribe(connectionState);
            
            return true;
        }

        /// <summary>
        /// Releases one GetData call for the request's QueryKey. Unknown keys are ignored, and a
        /// request without a QueryKey member throws.
        /// </summary>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo)) {
                throw new InvalidOperationException("Request must contains query for server.");
            }
            // Not checking for ID type of query is check or not helping in future expansion.
            string reqQuery = querySelector(requestInfo);

            lock (query)
            {
                if (subscriberCounter.TryGetValue(reqQuery, out int subscriber))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                    // subscriber is the count before the decrement. With 2 callers, the stored
                    // count becomes 1 and the key stays open.
                    subscriberCounter.AddOrUpdate(reqQuery, subscriber - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery, subscriber);

                    // The old count is checked, so this branch runs for the last subscriber.
                    if (subscriber <= 1)
                    {
                        // The original request object is sent to the endpoint again before the
                        // key's resources are released.
                        subscriberCounter.Remove(reqQuery);
                        endPoint.Send(requestInfo);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            // Disposing ends the cache for every caller still holding it.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            // Disposes the subject and the stream subscription. A later GetData
                            // for the key then starts a fresh cache and stream.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}", nameof(ExecutionsProvider), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
