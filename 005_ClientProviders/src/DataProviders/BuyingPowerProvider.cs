/*
 * Streams net limit summaries from the query endpoint into one shared, keyed cache per query
 * string, and counts the callers of each query. GetData reads QueryKey and raises that query's
 * count under a lock on the query map. When no cache is registered for the query, it registers a
 * new one fed by a subject, then sends the request and folds every reply's EventData rows into a
 * change-aware cache on a dedicated event-loop thread. UnSubscribe lowers the count; for the last
 * caller it sends the request again and disposes and removes the cache and its composite.
 * Initialize must run first, since both other methods use the endpoint it sets.
 */
namespace Client.Providers.DataProviders;

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;

public class BuyingPowerProvider :
    IStreamableDataProvider,
    IStreamableDataProvider<ExpandoObject>
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
    /// <summary>
    /// Single dedicated thread shared by every query of this provider; replies are observed on it,
    /// so the Scan accumulator below is never mutated by two replies at once.
    /// </summary>
    private readonly EventLoopScheduler scheduler = new();
    /// <summary>
    /// Maps each QueryKey to the cache handed to its callers; it is also the lock object guarding
    /// this map, subscriberCounter and queryDisposable.
    /// </summary>
    private Dictionary<string, IObservableCache<LibBO.Transactional.NetLimitSummary, string>> query = new();

    /// <summary>
    /// Rows in a reply are keyed by their ID field, so a later row with the same ID replaces the
    /// earlier one in the cache.
    /// </summary>
    private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID");

    private Func<ExpandoObject, long> eventTypeSelector = exObj => exObj.GetValue<long>("EventType");

    private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

    /// <summary>
    /// GetData and UnSubscribe reject requests lacking a QueryKey entry before reading it.
    /// </summary>
    private Func<ExpandoObject, bool> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");

    private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

    private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

    /// <summary>
    /// Number of outstanding GetData calls per query; a query's cache is torn down only when this
    /// falls from 1.
    /// </summary>
    private Dictionary<string, int> subscriberCounter = new();

    /// <summary>
    /// Per query, holds the feeding subject and the endpoint subscription, so disposing it stops
    /// the stream and ends the cache input.
    /// </summary>
    private Dictionary<string, CompositeDisposable> queryDisposable = new();
    /// <summary>
    /// Starts as Disconnected and replays the latest state to each new subscriber of
    /// ConnectionState.
    /// </summary>
    private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnected);

    public string ProviderID => nameof(BuyingPowerProvider);

    public IObservable<EndPointState> ConnectionState => connectionState;

    public object GetData(ExpandoObject requestInfo)
    {
        // A request without QueryKey is logged and rejected before any state changes.
        if (!queryExists(requestInfo))
        {
            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", "BuyingPowerProvider", "GetData", ProviderID);
            throw new InvalidOperationException($"{nameof(BuyingPowerProvider)} :GetData Request must contains query for server.");
        }

        var reqQuery = querySelector(requestInfo);

        _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(BuyingPowerProvider), nameof(GetData), ProviderID, reqQuery);

        var postChanges = new Subject<ChangeAwareCache<LibBO.Transactional.NetLimitSummary, string>>();
        IObservableCache<LibBO.Transactional.NetLimitSummary, string> cache;
        CompositeDisposable composite;

        // Counting, lookup and registration happen under one lock, so two concurrent first calls
        // for the same query cannot both create a cache.
        lock (query)
        {
            // TryGetValue leaves count at 0 for a query seen for the first time; the logged count
            // is this value before the increment.
            subscriberCounter.TryGetValue(reqQuery, out var count);
            _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);

            subscriberCounter.AddOrUpdate(reqQuery, count + 1);
            _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);

            _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery, count);

            // Example: a second GetData for query Q raises its count from 1 to 2 and returns the
            // cache made by the first call, without sending a new request.
            if (query.ContainsKey(reqQuery))
            {
                _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);
                return query[reqQuery];
            }

            if (!queryDisposable.ContainsKey(reqQuery))
            {
                _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);
                queryDisposable.Add(reqQuery, new CompositeDisposable());
            }

            // For each ChangeAwareCache pushed into the subject, CaptureChanges yields only the
            // changes recorded since the previous push, and AsObservableCache applies those change
            // sets to the cache given to callers.
            cache = postChanges
                .Select(state => state.CaptureChanges()).AsObservableCache();
            composite = queryDisposable[reqQuery];
            // Disposing the composite later also disposes this subject.
            postChanges.DisposeWith(composite);

            _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);
            query.Add(reqQuery, cache);
            _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(BuyingPowerProvider), nameof(GetData), reqQuery);
        }

        // Sent outside the lock. Scan keeps one seed cache for the life of this subscription and
        // mutates it with every reply. A reply whose EventData is null leaves it unchanged, so the
        // next capture holds no changes. Subscribe is called without handlers, and its
        // subscription joins the composite so UnSubscribe can end it.
        endPoint
            .Send(requestInfo)
            .ObserveOn(scheduler)
            .Scan(
                new ChangeAwareCache<LibBO.Transactional.NetLimitSummary, string>(),
                (state, value) => { eventDataSelector(value)?.ToList().ForEach(row => state.AddOrUpdate((ExpandoObject)row, keySelector)); return state; })
            .Do<ChangeAwareCache<LibBO.Transactional.NetLimitSummary, string>>(
                state => postChanges.OnNext(state))
            .Subscribe()
            .DisposeWith(composite);

        return cache;
    }

    /// <summary>
    /// Casts the untyped result, so the call throws InvalidCastException unless the returned cache
    /// can be cast to TResult.
    /// </summary>
    public TResult GetData<TResult>(ExpandoObject requestInfo) => (TResult)GetData(requestInfo);

    public bool Initialize(IReadOnlyEndPointManager endPointManager)
    {
        // The as-cast yields null when the endpoint is missing or has other type arguments, and
        // the method then reports failure by returning false.
        endPoint = endPointManager.GetEndPoint("QueryEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
        if (endPoint == null)
        {
            _logger.Error("{Class} : {Method}, QueryEndpoint is null.", nameof(BuyingPowerProvider), nameof(Initialize));
            return false;
        }

        if (endPoint is IServerState state)
        {
            // Only OnNext is forwarded, so completion or errors of the endpoint's state stream do
            // not reach connectionState.
            state.ConnectionState.Subscribe(x => connectionState.OnNext(x));
        }

        return true;
    }

    public void UnSubscribe(ExpandoObject requestInfo)
    {
        // Unlike in GetData, this rejection is not logged.
        if (!queryExists(requestInfo))
        {
            throw new InvalidOperationException("Request must contains query for server.");
        }

        var reqQuery = querySelector(requestInfo);

        lock (query)
        {
            // A query never passed to GetData has no count and is ignored.
            if (subscriberCounter.TryGetValue(reqQuery, out var count))
            {
                _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, count - 1);
                _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery, count);

                // count is the value before the decrement: 2 leaves the stream running at 1, while
                // 1 (the last caller) drops to 0 and tears it down.
                if (count <= 1)
                {
                    // The same request is sent once more to the endpoint when the last caller
                    // leaves; the observable it returns is not subscribed here.
                    endPoint.Send(requestInfo);

                    if (query.ContainsKey(reqQuery))
                    {
                        _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                        // Disposes the cache callers may still hold, then drops it from the map so
                        // the next GetData builds a fresh one.
                        query[reqQuery]?.Dispose();
                        _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);

                        _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                        query.Remove(reqQuery);
                        _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                    }

                    if (queryDisposable.ContainsKey(reqQuery))
                    {
                        _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                        // Disposing the composite disposes the subject and the endpoint
                        // subscription added in GetData.
                        queryDisposable[reqQuery]?.Dispose();
                        _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);

                        _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                        queryDisposable.Remove(reqQuery);
                        _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(BuyingPowerProvider), nameof(UnSubscribe), reqQuery);
                    }
                }
            }
        }
    }
}
