/*
 * Keeps one live cache of PositionTrail objects per QueryDetail.QueryKey, shared by every caller
 * asking for that key, using typed DTOs converted with AutoMapper. Initialize must run first: it
 * binds the endpoint, mirrors its connection state and builds the mapper. GetData counts the
 * caller under a lock and, for a new key, builds the cache over a Subject. It then maps and sends
 * the request and folds each Data message into a ChangeAwareCache on one event-loop thread.
 * UnSubscribe lowers the count and, for the last caller, sends the mapped request again and
 * disposes the cache, the Subject and the stream subscription.
 */
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using Client.LibBO.Transactional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using AutoMapper;
using DynamicData.Kernel;
using DynamicData;

namespace Client.Providers.DataProviders
{
    public class PositionTrailsProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        public string ProviderID => "PositionTrailsDTO";

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Every Scan callback for this instance, including the DTO mapping, runs on this one
        /// thread.
        /// </summary>
        readonly EventLoopScheduler scheduler = new();

        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;
        /// <summary>
        /// Static, so one mapper is shared by all instances and replaced by each Initialize; until
        /// the first Initialize it is null and mapper.Map fails.
        /// </summary>
        private static Mapper mapper { get; set; }
        /// <summary>
        /// Maps a query key to the shared cache handed to callers; this dictionary is also the lock
        /// object for all three dictionaries.
        /// </summary>
        private Dictionary<string, IObservableCache<PositionTrail, string>> query = [];

        /// <summary>
        /// Holds GetData calls minus UnSubscribe calls per key; entries stay after reaching zero,
        /// so a later GetData starts again at one.
        /// </summary>
        private Dictionary<string, Int32> subscriberCounter = [];
        private Dictionary<string, CompositeDisposable> queryDisposable = [];

        /// <summary>
        /// Starts as Disconnected and replays the latest state to each new subscriber.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Disconnected);
        public IObservable<EndPointState> ConnectionState => connectionState;

        #region --- Public Methods ---

        public object GetData(QueryDetail requestInfo)
        {
            //CHECK FOR QUERY KEY
            if (String.IsNullOrEmpty(requestInfo.QueryKey))
            {
                // IsNullOrEmpty rejects null and empty keys alike; a null requestInfo fails
                // earlier with NullReferenceException.
                _logger.Error($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, ProviderID: {ProviderID} - Request must contains query for server.");

                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = requestInfo.QueryKey;

            _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, ProviderID: {ProviderID} - Request Query: {reqQuery}.");

            var postChanges = new Subject<ChangeAwareCache<PositionTrail, string>>();

            IObservableCache<PositionTrail, string> observableList;
            CompositeDisposable disposables;

            // Counting, lookup and registration happen atomically, so concurrent callers with one
            // new key build only one cache; mapping and Send run after the lock.
            lock (query)
            {
                // SUBSCRIPTION COUNTER
                subscriberCounter.TryGetValue(reqQuery, out int counter);

                _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Subscribing data for {reqQuery}.");

                // counter is the old value: a first caller reads 0 and stores 1, and a second
                // reads 1 and stores 2.
                subscriberCounter.AddOrUpdate(reqQuery, counter + 1);

                _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Subscribed data for {reqQuery}.");

                _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Subscription count of {reqQuery} is {counter}.");

                // CHECK FOR QUERY - RETURN IF IT IS ALREADY SUBSCRIBED
                if (query.ContainsKey(reqQuery))
                {
                    _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Data is already Subscribed for {reqQuery}.");

                    // Repeat callers share this instance without another Send, but each one raised
                    // the count and needs its own UnSubscribe.
                    return query[reqQuery];
                }

                // CHECK FOR COMPOSITE DISPOSABLE
                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Composite Data is already Subscribed for {reqQuery}.");

                    queryDisposable.Add(reqQuery, new());
                }

                //CREATE IOBSERVABLECACHE
                observableList = postChanges
                    .Select(state => state.CaptureChanges())
                    .AsObservableCache(true);

                // postChanges belongs to the key's composite, and the cache is attached to it
                // before Send, because a Subject passes on only later values.
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Adding {reqQuery} data in Cache.");

                query.Add(reqQuery, observableList);

                _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Added {reqQuery} data in Cache.");
            }

            //QUEUE COMMUNICATION REQUEST
            var positionTrailsReq = mapper.Map<QueryRequestDTO>(requestInfo);

            // Replies are observed on the scheduler, folded by Scan and pushed by Do into
            // postChanges together with any error or completion, so cache observers see those; the
            // Subscribe handler only logs.
            endPoint.Send(positionTrailsReq)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<PositionTrail, string>(), (cache, latest) =>
                {
                    // Every message must carry PositionTrailDTOs; any other Data subtype throws
                    // InvalidCastException inside Scan and ends this stream. Each trail takes the
                    // message's event type.
                    foreach (var positionTrailDTO in (IList<PositionTrailDTO>)latest.EventData?.Value ?? new List<PositionTrailDTO>())
                    {
                        // Each DTO becomes a new PositionTrail; its EventType is then overwritten
                        // with the message's, so the switch acts on the message type.
                        var positionTrail = mapper.Map<PositionTrail>(positionTrailDTO);
                        positionTrail.EventType = latest.EventType;

                        // The switch runs per item, so a message with no items changes nothing and
                        // still yields an empty change set.
                        switch (positionTrail.EventType)
                        {
                            case EventType.CompleteData:
                            case EventType.ILEvent:
                            case EventType.Update:
                            case EventType.Insert:
                            case EventType.Delete:
                                switch (positionTrail.EventType)
                                {
                                    case EventType.CompleteData:
                                        // Keyed by the trimmed ID, as Delete removes by it.
                                        cache.AddOrUpdate(positionTrail, positionTrail.ID.Trim());
                                        break;
                                    case EventType.ILEvent:
                                        // Clears everything once per ILEvent item, like the
                                        // ExpandoObject provider.
                                        cache.Clear();
                                        break;
                                    case EventType.Update:
                                        cache.AddOrUpdate(positionTrail, positionTrail.ID.Trim());
                                        break;
                                    case EventType.Insert:
                                        cache.AddOrUpdate(positionTrail, positionTrail.ID.Trim());
                                        break;
                                    case EventType.Delete:
                                        // Removing an ID that is absent from the cache is a no-op.
                                        cache.Remove(positionTrail.ID.Trim());
                                        break;
                                }
                                break;
                            case EventType.EndOfInitial:
                                // This sits inside the item loop, so EndOfInitial logs once per
                                // item: never for an empty message, and three times for three
                                // items.
                                _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Data completed for {reqQuery}.");
                                break;
                            default:
                                break;
                        }
                    }
                    // The same cache instance is returned each time; CaptureChanges then yields
                    // only what changed since the previous message, for example two adds for an
                    // Insert of two trails and one remove for a later Delete.
                    return cache;
                })
                .Do(state => postChanges.OnNext(state), ex => postChanges.OnError(ex), () => postChanges.OnCompleted())
                .Subscribe(_ => { }, ex => _logger.Error($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Data stream failed for {reqQuery}: {ex}"))
                .DisposeWith(disposables)
                ;

            // For a new key the cache is returned before any message arrives and fills as messages
            // come in.
            return observableList;
        }

        public TResult GetData<TResult>(QueryDetail requestInfo)
        {
            // Throws InvalidCastException unless TResult is a type the cache is assignable to.
            return (TResult)GetData(requestInfo);
        }

        public Boolean Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // as yields null for a missing or differently typed endpoint, so Initialize returns
            // false and the mapper is not built.
            this.endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;

            if (this.endPoint == null)
            {
                _logger.Error($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, QueryEndPointDTO is null.");

                return false;
            }

            if (this.endPoint is IServerState serverState)
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));

