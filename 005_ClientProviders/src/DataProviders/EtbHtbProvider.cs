/*
 * Serves rows from the static data endpoint as keyed caches of ExpandoObject, one per QueryKey,
 * shared by counted callers. GetData counts the caller under a lock on the query map. It returns a
 * registered cache if one exists and otherwise registers a new one. It then sends the request and,
 * on a dedicated event-loop thread, merges each reply's EventData rows by ID into a change-aware
 * cache whose captured changes feed the registered cache. UnSubscribe decrements the count; for
 * the last caller it resends the request and disposes and removes the query's cache and composite.
 * Initialize must succeed before either is called.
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

public class EtbHtbProvider :
    IStreamableDataProvider,
    IStreamableDataProvider<ExpandoObject>
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
    /// <summary>
    /// All replies for every query are observed on this one thread, which serializes updates to
    /// each Scan accumulator.
    /// </summary>
    private readonly EventLoopScheduler scheduler = new();
    /// <summary>
    /// Registered cache per QueryKey; the map itself is the lock object for the three per-query
    /// dictionaries.
    /// </summary>
    private Dictionary<string, IObservableCache<ExpandoObject, string>> query = new();

    /// <summary>
    /// Each row's ID becomes its cache key, so repeated IDs replace earlier rows rather than adding
    /// new ones.
    /// </summary>
    private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID");

    private Func<ExpandoObject, long> EventTypeSelector = exObj => exObj.GetValue<long>("EventType");

    private Func<ExpandoObject, IEnumerable<object>> EventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

    private Func<ExpandoObject, bool> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");

    private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

    /// <summary>
    /// Only the presence of a NotifyErrors entry matters, not its value; UnSubscribe uses it to
    /// decide whether a missing QueryKey throws.
    /// </summary>
    private Func<ExpandoObject, bool> NotifyErrors = exObj => exObj.AsIDictionary().ContainsKey("NotifyErrors");

    private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

    /// <summary>
    /// Outstanding GetData calls per query; teardown happens when the last one unsubscribes.
    /// </summary>
    private Dictionary<string, int> subscriberCounter = new();

    /// <summary>
    /// Owns the subjects and endpoint subscriptions for a query, so one Dispose stops them all.
    /// </summary>
    private Dictionary<string, CompositeDisposable> queryDisposable = new();
    /// <summary>
    /// Initial value is Disconnected; new subscribers get the latest state at once.
    /// </summary>
    private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnected);

    public string ProviderID => "EtbHtb";

    public IObservable<EndPointState> ConnectionState => connectionState;

    public object GetData(ExpandoObject requestInfo)
    {
        // Requests lacking QueryKey are logged and rejected before any shared state is touched.
        if (!queryExists(requestInfo))
        {
            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(EtbHtbProvider), nameof(GetData), ProviderID);
            throw new InvalidOperationException("Request must contains query for server.");
        }

        var reqQuery = querySelector(requestInfo);

        _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(EtbHtbProvider), nameof(GetData), ProviderID, reqQuery);

        var postChanges = new Subject<ChangeAwareCache<ExpandoObject, string>>();
        IObservableCache<ExpandoObject, string> cache;
        CompositeDisposable disposables;

        lock (query)
        {
            // An unknown query reads as 0, so the first call stores 1; the logged count is the
            // value before the increment.
            subscriberCounter.TryGetValue(reqQuery, out var count);
            _logger.Info("{Class} : {Method}, Subscribing EtbHtb data for {reqQuery}.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);

            subscriberCounter.AddOrUpdate(reqQuery, count + 1);
            _logger.Info("{Class} : {Method}, Subscribed EtbHtb data for {reqQuery}.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);

            _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(EtbHtbProvider), nameof(GetData), reqQuery, count);

            // The composite is kept per query and reused by later calls until UnSubscribe removes
            // it.
            if (!queryDisposable.ContainsKey(reqQuery))
            {
                _logger.Info("{Class} : {Method}, EtbHtb Data is already Subscribed for {reqQuery}.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);
                queryDisposable.Add(reqQuery, new CompositeDisposable());
            }

            // Runs on every call, including repeat ones: this new subject is added to the query's
            // composite before the existence check below, so it is disposed with that composite at
            // teardown. CaptureChanges turns each pushed accumulator into the changes made since
            // the previous push.
            cache = postChanges
                .Select(state => state.CaptureChanges()).AsObservableCache();
            postChanges.DisposeWith(queryDisposable[reqQuery]);
            disposables = queryDisposable[reqQuery];

            // Example: a second call for query Q, after the first has raised the count from 1 to
            // 2, returns the first call's cache and sends nothing.
            if (query.ContainsKey(reqQuery))
            {
                _logger.Info("{Class} : {Method}, EtbHtb Data is already Subscribed for {reqQuery}.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);
                return query[reqQuery];
            }
            else
            {
                _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);
                query.Add(reqQuery, cache);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(EtbHtbProvider), nameof(GetData), reqQuery);
            }
        }

        // Runs outside the lock. Scan's seed is one ChangeAwareCache mutated by every reply. A
        // reply with null EventData adds nothing, and the pushed state then captures an empty
        // change set. The subscription goes into the query's composite so UnSubscribe can end it.
        endPoint
            .Send(requestInfo)
            .ObserveOn(scheduler)
            .Scan(
                new ChangeAwareCache<ExpandoObject, string>(),
                (state, value) => { EventDataSelector(value)?.ToList().ForEach(row => state.AddOrUpdate((ExpandoObject)row, keySelector((ExpandoObject)row))); return state; })
            .Do<ChangeAwareCache<ExpandoObject, string>>(
                state => postChanges.OnNext(state))
            .Subscribe()
            .DisposeWith(disposables);

        return cache;
    }

    /// <summary>
    /// Casts the untyped result, so TResult must be a type the returned cache can be cast to, or
    /// the call throws InvalidCastException.
    /// </summary>
    public TResult GetData<TResult>(ExpandoObject requestInfo) => (TResult)GetData(requestInfo);

    public bool Initialize(IReadOnlyEndPointManager endPointManager)
    {
        // A missing endpoint, or one with other type arguments, leaves endPoint null, and
        // Initialize returns false; this is logged at Info level.
        endPoint = endPointManager.GetEndPoint("StaticDataEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
        if (endPoint == null)
        {
            _logger.Info("{Class} : {Method}, StaticDataEndPoint is null.", nameof(EtbHtbProvider), nameof(Initialize));
            return false;
        }

        if (endPoint is IServerState state)
        {
            // Passing the subject as the observer forwards completion and errors as well as state
            // values.
            state.ConnectionState.Subscribe(connectionState);
        }

        return true;
    }

    public void UnSubscribe(ExpandoObject requestInfo)
    {
        // Without QueryKey this throws only when NotifyErrors is also present; otherwise execution
        // continues to querySelector.
        if (!queryExists(requestInfo) && NotifyErrors(requestInfo))
        {
            throw new InvalidOperationException("Request must contains query for server.");
        }

        var reqQuery = querySelector(requestInfo);

        lock (query)
        {
            // Queries never passed to GetData have no count and are skipped.
            if (subscriberCounter.TryGetValue(reqQuery, out var count))
            {
                _logger.Debug("{Class} : {Method}, Unsubscribing the EtbHtb data for {reqQuery}.", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, count - 1);
                _logger.Info("{Class} : {Method}, Unsubscribed EtbHtb data for {reqQuery}.", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription EtbHtb count of {reqQuery} is {count}.", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery, count);
                // count holds the value before the decrement: from 3 the count becomes 2 and
                // nothing else happens; from 1 it becomes 0 and the query is torn down.
                if (count <= 1)
                {
                    // The original request is sent again for the last caller; the observable it
                    // returns is not subscribed here.
                    endPoint.Send(requestInfo);

                    if (query.ContainsKey(reqQuery))
                    {
                        _logger.Debug("{Class} : {Method}, Disposing the EtbHtb data for {reqQuery} from cache", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                        // Callers still holding this cache see it disposed; removing it lets a
                        // later GetData register a new one.
                        query[reqQuery]?.Dispose();
                        _logger.Info("{Class} : {Method}, Disposed the EtbHtb data for {reqQuery} from cache", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);

                        _logger.Debug("{Class} : {Method}, Removing the EtbHtb data for {reqQuery} from cache", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                        query.Remove(reqQuery);
                        _logger.Info("{Class} : {Method}, Removed the EtbHtb data for {reqQuery} from cache", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                    }

                    if (queryDisposable.ContainsKey(reqQuery))
                    {
                        _logger.Debug("{Class} : {Method}, Disposing the EtbHtb data for {reqQuery}", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                        // Disposes every subject and endpoint subscription collected for the query
                        // across its GetData calls.
                        queryDisposable[reqQuery]?.Dispose();
                        _logger.Info("{Class} : {Method}, Disposed the EtbHtb data for {reqQuery}", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);

                        _logger.Debug("{Class} : {Method}, Removing the EtbHtb data for {reqQuery}", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                        queryDisposable.Remove(reqQuery);
                        _logger.Info("{Class} : {Method}, Removed the EtbHtb data for {reqQuery}", nameof(EtbHtbProvider), nameof(UnSubscribe), reqQuery);
                    }
                }
            }
        }
    }
}
