/*
 * Builds lists of price bars per "QueryKey" from a server stream. GetData counts the caller and
 * creates a list fed by a subject, then looks up the symbol through SymbolDataProvider. Each
 * symbol it gets sends a request carrying the symbol, period, start and end times and a fresh
 * Guid, and the replies are folded into bars. Every subscription for a key, from every caller,
 * goes into one CompositeDisposable, so the last UnSubscribe for the key ends them all. The lock
 * on query guards the counter and the composites, and the first symbol found per key is kept for
 * the stop message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using NLog;
using static Client.Global.Extensions.ExpandoExtensions;

namespace Client.Providers.DataProviders
{
    public class OHLCDataProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// Symbol updates and server replies are both observed on this one thread, so the Scan
        /// state is touched only from it.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;

        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Disconnected);

        private Dictionary<string, IObservableList<OHLCData>> query = new Dictionary<string, IObservableList<OHLCData>>();

        private Func<ExpandoObject, bool> queryKeyExists = exObj => exObj.ExistsValue("QueryKey");
        private Func<ExpandoObject, string> queryKeySelector = exObj => exObj.GetValueOrDefault<string>("QueryKey");

        /// <summary>
        /// Callers per key. Each call gets its own list, but this count is shared by all callers of
        /// the key.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();

        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();

        /// <summary>
        /// First symbol found per key. TryAdd keeps the first one and later symbols do not replace
        /// it. UnSubscribe reads it for the stop message.
        /// </summary>
        private ConcurrentDictionary<string, SymbolData> querySymbolData = new ConcurrentDictionary<string, SymbolData>();

        public string ProviderID => nameof(OHLCDataProvider);

        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OHLCDataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException($"Request must contains query for server.");
            }

            var reqQuery = queryKeySelector(requestInfo);

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OHLCDataProvider), nameof(GetData), ProviderID, reqQuery);

            // Each call gets its own subject and list, even for a key that is already in use.
            var postChanges = new Subject<ChangeAwareList<OHLCData>>();

            IObservableList<OHLCData> x;
            CompositeDisposable disposables;

            lock (query)
            {
                //add the subscriber
                if (!subscriberCounter.TryGetValue(reqQuery, out var number))
                    number = 0;

                subscriberCounter.AddOrUpdate(reqQuery, number + 1);

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Each push of the ChangeAwareList emits, through CaptureChanges, the adds since
                // the previous push, and AsObservableList applies them.
                x = postChanges
                    .Select(state => state.CaptureChanges())
                    .AsObservableList();

                // The composite is captured here and reused after the lock is released.
                disposables = queryDisposable[reqQuery];
                postChanges.DisposeWith(disposables);
            }

            // Looked up after the lock is released. The symbol subscription and every server
            // subscription it starts share the key's composite.
            Helper.GetDataFromDataProvider<IObservableList<SymbolData>>("SymbolDataProvider", requestInfo)
                .Connect()
                .ObserveOn(scheduler)
                .DisposeMany()
                .Subscribe(symbolDataUpdate =>
                {
                    // Within one change set, the last Add with a non-null item, or the last
                    // AddRange with a non-null member, sets the symbol. Removals, replacements and
                    // other reasons are ignored.
                    SymbolData symbolData = null;
                    foreach (var item in symbolDataUpdate)
                    {
                        switch (item.Reason)
                        {
                            case ListChangeReason.Add:
                                if (item.Item.Current != null)
                                {
                                    symbolData = item.Item.Current;
                                }
                                break;
                            case ListChangeReason.AddRange:
                                symbolData = item.Range.FirstOrDefault(x => x != null);
                                break;
                            default:
                                break;
                        }
                    }

                    // No usable symbol in this change set, so no request is sent.
                    if (symbolData == null)
                        return;

                    querySymbolData.TryAdd(reqQuery, symbolData);
                    string period = requestInfo.GetValueOrDefault<string>("Period");
                    string startTime = requestInfo.GetValueOrDefault<string>("StartTime");
                    string endTime = requestInfo.GetValueOrDefault<string>("EndTime");


                    // Every change set that yields a symbol starts another request that feeds the
                    // same list. The Guid makes each request string distinct.
                    var response = endPoint.Send(new Dictionary<uint, string> { { 1, $"{symbolData.Symbol};{period};{startTime};{endTime};{Guid.NewGuid()}" } })
                                                .ObserveOn(scheduler);
                    // The state pairs the list callers see with an index of bars by timestamp
                    // string, so several prices in one second update a single bar.
                    response.Scan((new ChangeAwareList<OHLCData>(-1), new Dictionary<string, OHLCData>()), (state, latest) =>
                    {
                        if (latest != null)
                        {
                            if (latest.ExistsValue("Price"))
                            {
                                var dateTime = latest.GetValueOrDefault<string, object>("DateTime", null).ConvertMktTimeToDateTime();
                                var price = latest.GetValueOrDefault("Price", defaultValue: 0.0);

                                // Bars are keyed to the second. Example: prices 10, 12 and then 9
                                // in the same second give open 10, high 12, low 9 and close 9.
                                var strSearch = dateTime.ToString("yyyyMMddHHmmss");
                                if (state.Item2.ContainsKey(strSearch))
                                {
                                    var existingRecord = state.Item2[strSearch];
                                    // A null high or low is never replaced, because the lifted
                                    // comparison with null is false.
                                    if (existingRecord.HighIndicationPrice < price && existingRecord.HighIndicationPrice != null)
                                        existingRecord.HighIndicationPrice = price;
                                    if (existingRecord.LowIndicationPrice > price && existingRecord.LowIndicationPrice != null)
                                        existingRecord.LowIndicationPrice = price;
                                    existingRecord.Close = price;
                                }
                                else
                                {
                                    
                                    var newOHLCData = new OHLCData();
                                    newOHLCData.Open = price;
                                    newOHLCData.HighIndicationPrice = price;
                                    newOHLCData.LowIndicationPrice = price;
                                    newOHLCData.Close = price;
                                    // Parsing the key back drops any fraction of a second from the
                                    // bar time.
                                    newOHLCData.DateTime = DateTime.ParseExact(strSearch, "yyyyMMddHHmmss", null);
                                    state.Item2.Add(strSearch, newOHLCData);
                                    state.Item1.Add(newOHLCData);
                                }
                            }
                            else
                            {
                                // A message without Price is taken as a whole bar. It is not
                                // indexed, so later prices never merge into it.
                                var newOHLCData = new OHLCData();
                                newOHLCData.UpdateMarketDataWith(latest);
                                state.Item1.Add(newOHLCData);
                            }
                        }
                        else
                        {
                            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(OHLCDataProvider), nameof(GetData), ProviderID);
                        }
                        return state;
                    })
                        .Do(state => postChanges.OnNext(state.Item1), ex => postChanges.OnError(ex), () => postChanges.OnCompleted()
                        )
                        .Subscribe(_ => { }, ex => _logger.Error(ex, "{Class} : {Method}, ProviderID: {ProviderID} - Error in subscription stream.", nameof(OHLCDataProvider), nameof(GetData), ProviderID))
                        .DisposeWith(disposables);
                },
                ex => _logger.Error(ex, "{Class} : {Method}, ProviderID: {ProviderID} - Symbol lookup failed for {reqQuery}.", nameof(OHLCDataProvider), nameof(GetData), ProviderID, reqQuery)
                )
                .DisposeWith(disposables);

            // Returns at once. The list fills only after a symbol arrives and the server replies,
            // and the server stream's error or completion is passed on to the list.
            return x;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // Throws InvalidCastException unless TResult can hold the IObservableList<OHLCData>
            // that GetData returns.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast yields null both when the endpoint is missing and when its message types
            // differ, and either case returns false.
            endPoint = endPointManager.GetEndPoint("TssMktEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;

            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, TssMktEndPoint is null.", nameof(OHLCDataProvider), nameof(GetData));
                return false;
            }

            var serverState = endPoint as IServerState;
            serverState?
                .ConnectionState
                .Subscribe(connectionState);

            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                throw new InvalidOperationException($"Request must contains query for server.");
            }

            var reqQuery = queryKeySelector(requestInfo);

            lock (query)
            {
                // number is the count before this call. Teardown runs once it was one or less, and
                // an unknown key does nothing.
                if (subscriberCounter.TryGetValue(reqQuery, out var number))
                {
                    subscriberCounter.AddOrUpdate(reqQuery, number - 1);
                    if (number <= 1)
                    {
                        // A stop message is sent only if a symbol was found for the key. It
                        // carries the symbol, period, start and end fields without a Guid part.
                        querySymbolData.TryGetValue(reqQuery, out SymbolData symbolData);
                        string period = requestInfo.GetValueOrDefault<string>("Period");
                        string startTime = requestInfo.GetValueOrDefault<string>("StartTime");
                        string endTime = requestInfo.GetValueOrDefault<string>("EndTime");
                        if (symbolData != null)
                            endPoint.Send(new Dictionary<uint, string> { { 1, $"{symbolData.Symbol};{period};{startTime};{endTime}" } });
                        if (query.ContainsKey(reqQuery))
                        {
                            query[reqQuery]?.Dispose();
                            query.Remove(reqQuery);
                        }

                        if (queryDisposable.ContainsKey(reqQuery))
                        {
                            // Disposing the composite ends the symbol lookup, every server
                            // subscription and every subject created for the key by any caller.
                            queryDisposable[reqQuery]?.Dispose();
                            queryDisposable.Remove(reqQuery);
                        }
                    }
                }
            }
        }
    }
}
