/*
 * Maintains a keyed cache of static-data records for each QueryKey, fed by the StaticDataEndPoint
 * and shared by reference among callers who ask for the same key. Under a lock on the query
 * dictionary, GetData counts subscribers and builds the cache and its disposables. It then sends
 * the request outside the lock and folds each server event into a ChangeAwareCache keyed by the
 * record's ID. A subject bridges the folded state into the cache, so the server subscription and
 * the subject can be disposed together through one CompositeDisposable. UnSubscribe decrements the
 * count and, at the last subscriber, resends the request and tears the entry down; a server
 * UnsubscriptionCompleted event also tears it down. Initialize must succeed before either method
 * is used.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class StaticDataProvider : Client.Providers.Interfaces.IStreamableDataProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// One event-loop thread shared by every query stream, so the fold below and the teardown
        /// inside it run one event at a time.
        /// </summary>
        readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        private Dictionary<string, IObservableCache<ExpandoObject, string>> query = new Dictionary<string, IObservableCache<ExpandoObject, string>>();
        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID");
        private Func<ExpandoObject, long> EventTypeSelector = exObj => exObj.GetValue<long>("EventType");
        private Func<ExpandoObject, IEnumerable<object>?> EventDataSelector = exObj => exObj.GetValue<IEnumerable<object>?>("EventData");

        private Func<ExpandoObject, bool> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");


        /// <summary>
        /// Counts GetData calls per key. Entries are decremented but never removed, so a key that
        /// dropped to zero restarts at one on its next request.
        /// </summary>
        Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        /// <summary>
        /// Holds, for each key, the subject and the server subscription so that both end with a
        /// single Dispose.
        /// </summary>
        Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        public string ProviderID => "StaticData";

        /// <summary>
        /// Starts as Disconnected and mirrors the endpoint's state once Initialize links them, so
        /// each new subscriber first receives the latest value.
        /// </summary>
        readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);
        public IObservable<EndPointState> ConnectionState => this.connectionState;

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)this.GetData(requestInfo);
        }

        public object? GetData(ExpandoObject requestInfo)
        {

            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(StaticDataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(StaticDataProvider), nameof(GetData), ProviderID, reqQuery);

            // Created on every call but used only when the key is new; for an existing key it is
            // simply dropped.
            Subject<ChangeAwareCache<ExpandoObject, string>> postChanges = new Subject<ChangeAwareCache<ExpandoObject, string>>();

            IObservableCache<ExpandoObject, string> source;
            CompositeDisposable disposables;

            lock (query)
            {
                // A missing key yields 0, so the first caller stores 1. Every call counts,
                // including those served from the cache below.
                subscriberCounter.TryGetValue(reqQuery, out int value);
                subscriberCounter.AddOrUpdate(reqQuery, value + 1);

                if (query.ContainsKey(reqQuery))
                {
                    return query[reqQuery];
                }

                if(!queryDisposable.ContainsKey(reqQuery))
                {
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each OnNext of the folded state is reduced to only the changes since the last
                // capture, which the observable cache then applies.
                source = postChanges
                    .Select(state => state.CaptureChanges())
                    .AsObservableCache(true);

                // Registering the subject in the key's CompositeDisposable ties its lifetime to
                // the same teardown as the server subscription added at the end of the method.
                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];
                query.Add(reqQuery, source);
            }

            // The request goes out after the lock is released. The cache is already registered, so
            // a concurrent caller for the same key receives it even before any data arrives.
            var sub = endPoint.Send(requestInfo)
                              .ObserveOn(scheduler)
                              .Scan(
                                   new ChangeAwareCache<ExpandoObject, string>(),
                                   (state, latest) =>
                                   {
                                       if (latest == null)
                                       {
                                           _logger.Error("{Class} : {Method}, ProviderID : {ProviderID} - Null value received from server in response of subscription.", nameof(StaticDataProvider), nameof(GetData), ProviderID);
                                           return state;
                                       }

                                       var msgType = (EventType)this.EventTypeSelector(latest);

                                       var data = this.EventDataSelector(latest);

                                       if (data == null)
                                       {
                                           _logger.Info("{Class} : {Method}, ProviderID : {ProviderID} - Null data received from server in response of subscription. Data : {Data}", nameof(StaticDataProvider), nameof(GetData), ProviderID, latest);
                                           return state;
                                       }

                                       // On Completed events the first payload element is a marker
                                       // string. A non-string first element makes the cast throw,
                                       // and an empty payload gives null, which falls to default.
                                       if (msgType == EventType.Completed)
                                       {
                                           switch (((string)data.FirstOrDefault()))
                                           {
                                               case "SubscriptionCompleted":
                                                   // The marker is removed so that only records reach
                                                   // the loop below.
                                                   data = data.Skip(1);
                                                   break;
                                               case "UnsubscriptionCompleted":
                                                   // This runs on the scheduler thread and takes the
                                                   // same lock that GetData and UnSubscribe hold. It
                                                   // also disposes this stream's own subscription.
                                                   lock (query)
                                                   {
                                                       // Removes the entry and disposes the key's
                                                       // subscription and subject, so callers' caches
                                                       // receive no further updates.
                                                       query.Remove(reqQuery);
                                                       // UnSubscribe may have already removed the key.
                                                       if (queryDisposable.TryGetValue(reqQuery, out var disposable))
                                                       {
                                                           disposable?.Dispose();
                                                           queryDisposable.Remove(reqQuery);
                                                       }
                                                   }
                                                   // Returning a fresh empty cache discards the
                                                   // collected state; capturing its changes yields
                                                   // nothing.
                                                   return new ChangeAwareCache<ExpandoObject, string>();
                                               case "Resynchronized":
                                               case "NavigationCompleted":
                                                   break;
                                               default:
                                                   break;
                                           }
                                       }

                                       // An empty payload, including a marker with nothing after
                                       // it, leaves the cache unchanged and emits an empty change
                                       // set.
                                       if (!data.Any()) return state;

                                       foreach (var item in data)
                                       {
                                           var exObj = item as ExpandoObject;
                                           // Records are upserted by their ID field, so a later
                                           // record with the same ID replaces the earlier one
                                           // instead of adding a row.
                                           state.AddOrUpdate(exObj, keySelector(exObj));
                                       }

                                       return state;
                                   })
                              .Subscribe(
                                   state => postChanges.OnNext(state),
                                   ex => postChanges.OnError(ex),
                                   () => postChanges.OnCompleted());

            // From here on, the server subscription ends together with the subject when the key is
            // torn down.
            sub.DisposeWith(disposables);

            return source;
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The endpoint must accept and return ExpandoObject; any other type leaves endPoint
            // null, and Initialize returns false.
            endPoint = endPointManager.GetEndPoint("StaticDataEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;

            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, StaticDataEndPoint is null.", nameof(StaticDataProvider), nameof(GetData));
                return false;
            }

            // Only endpoints implementing IServerState report connection changes; otherwise
            // ConnectionState stays Disconnected.
            if (endPoint is IServerState esp)
                esp.ConnectionState.Subscribe(connectionState);

            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
                throw new InvalidOperationException("Request must contains query for server.");

            var reqQuery = querySelector(requestInfo);

            lock (query)
            {
                // A key never requested is ignored. value is the count before the decrement: with
                // two subscribers, the first UnSubscribe stores 1 and keeps the stream, and the
                // second sees 1, stores 0 and tears everything down.
                if(subscriberCounter.TryGetValue(reqQuery, out int value))
                {
                    subscriberCounter.AddOrUpdate(reqQuery, value - 1);

                    if(value <= 1)
                    {
                        // On the last unsubscribe the same request is sent to the endpoint again,
                        // before the local teardown.
                        endPoint.Send(requestInfo);

                        if (query.ContainsKey(reqQuery))
                        {
                            // Disposing the cache and then the CompositeDisposable stops the
                            // server subscription and the subject for this key.
                            query[reqQuery]?.Dispose();
                            query.Remove(reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            queryDisposable[reqQuery]?.Dispose();
                            queryDisposable.Remove(reqQuery);
                        }
                    }
                }
            }
            
        }

    }
}
