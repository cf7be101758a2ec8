/*
 * Streams locate records for a query as a shared DynamicData cache keyed by each record's ID.
 * GetData sends the request object to the locate endpoint and uses Scan to fold every reply into
 * one ChangeAwareCache. Snapshot events add each item of EventData, update events add the reply
 * itself, and other event types change nothing. After each reply, the accumulated changes are
 * captured and pushed through a subject into the observable cache returned to callers. Callers
 * with the same QueryKey share that cache, and a subscriber counter plus a per-query
 * CompositeDisposable, guarded by locking the query dictionary, let UnSubscribe dispose everything
 * when the last caller leaves.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Global.Utilities;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class LocateProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Dedicated single thread on which replies are processed, so updates to one query's change
        /// cache never run concurrently.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        /// <summary>
        /// Shared cache per query; it also serves as the lock for every per-query dictionary.
        /// </summary>
        private Dictionary<string, IObservableCache<ExpandoObject, string>> query = new Dictionary<string, IObservableCache<ExpandoObject, string>>();

        /// <summary>
        /// Every record is keyed by its ID field, so a later record with the same ID replaces the
        /// earlier one.
        /// </summary>
        private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID");

        /// <summary>
        /// EventType is compared against MktEvents values cast to long.
        /// </summary>
        private Func<ExpandoObject, long> EventTypeSelector = exObj => exObj.GetValue<long>("EventType");

        private Func<ExpandoObject, IEnumerable<object>> EventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

        /// <summary>
        /// Only the presence of QueryKey is checked, not its value.
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");

        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

        /// <summary>
        /// Outstanding GetData calls per query; UnSubscribe tears down when the stored count is 1
        /// or less.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Holds the subject and the reply subscription of each query, so disposing it stops that
        /// query's stream.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Starts as Disconnected and replays the latest state to new subscribers; Initialize feeds
        /// it from the endpoint.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);

        public string ProviderID => "Locates";

        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Request must contains query for server.</exception>
        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(LocateProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(LocateProvider), nameof(GetData), ProviderID, reqQuery);
            // The subject carries the whole change cache, and CaptureChanges in the pipeline below
            // turns it into only the changes made since the previous capture.
            var postChanges = new Subject<ChangeAwareCache<ExpandoObject, string>>();
            IObservableCache<ExpandoObject, string> finalValue;
            CompositeDisposable disposables;
            lock (query)
            {
                // A new query starts from 0, so the first caller stores 1; callers that receive
                // the cached result are counted too.
                subscriberCounter.TryGetValue(reqQuery, out int count);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(LocateProvider), nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, count + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(LocateProvider), nameof(GetData), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(LocateProvider), nameof(GetData), reqQuery, count);
                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(LocateProvider), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }
                // A new subject and cache are built on every call before the cache check; for a
                // repeat query they are joined to the existing composite, and the earlier cache is
                // returned instead.
                finalValue = postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                // Repeat queries return the shared cache and send nothing to the server.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(LocateProvider), nameof(GetData), reqQuery);
                    return query[reqQuery];
                }
                _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(LocateProvider), nameof(GetData), reqQuery);
                query.Add(reqQuery, finalValue);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(LocateProvider), nameof(GetData), reqQuery);
            }

            // The request goes out after the lock is released, and replies are handled on the
            // event-loop thread.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<ExpandoObject, string>(), (state, update) =>
                {
                    switch (EventTypeSelector(update))
                    {
                        // Example: a snapshot with items of ID 1 and ID 2 gives a changeset adding
                        // both; a later update with ID 2 gives a changeset updating only ID 2.
                        case (long)MktEvents.LOCATE_SNAPSHOT:
                            _logger.Debug("{Class} : {Method}, Receiving snapshot locate data.", nameof(LocateProvider), nameof(GetData));
                            // Each EventData element is treated as an ExpandoObject record and
                            // keyed by its ID.
                            EventDataSelector(update)
                                .Select(item => item as ExpandoObject)
                                .ForEach(item => state.AddOrUpdate(item, keySelector(item)));
                            _logger.Info("{Class} : {Method}, Added received data in cache for Snapshot.", nameof(LocateProvider), nameof(GetData));
                            break;
                        case (long)MktEvents.LOCATE_UPDATE:
                            _logger.Debug("{Class} : {Method}, Receiving update locate data.", nameof(LocateProvider), nameof(GetData));
                            // For updates, the whole reply, including its EventType field, is
                            // stored as the record.
                            state.AddOrUpdate(update, keySelector(update));
                            _logger.Info("{Class} : {Method}, Added received data in cache for Update.", nameof(LocateProvider), nameof(GetData));
                            break;
                        default:
                            _logger.Debug("{Class} : {Method}, incorrect locate data received..", nameof(LocateProvider), nameof(GetData));
                            break;
                    }
                    return state;
                }).Do(state => postChanges.OnNext(state)).Subscribe().DisposeWith(disposables);
            return finalValue;
        }
        /// <summary>
        /// The cast fails unless TResult is compatible with IObservableCache&lt;ExpandoObject,
        /// string&gt;.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo) => (TResult)GetData(requestInfo);
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as cast yields null when the endpoint is missing or uses another message type,
            // and either case fails initialization.
            endPoint = endPointManager.GetEndPoint("LocateEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
            if (endPoint is null)
            {
                _logger.Error("{Class} : {Method}, LocateEndPoint is null.", nameof(LocateProvider), nameof(GetData));
                return false;
            }
            (endPoint as IServerState)?.ConnectionState.Subscribe(connectionState);
            return true;
        }

        /// <summary>
        /// Unscribes the specified request information.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <exception cref="System.InvalidOperationException">Request must contains query for server.</exception>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            // Throws without logging, before any state changes.
            if (!queryExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = querySelector(requestInfo);
            lock (query)
            {
                // Queries never requested are ignored. Example: a count of 2 goes to 1 and nothing
                // is stopped; at 1 it drops to 0 and the query is torn down.
                if (subscriberCounter.TryGetValue(reqQuery, out int subscriberCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                    subscriberCounter.AddOrUpdate(reqQuery, subscriberCount - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery, subscriberCount);
                    // Because the test is <= 1, a count already at 0 or below runs the teardown
                    // again: it sends the request, finds nothing left to dispose, and lowers the
                    // count further.
                    if (subscriberCount <= 1)
                    {
                        // The request object, of the same kind used in GetData, is sent to the
                        // endpoint again.
                        endPoint.Send(requestInfo);
                        // Disposing the cache and then the composite ends the subject and the
                        // reply subscription; the counter is not reset, so a later GetData resumes
                        // from the lowered count.
                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                        }
                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(LocateProvider), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
