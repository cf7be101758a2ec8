/*
 * Keeps one live cache of PositionTrail objects per query key in an ExpandoObject request, shared
 * by every caller asking for that key. Initialize must run first to bind the endpoint and mirror
 * its connection state. GetData counts the caller under a lock and, for a new key, builds the
 * cache over a Subject. It then sends the request and folds each reply into a ChangeAwareCache on
 * one event-loop thread, feeding the captured changes to that Subject. UnSubscribe lowers the
 * count and, when the last caller leaves, sends the request again and disposes the cache, the
 * Subject and the stream subscription.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using Client.LibBO.Transactional;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using DynamicData;
using DynamicData.Binding;

namespace Client.Providers.DataProviders
{
    public class PositionTrailsProvider : IStreamableDataProvider
    {
        #region --- Private Data Members ---

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// One dedicated thread runs the Scan callback for every query of this instance, so each
        /// ChangeAwareCache is touched from that thread only, outside the lock.
        /// </summary>
        readonly EventLoopScheduler scheduler = new();

        /// <summary>
        /// Null until Initialize, so GetData or UnSubscribe called earlier fails at endPoint.Send.
        /// </summary>
        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        /// <summary>
        /// Maps a query key to the shared cache handed to callers; this dictionary is also the lock
        /// guarding all three dictionaries.
        /// </summary>
        private Dictionary<string, IObservableCache<PositionTrail, string>> query = [];
        /// <summary>
        /// Key used for inserts and updates; it is trimmed to match the trimmed ID of the mapped
        /// object that deletes use.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID").Trim();
        /// <summary>
        /// Any Int64 casts to EventType, so an unknown value reaches the default branch and changes
        /// nothing.
        /// </summary>
        private Func<ExpandoObject, Int64> eventTypeSelector = exObj => exObj.GetValue<Int64>("EventType");
        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

        //COMMUNICATION REQUEST
        private Func<ExpandoObject, Boolean> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");
        /// <summary>
        /// queryExists checks only that the entry exists; a null value would make the dictionary
        /// lookups throw ArgumentNullException.
        /// </summary>
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

        /// <summary>
        /// Holds GetData calls minus UnSubscribe calls per key; entries are never removed, so after
        /// the last caller leaves a key sits at zero and the next GetData starts at one.
        /// </summary>
        private Dictionary<string, Int32> subscriberCounter = [];
        private Dictionary<string, CompositeDisposable> queryDisposable = [];

        #endregion

        #region --- Public Properties ---

        public string ProviderID => "PositionTrails";

        /// <summary>
        /// Starts as Disconnected; as a BehaviorSubject it gives each new subscriber the latest
        /// state at once.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnected);
        public IObservable<EndPointState> ConnectionState => connectionState;

        #endregion

        #region --- public Methods ---

        /// <summary>
        /// Internal method for any Filter that comes here.
        /// </summary>
        /// <param name="requestInfo"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public object GetData(ExpandoObject requestInfo)
        {
            //CHECK FOR QUERY KEY
            if (!queryExists(requestInfo))
            {
                _logger.Error($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, ProviderID: {ProviderID} - Request must contains query for server.");

                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = querySelector(requestInfo);

            _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, ProviderID: {ProviderID} - Request Query: {reqQuery}.");

            var postChanges = new Subject<ChangeAwareCache<PositionTrail, string>>();

            IObservableCache<PositionTrail, string> observableList;
            CompositeDisposable composite;

            // Counting, lookup and registration happen atomically, so two callers with the same
            // new key cannot both build a cache; Send runs after the lock is released.
            lock (query)
            {
                // SUBSCRIPTION COUNTER
                subscriberCounter.TryGetValue(reqQuery, out int counter);

                _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Subscribing data for {reqQuery}.");

                // counter holds the old value, which is zero for an unknown key: a second caller
                // for key Q reads 1, stores 2, and the log below prints 1.
                subscriberCounter.AddOrUpdate(reqQuery, counter + 1);

                _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Subscribed data for {reqQuery}.");

                _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Subscription count of {reqQuery} is {counter}.");

                // CHECK FOR QUERY - RETURN IF IT IS ALREADY SUBSCRIBED
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Data is already Subscribed for {reqQuery}.");

                    // A repeat caller gets the same instance and no new Send, but its count was
                    // already raised, so it needs its own UnSubscribe.
                    return query[reqQuery];
                }

                // CHECK FOR COMPOSITE DISPOSABLE
                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Composite Data is already Subscribed for {reqQuery}.");

                    queryDisposable.Add(reqQuery, new());
                }

                //CREATE IOBSERVABLECACHE
                observableList = postChanges
                    .Select(state => state.CaptureChanges())
                    .AsObservableCache(true);

                // The cache above is attached to postChanges before Send starts the stream,
                // because a Subject passes on only values sent after a subscriber attaches.
                composite = queryDisposable[reqQuery];
                postChanges.DisposeWith(composite);

                _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Adding {reqQuery} data in Cache.");

                query.Add(reqQuery, observableList);

                _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Added {reqQuery} data in Cache.");
            }

            //QUEUE COMMUNICATION REQUEST
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<PositionTrail, string>(), (cache, latest) =>
                {
                    var eventType = (EventType)eventTypeSelector(latest);
                    var lstEventData = eventDataSelector(latest);

                    // A null EventData changes nothing, yet the unchanged cache is still pushed on
                    // and yields an empty change set.
                    if (lstEventData != null)
                    {
                        switch (eventType)
                        {
                            case EventType.CompleteData:
                            case EventType.ILEvent:
                            case EventType.Update:
                            case EventType.Insert:
                            case EventType.Delete:

                                // foreach casts each element to ExpandoObject; any other element
                                // throws InvalidCastException inside Scan and ends this stream
                                // through the error handler below.
                                foreach (ExpandoObject eventData in lstEventData)
                                {
                                    switch (eventType)
                                    {
                                        case EventType.CompleteData:
                                            var completeData = eventData.ToObject<PositionTrail>();
                                            cache.AddOrUpdate(completeData, keySelector(eventData));
                                            break;
                                        case EventType.ILEvent:
                                            // Runs once per item, so an ILEvent with an empty list
                                            // clears nothing.
                                            cache.Clear();
                                            break;
                                        case EventType.Update:
                                            var updateData = eventData.ToObject<PositionTrail>();
                                            cache.AddOrUpdate(updateData, keySelector(eventData));
                                            break;
                                        case EventType.Insert:
                                            var insertData = eventData.ToObject<PositionTrail>();
                                            cache.AddOrUpdate(insertData, keySelector(eventData));
                                            break;
                                        case EventType.Delete:
                                            var deleteData = eventData.ToObject<PositionTrail>();
                                            // Removes by the mapped object's trimmed ID; an ID not
                                            // in the cache is a no-op.
                                            cache.Remove(deleteData.ID.Trim());
                                            break;
                                    }
                                }
                                break;
                            case EventType.EndOfInitial:
                                _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Data completed for {reqQuery}.");
                                break;
                            default:
                                break;
                        }
                    }
                    // The same ChangeAwareCache is returned every time and passed to postChanges
                    // by Do, where CaptureChanges yields only the changes since the previous
                    // message: an Insert of A and B gives two adds, and a later Delete of A gives
                    // one remove.
                    return cache;
                })
                .Do(state => postChanges.OnNext(state))
                .Subscribe(_ => { }, ex =>
                {
                    _logger.Error(ex, $"{nameof(PositionTrailsProvider)} : {nameof(GetData)}, Stream failed for {reqQuery}.");
                    // The error is forwarded so observers of the cache see it; the key stays
                    // registered until UnSubscribe.
                    postChanges.OnError(ex);
                })
                .DisposeWith(composite);

            // For a new key the cache is returned before any reply arrives and fills as messages
            // come in.
            return observableList;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // The cast throws InvalidCastException unless TResult is a type the returned cache is
            // assignable to.
            return (TResult)GetData(requestInfo);
        }

        public Boolean Initialize(IReadOnlyEndPointManager endPointManager)
        {
            this.endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;

            if (this.endPoint == null)
            {
                _logger.Error($"{nameof(PositionTrailsProvider)} : {nameof(Initialize)}, QueryEndpoint is null.");
                return false;
            }

            // Subscribing the subject itself forwards state values and also the endpoint's
            // completion or error.
            if (this.endPoint is IServerState serverState)
                serverState.ConnectionState
                    .Subscribe(connectionState);

            return true;
        }

        /// <summary>
        /// UnSubscribe to a server
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            //CHECK FOR QUERY KEY
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = querySelector(requestInfo);

            lock (query)
            {
                if (subscriberCounter.TryGetValue(reqQuery, out int counter))
                {
                    _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Unsubscribing the data for {reqQuery}.");
                    // The old count is what is logged and tested below; the stored value is one
                    // less.
                    subscriberCounter.AddOrUpdate(reqQuery, counter - 1);
                    _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Unsubscribed data for {reqQuery}.");

                    _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Subscription count of {reqQuery} is {counter}.");

                    // Only the caller that finds a count of one or less tears down: a count going
                    // from 2 to 1 keeps the cache, and one going from 1 to 0 releases it.
                    if (counter <= 1)
                    {
                        // The request goes to the endpoint once more; the returned value is not
                        // subscribed to here.
                        endPoint.Send(requestInfo);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Disposing the data for {reqQuery} from cache.");

                            // The cache is disposed before removal, so callers still holding it
                            // keep a disposed instance.
                            query[reqQuery]?.Dispose();

                            _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Disposed the data for {reqQuery} from cache.");

                            _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Removing the data for {reqQuery} from cache.");

                            query.Remove(reqQuery);

                            _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Removed the data for {reqQuery} from cache.");
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Disposing the Composite data for {reqQuery}.");

                            // Disposing the composite disposes postChanges and the endpoint
                            // subscription made in GetData.
                            queryDisposable[reqQuery]?.Dispose();

                            _logger.Info($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Disposed the Composite data for {reqQuery}.");

                            _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Removing the Composite data for {reqQuery}.");

                            queryDisposable.Remove(reqQuery);

                            _logger.Debug($"{nameof(PositionTrailsProvider)} : {nameof(UnSubscribe)}, Removed the Composite data for {reqQuery}.");
                        }
                    }
                }
            }
        }
        #endregion

        #region --- private Methods ---

        #endregion
    }
}
