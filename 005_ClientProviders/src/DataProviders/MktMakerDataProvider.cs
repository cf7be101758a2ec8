/*
 * Serves market-maker quote streams keyed by a request's QueryKey, with one observable cache per
 * key shared by all callers. Initialize resolves the endpoints and forwards the L2 endpoint's
 * connection state, and it must run before GetData or UnSubscribe, which send through endPoint2.
 * GetData counts subscribers and, for a new key, builds the shared cache and starts the endpoint
 * stream. Each incoming message is applied through DataObserver to a ChangeAwareCache whose
 * captured changes feed the shared cache. UnSubscribe decrements the count and, when the last
 * caller leaves, notifies the endpoint and disposes the cache and the stream. Locking on query
 * guards all three per-key dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Providers.Interfaces;
using DynamicData;
using DynamicData.Aggregation;
using NLog;
using Client.Global.Extensions;

namespace Client.Providers.DataProviders
{
    public partial class MktMakerDataProvider : IStreamableDataProvider<SymbolData>
    {
        #region Private members

        private readonly Logger _logger = LogManager.GetLogger("ClientProviderLogger");

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;
        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint2;

        /// <summary>
        /// One dedicated thread on which every key's endpoint subscription is made, so subscribing
        /// does not run on the caller's thread.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        
        /// <summary>
        /// One shared cache per QueryKey, present from the first GetData for that key until the
        /// UnSubscribe that reads a count of 1.
        /// </summary>
        private Dictionary<string, IObservableCache<MarketMakerQuoteData, string>> query = new Dictionary<string, IObservableCache<MarketMakerQuoteData, string>>();
        

        /// <summary>
        /// Starts as Closed and stays so unless the L2 endpoint implements IServerState, whose
        /// states Initialize then forwards here.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Closed);
        
        private Func<ExpandoObject, IEnumerable<object>> dataSelector = (exObj) => exObj.GetValueOrDefault("TopicID", default(IEnumerable<object>));

        
        /// <summary>
        /// A request is valid only with a non-empty QueryKey; null or empty makes GetData and
        /// UnSubscribe throw InvalidOperationException.
        /// </summary>
        private Func<SymbolData, bool> queryExists = (exObj) => !string.IsNullOrEmpty(exObj.QueryKey);
        
        private Func<SymbolData, string> querySelector = (exObj) => exObj.QueryKey;

        /// <summary>
        /// Outstanding GetData calls per key; the entry is left at 0 after the last UnSubscribe
        /// rather than removed.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Per-key bag holding the change subject and the endpoint subscription, so a single
        /// Dispose stops both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposables = new Dictionary<string, CompositeDisposable>();

        private Dictionary<string, IEnumerable<object>> L2symbols = new Dictionary<string, IEnumerable<object>>();

        #endregion
        public string ProviderID => "MktMakerDataProvider";

        /// <summary>
        /// State of connection
        /// </summary>
        public IObservable<EndPointState> ConnectionState => connectionState;

        
        /// <summary>
        /// Returns an IObservableCache&lt;MarketMakerQuoteData, string&gt; typed as object; callers
        /// asking for the same key get the same instance.
        /// </summary>
        public object GetData(SymbolData requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktMakerDataProvider), nameof(GetData),ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var queryKey = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktMakerDataProvider), nameof(GetData), ProviderID, queryKey);

            /// <summary>
            /// Cache to retrieve the data received from communicator
            /// </summary>
            var state = new ChangeAwareCache<MarketMakerQuoteData, string>();
            // Signals that state holds new changes; it is only wired up when this call is the
            // first for its key.
            var postChanges = new Subject<bool>();

            IObservableCache<MarketMakerQuoteData, string> retVal = null;
            CompositeDisposable disposables;

            lock (query)
            {
                // add to the user subscribe count
                subscriberCounter.TryGetValue(queryKey, out var currentSubscriberCount);
                // The count rises even when an existing cache is returned, so each GetData needs a
                // matching UnSubscribe. Example: two calls for "X" leave 2, and only the second
                // UnSubscribe closes the stream.
                subscriberCounter.AddOrUpdate(queryKey, currentSubscriberCount + 1);

                // returning existing filtered Observable cache to the user
                if (query.ContainsKey(queryKey))
                {
                    // Later callers share the running stream; the state and subject created above
                    // are dropped.
                    return query[queryKey];
                }
                if (!queryDisposables.ContainsKey(queryKey))
                {
                    queryDisposables.Add(queryKey, new CompositeDisposable());
                }
                // Added to the key's bag before the stream starts, so disposing the bag in
                // UnSubscribe also disposes the subject.
                postChanges.DisposeWith(queryDisposables[queryKey]);
                disposables = queryDisposables[queryKey];
                // Only true values on postChanges push a change set captured from the state cache.
                // The cache is built here, before any data arrives; the subject is made with the state above.
                retVal = postChanges.Where(x => x).Select(x => state.CaptureChanges()).AsObservableCache(true);

                // Stored while the lock is held, so a concurrent GetData for the same key finds
                // and reuses this cache.
                query.Add(queryKey, retVal);
            }

            // Started outside the lock: each message is applied to state by DataObserver, then
            // postChanges pushes the captured change set. The subscription joins the key's bag, so
            // the last UnSubscribe ends it.
            endPoint2.Send(new Dictionary<uint, string>{{1,queryKey}}).SubscribeOn(scheduler).Subscribe(x => { this.DataObserver(x, state); postChanges.OnNext(true); }).DisposeWith(disposables);

            return retVal;
        }

     

        /// <summary>
        /// Casts the shared cache; a TResult that is not a compatible IObservableCache type throws
        /// InvalidCastException.
        /// </summary>
        public TResult GetData<TResult>(SymbolData requestInfo) => (TResult)GetData(requestInfo);
        
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // Both lookups must yield the Dictionary<uint, string>/ExpandoObject endpoint type;
            // any other result becomes null through the as-cast, and Initialize returns false.
            endPoint = endPointManager.GetEndPoint("MktQueryEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;
            endPoint2 = endPointManager.GetEndPoint("MktL2EndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;

            if (endPoint == null || endPoint2 == null)
            {
                _logger.Error("{Class} : {Method}, MktQueryEndPoint or MktL2EndPoint is null.", nameof(MktMakerDataProvider), nameof(Initialize));
                return false;
            }

            var stateEndpoint2 = endPoint2 as IServerState;

            if (stateEndpoint2 != null)
            {
                // The BehaviorSubject subscribes as an observer, so new ConnectionState
                // subscribers get the latest endpoint state at once.
                stateEndpoint2.ConnectionState.Subscribe(connectionState);
            }
            return true;
        }

            /// <summary>
            /// Keys with no count are ignored; teardown happens only when the count read before
            /// decrementing is 1.
            /// </summary>
            public void UnSubscribe(SymbolData requestInfo)
            {
                if (!queryExists(requestInfo))
                {
                    _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktMakerDataProvider), nameof(Initialize), ProviderID);
                    throw new InvalidOperationException("Request must contains query for server.");
                }

                var queryKey = querySelector(requestInfo);

                lock (query)
                {
                if (subscriberCounter.TryGetValue(queryKey, out var currentSubscriberCount))
                {
                    subscriberCounter.AddOrUpdate(queryKey, currentSubscriberCount - 1);

                    if (currentSubscriberCount == 1)
                    {
                        // Sent before the local disposal, while the lock is still held, so no
                        // GetData can recreate the key partway through teardown.
                        endPoint2.Send(new Dictionary<uint, string>{{3,queryKey}});
                        if (query.ContainsKey(queryKey))
                        {
                            query[queryKey]?.Dispose();
                            query.Remove(queryKey);
                        }

                        if (queryDisposables.ContainsKey(queryKey))
                        {
                            queryDisposables[queryKey]?.Dispose();
                            queryDisposables.Remove(queryKey);
                        }
                    }
                }
                }
            }
    }
}
