/*
 * Keeps one live cache of positions per query key for requests given as ExpandoObject, shared by
 * all callers of that key and reference-counted. GetData reads QueryKey from the request, raises
 * its count and, for a new key, sends the request itself to the endpoint. Each ExpandoObject event
 * from the server carries an EventType number and EventData, which a Scan step on one event-loop
 * thread applies to a ChangeAwareCache; the captured changes feed the returned cache. UnSubscribe
 * lowers the count and, on the last caller, sends the request again and disposes the key's cache
 * and its disposables. Initialize must succeed before either method is used.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System.Dynamic;

namespace Client.Providers.DataProviders
{
    public class PositionsProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        /// <summary>
        /// Set by Initialize from the endpoint named QueryEndPoint; requests and events pass
        /// through as untyped ExpandoObject values.
        /// </summary>
        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// Shared by all keys, so the events of every query are applied one at a time.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Cache per key returned to callers. Locking on this dictionary guards it,
        /// subscriberCounter and queryDisposable.
        /// </summary>
        private Dictionary<string, IObservableCache<Position, string>> query = new();

        /// <summary>
        /// Gives the cache key of a position from its ID field; it is used for both upserts and
        /// removals.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = (exObj) => exObj.GetValue<string>("ID");
        /// <summary>
        /// EventType is read as a long, which the switch in GetData compares with the numbers 1 to
        /// 5.
        /// </summary>
        private Func<ExpandoObject, long> eventTypeSelector = (exObj) => exObj.GetValue<long>("EventType");
        /// <summary>
        /// Reads EventData as a sequence. For a snapshot it holds many records; for the other
        /// events the same value is cast to a single ExpandoObject.
        /// </summary>
        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = (exObj) => exObj.GetValue<IEnumerable<object>>("EventData");
        /// <summary>
        /// Used by GetData and UnSubscribe to reject requests that have no QueryKey field.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = (exObj) => exObj.ExistsValue("QueryKey");
        private Func<ExpandoObject, string> querySelector = (exObj) => exObj.GetValue<string>("QueryKey");

        /// <summary>
        /// Live caller count per key; an entry remains after it reaches zero.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new();
        /// <summary>
        /// Per key, owns the change subject and the endpoint subscription so that both end
        /// together.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new();

        /// <summary>
        /// Holds Disconnect until the endpoint reports otherwise; new subscribers get the latest
        /// state at once.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnect);

        public string ProviderID => "Positions";
        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(PositionsProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(PositionsProvider), nameof(GetData), ProviderID, reqQuery);

            var postChanges = new Subject<ChangeAwareCache<Position, string>>();
            IObservableCache<Position, string> dataObservable;
            CompositeDisposable disposables;

            lock (query)
            {
                // For an unknown key subCount is 0, so the stored count becomes 1 and this call
                // goes on to create the cache. A second caller finds 1, stores 2 and gets the same
                // cache.
                subscriberCounter.TryGetValue(reqQuery, out var subCount);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(PositionsProvider), nameof(GetData), reqQuery);

                subscriberCounter.AddOrUpdate(reqQuery, subCount + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(PositionsProvider), nameof(GetData), reqQuery);

                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(PositionsProvider), nameof(GetData), reqQuery, subCount);

                // if the data is already subscribed - return it
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(PositionsProvider), nameof(GetData), reqQuery);
                    // The shared cache is returned without another server request, and it may not
                    // hold data yet.
                    return query[reqQuery];
                }

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(PositionsProvider), nameof(GetData), reqQuery);
                    // The CompositeDisposable is kept apart from the cache so UnSubscribe can end
                    // both the subject and the server stream.
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each Scan step pushes the whole ChangeAwareCache, and CaptureChanges reduces it
                // to the changes since the previous step, which AsObservableCache applies.
                dataObservable =
                     postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(PositionsProvider), nameof(GetData), reqQuery);
                // The key is registered before sending, so a concurrent GetData for it returns
                // this cache instead of sending again.
                query.Add(reqQuery, dataObservable);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(PositionsProvider), nameof(GetData), reqQuery);
            }

            // The request object is sent unchanged. Events move to the scheduler before Scan, so
            // state updates never overlap.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Position, string>(), (state, newData) =>
                {
                    // A single ChangeAwareCache, made once for this call, accumulates every event
                    // of the key. Example: a snapshot with positions X and Y, then event 5 for X,
                    // leaves Y, and the last step captures one removal.
                    var eventType = eventTypeSelector(newData);
                   // dynamic lets the same value be iterated for a snapshot or cast to one
                   // ExpandoObject for the other events.
                   dynamic eventData = eventDataSelector(newData);

                    switch (eventType)
                    {
                        case 1: // snapshot
                            // A snapshot replaces everything, so the cache is cleared even when
                            // EventData is null, which leaves it empty.
                            state.Clear();
                            if (eventData != null)
                            {
                                foreach (var _item in eventData)
                                {
                                    // Each item must be an ExpandoObject, or the cast throws and
                                    // ends the stream with a logged error.
                                    state.AddOrUpdate((ExpandoObject)_item, keySelector);
                                }
                            }
                            break;
                        // Codes 2, 3 and 4 all upsert by ID, so an add for an ID that already
                        // exists replaces that position.
                        case 2: // add a new object
                            state.AddOrUpdate((ExpandoObject)eventData, keySelector);
                            break;
                        case 3: // update the object
                            state.AddOrUpdate((ExpandoObject)eventData, keySelector);
                            break;
                        case 4: // update the object
                            state.AddOrUpdate((ExpandoObject)eventData, keySelector);
                            break;
                        case 5: // remove the object
                            // Removal uses only the key taken from the event's ID field.
                            state.RemoveKey((ExpandoObject)eventData, keySelector);
                            break;
                        default:
                            // An unknown code throws inside Scan, which ends this key's stream.
                            // The Subscribe below logs the error, and the cache stays registered
                            // for the key.
                            throw new InvalidOperationException("Not a valid Event Type.");
                    }

                    return state;
                })
                .Do(state => postChanges.OnNext(state))
                .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Data stream for {reqQuery} ended with an error.", nameof(PositionsProvider), nameof(GetData), reqQuery))
                .DisposeWith(disposables);

            // The caller gets the cache at once; it fills as events are applied.
            return dataObservable;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // The object result is cast straight to TResult, which must be compatible with
            // IObservableCache<Position, string>.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Only an endpoint of type ICommunicationEndPoint<ExpandoObject, ExpandoObject> is
            // accepted; anything else makes the cast null, and the method returns false.
            endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;

            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, QueryEndpoint is null.", nameof(PositionsProvider), nameof(Initialize));
                return false;
            }

            if (endPoint is IServerState serverState)
                serverState.ConnectionState.Subscribe(connectionState);

            return true;
        }

        /// <summary>
        /// Unsubscribe the data from server and managing cached data
        /// </summary>
        /// <param name="requestInfo">Request object</param>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);

            lock (query)
            {
                // A key never passed to GetData has no counter, and the call does nothing.
                if (subscriberCounter.TryGetValue(reqQuery, out var subCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);

                    // The count is lowered even when teardown follows, and subCount keeps the
                    // value before the decrement for the log and the check.
                    subscriberCounter.AddOrUpdate(reqQuery, subCount - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);

                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery, subCount);

                    // The server is told and the key's state discarded only when the old count is
                    // 1 or less, meaning this was the last caller.
                    if (subCount <= 1)
                    {
                        // send unsubscribe request to server
                        endPoint.Send(requestInfo);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                            // Disposing the cache completes it for its subscribers. Removing the
                            // key lets a later GetData start a new subscription.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);

                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                            // This disposes the change subject and the server subscription for the
                            // key, so Scan stops receiving events.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);

                            _logger.Debug("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(PositionsProvider), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
