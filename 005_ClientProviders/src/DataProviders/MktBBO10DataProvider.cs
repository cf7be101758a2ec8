/*
 * Streams level-2 book rows for a symbol key taken from SymbolData.QueryKey, sharing one
 * observable cache of L2Data among all subscribers of that key. The first GetData for a key sends
 * a subscribe request to the L2 endpoint. Each incoming flat message is regrouped into per-row
 * field sets through Helper.L2DatakeyValuePairs, and each row is merged into a ChangeAwareCache.
 * The change is then captured into the shared cache. A per-key counter tracks callers, and
 * UnSubscribe tears the key down when its last caller leaves. Initialize must run first; it sets
 * the endpoint and mirrors its connection state.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class MktBBO10DataProvider : IStreamableDataProvider<SymbolData>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Holds the shared cache for each active key. Callers after the first get the same
        /// instance.
        /// </summary>
        private Dictionary<string, IObservableCache<L2Data, string>> query = new Dictionary<string, IObservableCache<L2Data, string>>();

        private Func<ExpandoObject, IEnumerable<object>> dataSelector = (ExpandoObject exObj) => exObj.GetValueOrDefault<IEnumerable<object>>("TopicID");

        private Func<SymbolData, bool> queryExists = exObj => !string.IsNullOrEmpty(exObj.QueryKey);

        private Func<SymbolData, string> querySelector = exObj => exObj.QueryKey;
        /// <summary>
        /// Each GetData adds one for its key and each UnSubscribe takes one away, whether or not
        /// the cache already existed.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Groups each key's postChanges subject and endpoint subscription so they are disposed
        /// together.
        /// </summary>
        private readonly Dictionary<string, CompositeDisposable> queryDisposables = new Dictionary<string, CompositeDisposable>();
        private Dictionary<string, IEnumerable<object>> L2symbols = new Dictionary<string, IEnumerable<object>>();

        public string ProviderID => "MktBBO10DataProvider";

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint2;

        /// <summary>
        /// Starts as NotInitialized and stays there unless the endpoint implements IServerState.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.NotInitialized);

        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(SymbolData requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktBBO10DataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string key = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktBBO10DataProvider), nameof(GetData), ProviderID, key);
            // Built on every call but used only when the key is new. The closures below capture
            // it, giving one working cache per key.
            ChangeAwareCache<L2Data, string> state = new ChangeAwareCache<L2Data, string>();

            IObservableCache<L2Data, string> temp = null!;
            string[] splitTemp;
            Subject<bool> postChanges;
            CompositeDisposable disposables;
            lock (query)
            {
                // A missing key gives val 0, so the first caller stores 1.
                subscriberCounter.TryGetValue(key, out var val);
                subscriberCounter.AddOrUpdate(key, val + 1);
                if (query.ContainsKey(key))
                {
                    return query[key];
                }
                if (!queryDisposables.ContainsKey(key))
                {
                    queryDisposables.Add(key, new CompositeDisposable());
                }

                postChanges = new Subject<bool>();

                disposables = queryDisposables[key];
                postChanges.DisposeWith(disposables);
                // Each true on postChanges calls CaptureChanges, which hands over the changes made
                // since the last capture. AsObservableCache applies them to the shared cache, and
                // false values are ignored.
                temp = postChanges.Where(x => x).Select(x => state.CaptureChanges()).AsObservableCache();
                query.Add(key, temp);
            }
            var symbol = key;
            // Example: "ABC.XY-1" splits into ["ABC","XY","1"], so maker is "XY". A key with no
            // '.' or '-' gives maker "".
            splitTemp = symbol?.Split('.', '-');
            var maker = splitTemp != null && splitTemp.Length >= 2 ? splitTemp[1] : "";
            // Key 1 carries the subscribe request. ObserveOn puts all message handling, and every
            // change to state, on the single scheduler thread.
            var l2Data = endPoint2.Send(new Dictionary<uint, string>() { { 1, symbol } })
                .ObserveOn(scheduler)
                .SelectMany(update =>
               {
                   Dictionary<string, Dictionary<string, object>> updates = new Dictionary<string, Dictionary<string, object>>();
                   // Fields with a mapping are grouped by the mapped row and renamed to the mapped
                   // property, and unmapped fields are dropped. Example: fields a and b mapped to
                   // (R1, Bid) and (R1, Size) give {R1: {Bid, Size}}. Two fields mapped to the
                   // same row and property make Add throw.
                   foreach (var keyValuePair in (IDictionary<string, object>)update)
                   {
                       if (Helper.L2DatakeyValuePairs.TryGetValue(keyValuePair.Key, out var L2key))
                       {
                           if (!updates.TryGetValue(L2key.First, out var change))
                           {
                               change = new Dictionary<string, object>();
                               updates.Add(L2key.First, change);
                           }
                           change.Add(L2key.Second, keyValuePair.Value);
                       }
                   }
                   // SelectMany flattens the dictionary, so the subscriber below handles one row
                   // per call.
                   return updates;
               });

            l2Data.Subscribe(msg =>
            {
                // Example: maker "XY", symbol "ABC.XY-1" and row "R1" give "XY|ABC.XY-1/R1".
                var finalKey = maker + "|" + symbol + "/" + msg.Key;

                var tt = state.Lookup(finalKey);
                if (tt.HasValue)
                {
                    // The stored row is updated in place. Symbol, Maker and Type are taken from
                    // it, then every field is copied through SetValue. Add throws if the message
                    // already held one of these names.
                    var sd = tt.Value;

                    msg.Value.Add("Symbol", symbol);
                    msg.Value.Add("Maker", sd.Maker);
                    msg.Value.Add("Type", sd.L2DataType);

                    foreach (var keyValurPair in msg.Value)
                    {
                        sd.SetValue(keyValurPair.Key, keyValurPair.Value);
                    }
                    // Re-adding the same instance records the edit as an update for the next
                    // capture.
                    state.AddOrUpdate(sd, finalKey);
                }
                else
                {
                    // BidMMID takes the row key and MapKey the full cache key. JObject conversion
                    // fills only the L2Data members whose names match these fields.
                    msg.Value.Add("Symbol", symbol);
                    msg.Value.Add("Maker", maker);
                    msg.Value.Add("BidMMID", msg.Key);
                    msg.Value.Add("MapKey", finalKey);
                    // New rows are created from the message fields and then updated in place on
                    // later messages.
                    var sd = JObject.FromObject(msg.Value).ToObject<L2Data>();
                    state.AddOrUpdate(sd, finalKey);

                }

                // Signals once per row, so a message with three rows emits three separate change
                // sets.
                postChanges.OnNext(true);
            }).DisposeWith(disposables);
            // Returned empty; rows appear after the first endpoint message.
            return temp;
        }

        public TResult GetData<TResult>(SymbolData requestInfo)
        {
            // The cast throws InvalidCastException unless TResult is compatible with
            // IObservableCache<L2Data, string>.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            endPoint2 = endPointManager.GetEndPoint("MktL2EndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;
            if (endPoint2 == null)
            {
                _logger.Error("{Class} : {Method}, MktL2EndPoint is null.", nameof(MktBBO10DataProvider), nameof(Initialize));
                return false;
            }

            if (endPoint2 is IServerState serverState)
            {
                // Forwards the endpoint's states into connectionState.
                serverState.ConnectionState.Subscribe(connectionState);
            }

            return true;
        }

        public void UnSubscribe(SymbolData requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MktBBO10DataProvider), nameof(UnSubscribe), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string key = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MktBBO10DataProvider), nameof(UnSubscribe), ProviderID, key);

            lock (query)
            {
                // An unknown key changes nothing.
                if (subscriberCounter.TryGetValue(key, out var val))
                {
                    subscriberCounter.AddOrUpdate(key, val - 1);
                    // val is the count before the decrement, so teardown runs only when the last
                    // caller leaves.
                    if (val == 1)
                    {
                        if (query.ContainsKey(key))
                        {
                            // Key 3 carries the unsubscribe request for this key.
                            endPoint2.Send(new Dictionary<uint, string>() { { 3, key } });
                            var temp = query[key];
                            query.Remove(key);
                            // After the cache is removed, a later GetData for the key builds a new
                            // cache, state and subscription.
                            temp?.Dispose();
                        }
                        if (queryDisposables.ContainsKey(key))
                        {
                            var temp2 = queryDisposables[key];
                            queryDisposables.Remove(key);
                            // Disposes the key's postChanges subject and its endpoint
                            // subscription.
                            temp2?.Dispose();
                        }
                    }
                }
            }
        }
    }
}
