/*
 * Streams position records for a server query key, keeping one shared observable cache per key and
 * counting the callers of that key. GetData raises the key's count and, on the first request,
 * builds the cache, maps the QueryDetail to a QueryRequestDTO and sends it. Each returned Data
 * event is folded into a ChangeAwareCache on a single scheduler thread, and the captured changes
 * are pushed into the cache; later callers for the same key get that same cache. UnSubscribe
 * lowers the count and, when the last caller leaves, sends the request again and disposes the
 * key's cache and disposables. Initialize must succeed first, since it sets the endpoint and the
 * mapper that both methods use.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AutoMapper;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;

namespace Client.Providers.DataProviders
{
    public class PositionProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        /// <summary>
        /// Set by Initialize and null until then, so GetData and UnSubscribe depend on Initialize
        /// having succeeded.
        /// </summary>
        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One event-loop thread shared by all keys of this instance, so the Scan steps of every
        /// query run one at a time, in arrival order.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Per query key, the cache handed to callers; this dictionary is also the lock object
        /// guarding it and the two dictionaries below.
        /// </summary>
        private Dictionary<string, IObservableCache<Position, string>> query = new();
        /// <summary>
        /// Static, so each successful Initialize on any instance replaces the mapper for all
        /// instances; it is null before the first one.
        /// </summary>
        private static Mapper mapper { get; set; }

        /// <summary>
        /// Number of GetData calls for each key not yet matched by UnSubscribe; an entry remains
        /// after its count reaches zero.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new();
        /// <summary>
        /// Owns the change subject and the server subscription of each key, so one Dispose ends
        /// both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new();

        /// <summary>
        /// Starts as Disconnect, so subscribers get a state at once, before any endpoint reports
        /// one.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnect);

        public string ProviderID => nameof(PositionProviderDTO);
        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(QueryDetail requestInfo)
        {
            // A null requestInfo throws NullReferenceException here rather than the
            // InvalidOperationException below.
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(PositionProviderDTO), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = requestInfo.QueryKey;

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(PositionProviderDTO), nameof(GetData), ProviderID, reqQuery);

            // Bridges the Scan results into the cache built below: each Scan state is pushed into
            // this subject.
            var postChanges = new Subject<ChangeAwareCache<Position, string>>();
            IObservableCache<Position, string> dataObservable;
            CompositeDisposable disposables;

            lock (query)
            {
                // A missing key leaves subCount at 0, so the first request stores 1. The count is
                // raised before the cache check, so repeat callers are counted too. Example: the
                // first call goes from 0 to 1 and builds the cache; the second goes from 1 to 2
                // and gets it back.
                subscriberCounter.TryGetValue(reqQuery, out var subCount);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);

                subscriberCounter.AddOrUpdate(reqQuery, subCount + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);

                // subCount holds the value before the increment, so the first request logs 0.
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(PositionProviderDTO), nameof(GetData), reqQuery, subCount);

                // if the data is already subscribed - return it
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);
                    // Returning inside the lock releases it. The cache may still be empty if the
                    // first caller's server data has not arrived yet.
                    return query[reqQuery];
                }

                // Reuses an existing CompositeDisposable for the key or creates one, so the
                // subject and the server subscription have a single owner.
                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // CaptureChanges returns the changes made to the ChangeAwareCache since the last
                // capture and starts a new set, so each Scan step feeds only its delta into
                // AsObservableCache.
                dataObservable =
                    postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);
                // The key is added before the request is sent, so concurrent callers for the same
                // key find it and do not send a second request.
                query.Add(reqQuery, dataObservable);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(PositionProviderDTO), nameof(GetData), reqQuery);
            }

            // Runs outside the lock and needs the mapper that Initialize sets.
            var queryRequestDTO = mapper.Map<QueryRequestDTO>(requestInfo);

            // The server subscription is made once per key, outside the lock, and is disposed with
            // the key's CompositeDisposable.
            endPoint.Send(queryRequestDTO)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Position, string>(), (state, dataDTO) =>
                {
                    // One ChangeAwareCache seed, created for this call, is the running state for
                    // the key's whole stream. Example: a snapshot of positions A and B, then a
                    // Delete carrying B, leaves only A, and the second step emits a single remove
                    // for B.
                    switch (dataDTO.EventType)
                    {
                        // A snapshot with records, an insert, an update and a delete are handled,
                        // as in PositionsProvider. Any other type, or a snapshot with null
                        // EventData, falls through and throws, which ends the stream for this key
                        // and is logged.
                        case EventType.CompleteData when dataDTO is { EventData: not null }:
                            // The mapped records replace all the contents of the cache.
                            state.Clear();
                            // Records are keyed by position.ID, so a later record with the same ID
                            // replaces the earlier one.
                            mapper.Map<List<Position>>(dataDTO.EventData.Value).ForEach(position => state.AddOrUpdate(position, position.ID));
                            break;

                        case EventType.Insert:
                        case EventType.Update:
                            // Insert and Update both upsert by ID, so an Insert for an ID that
                            // already exists acts as an update.
                            mapper.Map<List<Position>>(dataDTO.EventData?.Value).ForEach(position => state.AddOrUpdate(position, position.ID));
                            break;

                        case EventType.Delete:
                            // Only the ID of each mapped record is used for removal.
                            mapper.Map<List<Position>>(dataDTO.EventData?.Value).ForEach(position => state.Remove(position.ID));
                            break;

                        default:
                            throw new InvalidOperationException("Not a valid Event Type.");
                    }

                    // The same ChangeAwareCache instance is returned each time, so Scan keeps
                    // updating one object.
                    return state;
                })
                .Do(state => postChanges.OnNext(state), () => postChanges.OnCompleted())
                .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Data stream for {reqQuery} ended with an error.", nameof(PositionProviderDTO), nameof(GetData), reqQuery))
                .DisposeWith(disposables);

            // The caller gets the cache at once; its contents arrive as server events are
            // processed on the scheduler.
            return dataObservable;
        }

        public TResult GetData<TResult>(QueryDetail requestInfo)
        {
            // The cast throws InvalidCastException unless TResult is a type the returned
            // IObservableCache<Position, string> can be cast to.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as cast gives null when the endpoint is null or of another type, and both cases
            // return false.
            endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;

            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, QueryEndPointDTO is null.", nameof(PositionProviderDTO), nameof(GetData));
                return false;
            }

            // Endpoints that report their state feed it into connectionState; other endpoints
            // leave it at Disconnect.
            if (endPoint is IServerState serverState)
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));

            // Only these two type maps are configured; the list mappings in GetData rely on the
            // PositionDTO to Position map.
            mapper = new Mapper(new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                cfg.CreateMap<PositionDTO, Position>();
            }));

            return true;
        }

        /// <summary>
        /// Unsubscribe the data from server and managing cached data
        /// </summary>
        /// <param name="requestInfo">Request object</param>
        public void UnSubscribe(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = requestInfo.QueryKey;

            lock (query)
            {
                // An unknown key is ignored, so UnSubscribe without a matching GetData has no
                // effect.
                if (subscriberCounter.TryGetValue(reqQuery, out var subCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);

                    // subCount keeps the value before the decrement, and that value is used in the
                    // log and in the check below.
                    subscriberCounter.AddOrUpdate(reqQuery, subCount - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);

                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery, subCount);

                    // Teardown runs when this caller held the last subscription. Example: a count
                    // going from 2 to 1 keeps the cache; a count going from 1 to 0 disposes it.
                    if (subCount <= 1)
                    {
                        // send unsubscribe request to server
                        var queryRequestDTO = mapper.Map<QueryRequestDTO>(requestInfo);
                        endPoint.Send(queryRequestDTO);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                            // Disposing the cache ends it for current subscribers. Removing the
                            // key lets a later GetData build a new cache and send a fresh request.
                            query[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);

                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                            // Disposing the CompositeDisposable disposes the change subject and
                            // the server subscription made in GetData, which stops further Scan
                            // steps.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);

                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(PositionProviderDTO), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
