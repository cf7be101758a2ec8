/*
 * Provides order-book (L2Data) streams per QueryKey, with one shared observable cache per key and
 * a count of callers for each key. Initialize must first resolve the L2 endpoint, and it also
 * forwards that endpoint's connection state. For a new key, GetData sends the subscribe request
 * and folds incoming ExpandoObject messages with Scan into one ChangeAwareCache. That cache's
 * captured changes are pushed through a subject into the shared cache. UnSubscribe decrements the
 * count and, at the last caller, sends the unsubscribe request and disposes the cache, the subject
 * and the stream subscription. Locking on query guards all per-key dictionaries.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;


namespace Client.Providers.DataProviders
{
    /// <summary>
    /// Order Book Provider Class
    /// </summary>
    public class MktOrderBookProvider : IStreamableDataProvider<SymbolData>
    {
        #region Private Members

        private readonly Logger _logger = LogManager.GetLogger("ClientProviderLogger");

        private ICommunicationEndPoint<Dictionary<uint,string>, ExpandoObject> endPoint;

        /// <summary>
        /// One background thread on which every key's endpoint subscription is made.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        
        /// <summary>
        /// Shared cache per QueryKey, present from the first GetData until the UnSubscribe that
        /// reads a count of 1 for that key.
        /// </summary>
        private Dictionary<string, IObservableCache<L2Data,string>> query = new Dictionary<string, IObservableCache<L2Data,string>>();

        /// <summary>
        /// Messages without CustomOrderBook pass through Scan and leave the cache unchanged.
        /// </summary>
        private Func<ExpandoObject, bool> orderBookInfoSelectorExist = (exObj) => exObj.ExistsValue("CustomOrderBook");
        
        private Func<ExpandoObject, ExpandoObject> orderBookInfoSelector = (exObj) => exObj.GetValue<ExpandoObject>("CustomOrderBook");
        
        /// <summary>
        /// Key under which an order-book entry is stored, replaced or removed in the cache.
        /// </summary>
        private Func<ExpandoObject, string> orderBookInfoKeySelector = (exObj) => exObj.GetValue<string>("CustomOrderBookMapKey");
        
        private Func<ExpandoObject, long> orderBookInfoEventTypeSelector = (exObj) => exObj.GetValue<long>("CustomOrderBookEventType");
        
        /// <summary>
        /// Map whose values each carry an entries_name list and a TagName dictionary of field
        /// values.
        /// </summary>
        private Func<ExpandoObject, ExpandoObject> orderBookInfoEventDataSelector = (exObj) => exObj.GetValue<ExpandoObject>("CustomOrderBookMap");
        
        private Func<SymbolData, bool> queryKeyExists = (exObj) => !string.IsNullOrEmpty(exObj.QueryKey);
        private Func<SymbolData, string> queryKeySelector = (exObj) => exObj.QueryKey;

        /// <summary>
        /// Outstanding GetData calls per key; the entry stays at 0 after the last UnSubscribe
        /// instead of being removed.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Per-key bag holding the subject and the stream subscription, so a single Dispose ends
        /// both.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// Closed until Initialize links it to an endpoint that implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Closed);

        #endregion
        public string ProviderID => "MktOrderBookProvider";

        public IObservable<EndPointState> ConnectionState => connectionState;

        /// <summary>
        /// Returns an IObservableCache&lt;L2Data, string&gt; typed as object; every caller for the
        /// same key gets the same instance.
        /// </summary>
        public object GetData(SymbolData requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktOrderBookProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("MktOrderBookProvider :GetData Request must contains query for server.");
            }
            IObservableCache<L2Data, string> retValObserverCache = null;


            var queryKey = queryKeySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktOrderBookProvider), nameof(GetData), ProviderID, queryKey);
            var exchange = queryKey.Substring(queryKey.IndexOf(".") + 1, queryKey.IndexOf("-") - queryKey.IndexOf(".") - 1);

            // Carries the running ChangeAwareCache from Scan; each value received is asked for the
            // changes made since its last capture.
            var postChanges = new Subject<ChangeAwareCache<L2Data, string>>();
            CompositeDisposable disposables;
            
            lock (query)
            {
                // add to the user subscribe count
                subscriberCounter.TryGetValue(queryKey, out var currentSubscriberCount);
                _logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);
                // Incremented on every call, even when an existing cache is returned, so each
                // GetData needs one UnSubscribe. Example: three calls for a key leave 3, and only
                // the third UnSubscribe reads 1 and ends the stream.
                subscriberCounter.AddOrUpdate(queryKey, currentSubscriberCount + 1);

                _logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);
                _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(MktOrderBookProvider), nameof(GetData), queryKey, currentSubscriberCount);
                // returning existing filtered Observable cache to the user
                if (query.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);
                    // When the key is already served, the subject created above is dropped and
                    // never used.
                    return query[queryKey];
                }
                if (!queryDisposable.ContainsKey(queryKey))
                {
                    _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);
                    queryDisposable.Add(queryKey, new CompositeDisposable());
                }

                // postChanges is a plain Subject that drops values when nothing is subscribed, so
                // the cache is attached here, before the endpoint stream starts.
                retValObserverCache = postChanges.Select(postChanges => postChanges.CaptureChanges()).AsObservableCache();

                // Disposing the key's bag disposes this subject; a later OnNext on it then throws
                // ObjectDisposedException, which the stream below catches.
                postChanges.DisposeWith(queryDisposable[queryKey]);
                disposables = queryDisposable[queryKey];

                _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);

                // Added while the lock is held, so a concurrent call for the same key reuses this
                // cache.
                query.Add(queryKey, retValObserverCache);
                
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(MktOrderBookProvider), nameof(GetData), queryKey);
            }

            // Scan seeds one ChangeAwareCache per key, and DataObserver changes and returns that
            // same instance for every message, so changes build up until the next CaptureChanges.
            // The subscription is made on scheduler and joins the key's bag. An exception inside
            // DataObserver ends the stream and is only logged by the error handler.
            endPoint.Send(new Dictionary<uint, string> { { 1, queryKey } }).SubscribeOn(scheduler).Scan(new ChangeAwareCache<L2Data, string>(), (state, exObj) => DataObserver(state, exObj)).Do(state =>
            {
                try
                {
                    // Each emission passes the same cache object, so the selector's CaptureChanges
                    // returns only what changed since the previous emission. Example: if two
                    // messages each add a different key, the second capture holds just the second
                    // add.
                    postChanges.OnNext(state);
                }
                catch (ObjectDisposedException)
                {
                    // Reached when OnNext hits a subject already disposed by UnSubscribe; the
                    // message is dropped instead of ending the stream with an error.
                    _logger.Warn("{Class} : {Method}, stream was disposed.", nameof(MktOrderBookProvider), nameof(GetData));
                }
            }).Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, Data stream for {reqQuery} ended with an error.", nameof(MktOrderBookProvider), nameof(GetData), queryKey)).DisposeWith(disposables);
            
            // filter and return only the channels associated with the subscription ID passed by the user
            return retValObserverCache;


            // Applies one message to the cache by building an L2Data from the CustomOrderBook map
            // and then adding, clearing or removing according to the event type. It returns the
            // same cache instance back to Scan.
            ChangeAwareCache<L2Data, string> DataObserver(ChangeAwareCache<L2Data, string> state, ExpandoObject exObj)
            {
                             

                    if (orderBookInfoSelectorExist(exObj))
                {
                    ExpandoObject airObj = exObj.GetValue<ExpandoObject>("CustomOrderBook");
                    // The list holds only this one object, so the loop below runs once per
                    // message.
                    var kObjList = new List<ExpandoObject>();
                    kObjList.Add(airObj);
                    foreach (ExpandoObject obj in kObjList)
                    {

                        string customChannel = obj.GetValue<string>("CustomChannel");

                        string itemName = obj.GetValue<string>("ItemName");

                        {
                            ExpandoObject orderBookDataMap;
                            string itemKey;
                            long type;

                            // The map key decides which cache entry is added, updated or removed.
                            // The event type picks the action: 1 add or update, 2 clear, 3 remove.
                            // Any other type throws, which ends the stream and is logged.
                            itemKey = orderBookInfoKeySelector(obj);
                            type = orderBookInfoEventTypeSelector(obj);
                            orderBookDataMap = orderBookInfoEventDataSelector(obj);
                            // One L2Data is filled per message, and that instance is what gets
                            // stored under itemKey.
                            var data = new L2Data();

                            foreach (dynamic d in orderBookDataMap)
                            {

                                ExpandoObject mapObject = d.Value;
                                // Split(",") turns a value such as "bid,ask" into two names, and
                                // each is set as L2DataType in turn.
                                string entries = mapObject.GetValue<string>("entries_name");

                                foreach (string s in entries.Split(","))
                                {
                                    data.L2DataType = s;

                                    // Copies every TagName pair onto data through SetValue, keyed
                                    // by the tag name.
                                    mapObject.GetValue<Dictionary<string,object>>("TagName").ToList().ForEach(tag => data.SetValue(tag.Key, tag.Value));

                                switch (type)
                                {

                                    case 1:
                                        // Stores data under itemKey, replacing any earlier entry
                                        // with that key.
                                        state.AddOrUpdate(data, itemKey);
                                        break;
                                    case 2:
                                        // Empties the whole cache, every key and not only itemKey,
                                        // and the next capture carries the removals.
                                        state.Clear();
                                        break;

                                    case 3:
                                        // Removes only itemKey; the data built above is not used
                                        // in this case.
                                        state.Remove(itemKey);
                                        break;
                                        
                                    default:
                                        throw new InvalidOperationException("No value present for Stream");

                                    }
                                return state;
                                }
                            }
                        }
                        
                    }
                }
                // A message without CustomOrderBook returns the cache unchanged, so Scan emits the
                // same object with no new changes.
                return state;

            }
        }
        /// <summary>
        /// Casts the shared cache; a TResult that is not a compatible IObservableCache type throws
        /// InvalidCastException.
        /// </summary>
        public TResult GetData<TResult>(SymbolData requestInfo) => (TResult)GetData(requestInfo);

         public bool Initialize(IReadOnlyEndPointManager endPointManager)
         {
                // If the lookup fails or returns another endpoint type, the as-cast gives null and
                // Initialize returns false, leaving endPoint unset for GetData.
                endPoint = endPointManager.GetEndPoint("MktL2EndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;
                if (endPoint == null)
                {
                    _logger.Error("{Class} : {Method}, MktL2EndPoint is null.", nameof(MktOrderBookProvider), nameof(Initialize));
                    return false;
                }
                var stateEndPoint = endPoint as IServerState;
                if (stateEndPoint != null)
                {
                    // Forwarding lets the BehaviorSubject replay the latest endpoint state to new
                    // ConnectionState subscribers.
                    stateEndPoint.ConnectionState.Subscribe(connectionState);
                }
                return true;          
        }


        /// <summary>
        /// Keys with no count do nothing. Teardown happens only when the count read before
        /// decrementing is 1: a count going from 2 to 1 keeps the stream, and one going from 1 to 0
        /// ends it.
        /// </summary>
        public void UnSubscribe(SymbolData requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, {ProviderID} - Request must contains query for server.", nameof(MktOrderBookProvider), nameof(UnSubscribe), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var queryKey = queryKeySelector(requestInfo);

            lock (query)
            {
                if (subscriberCounter.TryGetValue(queryKey, out var currentSubscriberCount))
                {
                    _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                    subscriberCounter.AddOrUpdate(queryKey, currentSubscriberCount - 1);

                    _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                    _logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey, currentSubscriberCount);

                    if (currentSubscriberCount == 1)
                    {
                        // Tells the endpoint to stop before the local disposal, while the lock is
                        // held, so no GetData can recreate the key partway through teardown.
                        endPoint.Send(new Dictionary<uint, string> { {3,queryKey} });

                        if ((query.ContainsKey(queryKey)))
                        {
                            {
                                _logger.Debug("{Class} : {Method}, Disposing the data for {reqQuery} from cache.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                                // Disposes the shared cache that every caller of this key
                                // received.
                                query[queryKey]?.Dispose();
                                _logger.Info("{Class} : {Method}, Disposed the data for {reqQuery} from cache.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);

                                _logger.Debug("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                                query.Remove(queryKey);
                                _logger.Info("{Class} : {Method}, Removing the data for {reqQuery} from cache.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                            }

                        }
                        if (queryDisposable.ContainsKey(queryKey))
                        {
                            {
                                _logger.Debug("{Class} : {Method}, Disposing the Composite data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                                // Disposes the subject and the endpoint subscription, so Scan
                                // stops and no further changes reach the disposed cache.
                                queryDisposable[queryKey]?.Dispose();
                                _logger.Info("{Class} : {Method}, Disposed the Composite data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);

                                _logger.Debug("{Class} : {Method}, Removing the Composite data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                                queryDisposable.Remove(queryKey);
                                _logger.Info("{Class} : {Method}, Removed the Composite data for {reqQuery}.", nameof(MktOrderBookProvider), nameof(UnSubscribe), queryKey);
                            }
                        }


                    }
                }

            }
        }
    }

}