            // Only these two maps exist: one for the outgoing request and one for the incoming
            // trail DTO.
            mapper = new Mapper(new MapperConfiguration(cfg =>
             {
                 cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                 cfg.CreateMap<PositionTrailDTO, PositionTrail>();
             }));

            return true;
        }

        /// <summary>
        /// UnSubscribe to a server
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public void UnSubscribe(QueryDetail requestInfo)
        {
            //CHECK FOR QUERY KEY
            if (String.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = requestInfo.QueryKey;

            lock (query)
            {
                if (subscriberCounter.TryGetValue(reqQuery, out int counter))
                {
                    _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Unsubscribing the data for {reqQuery}.");
                    // The stored count drops by one; the old value is the one logged and tested
                    // below.
                    subscriberCounter.AddOrUpdate(reqQuery, counter - 1);
                    _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Unsubscribing the data for {reqQuery}.");
                    _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Subscription count of {reqQuery} is {counter}.");

                    // Only the caller finding a count of one or less tears down: a count going
                    // from 2 to 1 keeps the cache, and one going from 1 to 0 releases it.
                    if (counter <= 1)
                    {
                        var positionTrailsReq = mapper.Map<QueryRequestDTO>(requestInfo);

                        // The mapped request is sent once more; the returned value is not
                        // subscribed to here.
                        endPoint.Send(positionTrailsReq);

                        if (query.ContainsKey(reqQuery))
                        {
                            _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Disposing the data for {reqQuery} from cache.");

                            // Disposed before removal, so callers still holding the cache keep a
                            // disposed instance.
                            query[reqQuery]?.Dispose();

                            _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Disposed the data for {reqQuery} from cache.");

                            _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Removing the data for {reqQuery} from cache.");

                            query.Remove(reqQuery);

                            _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Removed the data for {reqQuery} from cache.");
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Disposing the Composite data for {reqQuery}.");

                            // Disposes postChanges and the endpoint subscription owned by this
                            // key.
                            queryDisposable[reqQuery]?.Dispose();

                            _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Disposed the Composite data for {reqQuery}.");

                            _logger.Debug($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Removing the Composite data for {reqQuery}.");

                            queryDisposable.Remove(reqQuery);

                            _logger.Info($"{nameof(PositionTrailsProviderDTO)} : {nameof(GetData)}, Removed the Composite data for {reqQuery}.");
                        }
                    }
                }
            }
        }

        #endregion
    }
}
