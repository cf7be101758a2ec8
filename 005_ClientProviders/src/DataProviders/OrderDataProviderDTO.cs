/*
 * Serves order streams keyed by a request's QueryKey, and every caller asking for the same key
 * shares one live cache. Initialize must succeed first: it resolves the query end point, relays
 * its connection state and builds the static AutoMapper instance that turns a QueryDetail into a
 * QueryRequestDTO. GetData counts each caller. Only a caller that finds no cache for its key sends
 * the request and builds a pipeline that maps each reply's order DTOs into a change-aware cache.
 * UnSubscribe counts down and, at the last caller, disposes the cache and every subscription held
 * for the key. The three dictionaries are read and written only under a lock on query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Dynamic;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Providers.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Client.LibBO.Transactional;
using AutoMapper;
using AutoMapper.EquivalencyExpression;
using DynamicData;
using 
    Client.Global.Extensions;
using AutoMapper.Configuration;
using AutoMapper.Internal;
using Client.Communication.DTOs;
using NLog;


namespace Client.Providers.DataProviders
{
    public class OrderDataProviderDTO : IStreamableDataProvider<QueryDetail>
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        public string ProviderID => nameof(OrderDataProviderDTO);

        /// <summary>
        /// Set by Initialize; GetData and UnSubscribe dereference it without a null check, so a
        /// successful Initialize must come first.
        /// </summary>
        private ICommunicationEndPoint<QueryRequestDTO, Data>? endPoint;
        /// <summary>
        /// One dedicated thread on which replies for every query of this provider are folded into
        /// their caches, so the Scan accumulators never run concurrently.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Keyed by QueryKey; holds the cache handed back to every caller of that key until the
        /// last one unsubscribes.
        /// </summary>
        private Dictionary<string, IObservableCache<Order, string>> query = new Dictionary<string, IObservableCache<Order, string>>();
        /// <summary>
        /// GetData calls minus UnSubscribe calls per key; an entry left at 0 after teardown reads
        /// the same as a missing one on the next GetData.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Per-key bag holding the Subject that feeds the cache and the subscription to the reply
        /// stream, so one Dispose stops both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Static, so all instances share the mapper built by whichever Initialize ran last.
        /// </summary>
        private static Mapper mapper { get; set; }

        /// <summary>
        /// Starts as Off and replays the latest state to each new subscriber of ConnectionState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Off);

        public IObservable<EndPointState> ConnectionState => connectionState;
        public object GetData(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OrderDataProviderDTO), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var querykey = requestInfo.QueryKey;
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), ProviderID, querykey);
            var postChanges = new Subject<ChangeAwareCache<Order, string>>();
            IObservableCache<Order, string> result;
            CompositeDisposable disposables;
            lock (query)
            {
                // An unknown key yields 0, so the first caller stores 1; the Debug line below logs
                // the value before the increment, 0 for the first caller and 1 for the second.
                subscriberCounter.TryGetValue(querykey, out var subscriberCount);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                subscriberCounter.AddOrUpdate(querykey, subscriberCount + 1);
                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey, subscriberCount);
                // A later caller for the same key gets the existing cache and triggers no new
                // request.
                if (query.ContainsKey(querykey))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                    return query[querykey];
                }
                if (!queryDisposable.ContainsKey(querykey))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                    queryDisposable.Add(querykey, new CompositeDisposable());
                }
                // Each ChangeAwareCache pushed into postChanges becomes, through CaptureChanges,
                // only the changes made since the previous capture; AsObservableCache turns that
                // change-set stream into the cache returned to callers.
                result =
                    postChanges.Select(state => state.CaptureChanges())
                              .AsObservableCache();
                disposables = queryDisposable[querykey];
                postChanges.DisposeWith(disposables);
                _logger.Info("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                query.Add(querykey, result);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
            }
            // The request is sent after the lock is released, and its subscription is added to the
            // key's CompositeDisposable so UnSubscribe can end it.
            var req = mapper.Map<QueryRequestDTO>(requestInfo);
            endPoint.Send(req)
                .ObserveOn(scheduler)
                .Scan(new ChangeAwareCache<Order, string>(), (state, rsp) =>
                {
                    _logger.Debug("{Class} : {Method}, Received data message for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                    // One ChangeAwareCache seeds the Scan and is mutated by every reply. Orders
                    // are upserted by ID, so a reply with a known ID replaces that order, and
                    // orders absent from a reply stay in the cache.
                    mapper.Map<List<Order>>(rsp.EventData?.Value).ForEach(order => state.AddOrUpdate(order, order.ID));
                    _logger.Info("{Class} : {Method}, Received data message for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(GetData), querykey);
                    // Returning the same instance, which Do then pushes into postChanges, is what
                    // lets CaptureChanges emit only this reply's delta.
                    return state;
                })
                .Do(state => postChanges.OnNext(state))
                .Subscribe()
                .DisposeWith(disposables);
            return result;
        }

        /// <summary>
        /// Casts the shared cache; throws InvalidCastException when TResult is not a type
        /// IObservableCache&lt;Order, string&gt; converts to.
        /// </summary>
        public TResult GetData<TResult>(QueryDetail requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Gives false when no end point is registered under that name or it has other request
            // and response types.
            endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;
            if (endPoint is null)
            {
                _logger.Error("{Class} : {Method}, QueryEndPointDTO is null.", nameof(OrderDataProviderDTO), nameof(Initialize));
                return false;
            }

            if (endPoint is IServerState serverState)
            {
                // Relays every end point state so subscribers of ConnectionState see connection
                // changes.
                serverState.ConnectionState.Subscribe(x => connectionState.OnNext(x));
            }

            mapper = new Mapper(new MapperConfiguration(cfg =>
            {
                // The collection mappers with the LegRefID equality let AutoMapper match
                // ComplexLeg items by LegRefID when mapping into an existing collection.
                cfg.AddCollectionMappers();
                cfg.CreateMap<QueryDetail, QueryRequestDTO>();
                cfg.CreateMap<ComplexLegDTO, ComplexLeg>().EqualityComparison((x, y) => x.LegRefID == y.LegRefID);
                cfg.CreateMap<OrderDTO, Order>();
            }));
            return true;
        }

        public void UnSubscribe(QueryDetail requestInfo)
        {
            if (string.IsNullOrEmpty(requestInfo.QueryKey))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var querykey = requestInfo.QueryKey;
            lock (query)
            {
                // A key with no counter entry is ignored.
                if (subscriberCounter.TryGetValue(querykey, out int subscriberCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                    // Two GetData calls leave 2. The first UnSubscribe stores 1 and keeps the
                    // cache; the second reads 1, stores 0 and runs the teardown below.
                    subscriberCounter.AddOrUpdate(querykey, subscriberCount - 1);
                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey, subscriberCount);
                    if (subscriberCount == 1)
                    {
                        // The mapped request is handed to the end point once more, and the
                        // returned observable is discarded.
                        var req = mapper.Map<QueryRequestDTO>(requestInfo);
                        _ = endPoint.Send(req);
                        if (query.ContainsKey(querykey))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            // Disposing the cache first, then the CompositeDisposable, ends the
                            // reply subscription and the Subject, so no later reply reaches the
                            // removed cache.
                            query[querykey]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            query.Remove(querykey);
                            _logger.Info("{Class} : {Method}, Removed the data for {reqQuery} from cache.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                        }
                        if (queryDisposable.ContainsKey(querykey))
                        {
                            _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            queryDisposable[querykey]?.Dispose();
                            _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                            queryDisposable.Remove(querykey);
                            _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(OrderDataProviderDTO), nameof(UnSubscribe), querykey);
                        }
                    }
                }
            }
        }
    }
}
