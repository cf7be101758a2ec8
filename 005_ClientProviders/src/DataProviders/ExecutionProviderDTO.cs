/*
 * Serves live, keyed collections of Execution records for each query key, fed by a server stream
 * on a DTO-based endpoint. Initialize must succeed first, because it resolves the endpoint,
 * forwards its connection state and builds the static mapper that GetData and UnSubscribe both
 * use. GetData counts callers per query key under a lock on the query dictionary. Only the first
 * caller for a key creates a cache and opens the stream; later callers get the same cache.
 * UnSubscribe lowers that count and, for the last caller, sends the mapped request again and
 * disposes the cache, the subject and the stream subscription held for the key.
 */
using AutoMapper;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using DynamicData;
using Client.Providers.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;
using System.Reactive.Concurrency;

namespace Client.Providers.DataProviders
{
    public class ExecutionProviderDTO : IStreamableDataProvider<QueryDetail>
    {        
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One dedicated event-loop thread per provider instance. Stream items for every query are
        /// observed on it one at a time, so each Scan accumulator is only ever mutated by that
        /// thread.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;
        /// <summary>
        /// Holds the live cache for each query key; a present key means a stream is already open.
        /// This dictionary is also the lock object that guards all three dictionaries.
        /// </summary>
        private Dictionary<string, IObservableCache<Execution, string>> query = new Dictionary<string, IObservableCache<Execution, string>>();
        /// <summary>
        /// Counts outstanding GetData calls per key. For example, two GetData calls for "Q1" leave
        /// 2, and only the UnSubscribe that finds 1 tears the key down.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per-key owner of the subject and the stream subscription; disposing it ends both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        /// <summary>
        /// Starts Offline and replays the latest state to new subscribers. It is updated only when
        /// the endpoint implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Offline);

        public string ProviderID =>  "ExecutionProviderDTO";

        /// <summary>
        /// Static, so it is shared by all instances and rebuilt by each Initialize call; it is null
        /// until Initialize has run.
        /// </summary>
        private static Mapper mapper { get; set; }
        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Returns the IObservableCache of Execution, keyed by ID, for the request's QueryKey. A
        /// null or empty QueryKey throws InvalidOperationException.
        /// </summary>
        public object GetData(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(ExecutionProviderDTO),nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            // Not checking for ID type of query is check or not helping in future expansion.
            var reqQuery = requestInfo.QueryKey;
            _logger.Info("{Class} : {Method}, ProviderID: ProviderID - Request Query: {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);

            // Created on every call but kept only when this call is the first for the key;
            // otherwise it is dropped unused.
            var postChanges = new Subject<ChangeAwareCache<Execution, string>>();
            IObservableCache<Execution, string> returnObject;
            CompositeDisposable disposables;

            lock (query)
            {
                // A missing key yields 0, so the first caller stores 1.
                subscriberCounter.TryGetValue(reqQuery, out int subscriber);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
                subscriberCounter.AddOrUpdate(reqQuery, subscriber + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery, subscriber);

                // Later callers share the existing cache and send no new server request; their
                // count was already raised above.
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
                    return query[reqQuery];
                }

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // CaptureChanges returns only what changed in the accumulator since the previous
                // capture, so the observable cache receives incremental change sets rather than
                // the whole collection each time.
                returnObject = postChanges.Select(state => state.CaptureChanges()).AsObservableCache();
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                // The local copy lets the stream subscription below be registered with the key's
                // composite outside the lock.
                disposables = queryDisposable[reqQuery];

                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
                query.Add(reqQuery, returnObject);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery);
            }

            // Built and sent outside the lock; it needs the mapper and endPoint from Initialize.
            var sendRequest = mapper.Map<QueryRequestDTO>(requestInfo);

            // Every server message is folded into one ChangeAwareCache that lives for the whole
            // stream, and the accumulator is then pushed to the subject. For example, messages
            // carrying IDs A and B, then B and C, leave A, B and C, with B replaced. A stream
            // error is only logged, after which the cache keeps its last contents.
            endPoint.Send(sendRequest)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Execution, string>(), (state, item) =>
                {
                    // Mapping to List<Execution> relies on the ExecutionDTO-to-Execution map from
                    // Initialize. Each execution is added or replaced under its ID, and the
                    // null-conditional passes null to the mapper when a message has no EventData.
                    mapper.Map<List<Execution>>(item.EventData?.Value).ForEach(execution => state.AddOrUpdate(execution, execution.ID));
                    return state;
                })
                .Do(state => postChanges.OnNext(state))
                .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Stream failed for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(GetData), reqQuery))
                .DisposeWith(disposables);
            
            // Returned before any data arrives; entries appear as the stream delivers them.
            return returnObject;
        }

        /// <summary>
        /// Casts the shared cache, so TResult must be a type that the
        /// IObservableCache&lt;Execution, string&gt; instance can be cast to; otherwise
        /// InvalidCastException is thrown.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        /// <summary>
        /// Returns false, leaving endPoint null and the mapper unbuilt, when the manager has no
        /// QueryEndPointDTO or that endpoint is not an ICommunicationEndPoint&lt;QueryRequestDTO,
        /// Data&gt;.
        /// </summary>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Gets end point required for provider from EndPointManager
            endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;
            
            if (null == endPoint) {
                _logger.Error("{Class} : {Method}, QueryEndPointDTO is null.", nameof(ExecutionProviderDTO), nameof(Initialize));
                return false;
            }
            if (endPoint is IServerState serverState)
            {
                // Only values are forwarded, so completion of the server state does not complete
                // connectionState.
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            }

            // Configures the two maps that GetData and UnSubscribe need; AutoMapper copies members
            // with matching names.
            mapper = new Mapper(new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                cfg.CreateMap<ExecutionDTO, Execution>();
            }));
            return true;
        }

        /// <summary>
        /// Releases one GetData call for the request's QueryKey. Keys with no recorded count are
        /// ignored.
        /// </summary>
        public void UnSubscribe(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey)) {
                throw new InvalidOperationException("Request must contains query for server.");
            }
            // Not checking for ID type of query is check or not helping in future expansion.
            var reqQuery = requestInfo.QueryKey;

            lock (query)
            {
                if (subscriberCounter.TryGetValue(reqQuery, out int subscriber))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                    // subscriber holds the count before the decrement. With 2 callers, the stored
                    // count becomes 1 and nothing else happens.
                    subscriberCounter.AddOrUpdate(reqQuery, subscriber - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery); 
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery, subscriber);

                    // Last caller: the counter entry is removed, and the mapped request is sent to
                    // the endpoint again before the key's cache and composite are disposed.
                    if (subscriber <= 1)
                    {
                        subscriberCounter.Remove(reqQuery);
                        var sendRequest = mapper.Map<QueryRequestDTO>(requestInfo);
                        endPoint.Send(sendRequest);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery); 
                            // Disposing ends the cache for every caller still holding the
                            // reference.
                            query[reqQuery]?.Dispose();                            
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                            query.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                            // Disposes the subject and the stream subscription. A later GetData
                            // for the key then builds a fresh cache and stream.
                            queryDisposable[reqQuery]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery); 
                            queryDisposable.Remove(reqQuery);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(ExecutionProviderDTO), nameof(UnSubscribe), reqQuery);
                        }
                    }
                }
            }
        }
    }
}
