/*
 * Streams time-and-sales prints per query key on top of two other providers. The symbol data
 * provider resolves the symbol, and the L1 quote provider supplies updates, of which only those
 * carrying a trade id become rows. Callers that share a key get the same observable list, and a
 * reference count decides when UnSubscribe tears down the Subject, the subscriptions and the
 * upstream L1 subscription. Locking the query dictionary guards every dictionary, and symbol
 * handling and row accumulation both run on one event-loop thread. Initialize must run before
 * GetData, which relies on the L1 provider that Initialize resolves.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using System.Text;
using Client.Communication;
using Client.MktLibBO.BusinessObjects;
using NLog;
using Client.Communication.Interfaces;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Client.Global.Extensions;
using Client.Communication.ProtocolChannel;

namespace Client.Providers.DataProviders
{
    public class TimeAndSalesProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// Symbol updates and the Scan both run on this one dedicated thread, so two updates never
        /// touch the accumulated list at the same time.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Holds "not established" until Initialize forwards the L1 provider's state into it. As a
        /// BehaviorSubject it replays the latest state to each new subscriber.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.CONNECTION_NOT_ESTABLISHED);
        private IStreamableDataProvider<ExpandoObject>? MktL1Provider;
        /// <summary>
        /// Holds the observable list handed out for each query key, and also serves as the lock
        /// object for every dictionary in this class.
        /// </summary>
        private Dictionary<string, IObservableList<TradeAndSalesData>> query = new Dictionary<string, IObservableList<TradeAndSalesData>>();

        /// <summary>
        /// Request keys are read from the ExpandoObject's QueryKey member.
        /// </summary>
        private Func<ExpandoObject, bool> queryKeyExists = exObj => exObj.ExistsValue("QueryKey");
        private Func<ExpandoObject, string> queryKeySelector = exObj => exObj.GetValueOrDefault<string?>("QueryKey");
        /// <summary>
        /// Counts, per key, the GetData calls not yet matched by UnSubscribe. The entry stays at
        /// zero after teardown.
        /// </summary>
        private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
        /// <summary>
        /// Holds, per key, the Subject and both subscriptions, so that UnSubscribe can dispose them
        /// together.
        /// </summary>
        private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
        private Dictionary<string, SymbolData> querySymbolData = new Dictionary<string, SymbolData>();
        public string ProviderID => "TimeAndSalesProvider";

        public IObservable<EndPointState> ConnectionState => connectionState;

        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(TimeAndSalesProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = queryKeySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(TimeAndSalesProvider), nameof(GetData), ProviderID, reqQuery);

            Subject<ChangeAwareList<TradeAndSalesData>> postChanges = new Subject<ChangeAwareList<TradeAndSalesData>>();

            IObservableList<TradeAndSalesData>? observableData;
            CompositeDisposable disposables;

            lock (query)
            {
                // Counts every call, including calls that reuse an existing list. A missing key
                // yields 0, so the first call stores 1.
                subscriberCounter.TryGetValue(reqQuery, out int count);
                subscriberCounter.AddOrUpdate(reqQuery, count + 1);

                // Later callers get the shared list and create no new subscriptions.
                if (query.ContainsKey(reqQuery))
                {
                    return query[reqQuery];
                }

                if (!queryDisposable.ContainsKey(reqQuery))
                {
                    queryDisposable.Add(reqQuery, new CompositeDisposable());
                }

                // Every state pushed into postChanges is the same ChangeAwareList. CaptureChanges
                // returns only the changes since the last capture, so each emission adds one row
                // to the list.
                observableData = postChanges
                        .Select(state => state.CaptureChanges())
                        .AsObservableList()!;

                postChanges.DisposeWith(queryDisposable[reqQuery]);
                disposables = queryDisposable[reqQuery];

                query.Add(reqQuery, observableData);
            }

            // The symbol lookup runs first, and the quote subscription is created only after a
            // symbol arrives.
            Helper.GetDataFromDataProvider<IObservableList<SymbolData>>("SymbolDataProvider", requestInfo)
                            .Connect()
                            .ObserveOn(scheduler)
                            .Subscribe(
                            symbolDataUpdate =>
                            {
                                SymbolData? symbolData = null;

                                // Within one change set the last Add or AddRange wins. Removals
                                // and other reasons are ignored, and a batch with no symbol
                                // returns without subscribing to quotes.
                                foreach (Change<SymbolData> change in symbolDataUpdate)
                                {
                                    switch (change.Reason)
                                    {
                                        case ListChangeReason.Add:
                                            if (change.Item.Current != null)
                                            {
                                                symbolData = change.Item.Current;
                                            }
                                            break;
                                        case ListChangeReason.AddRange:
                                            symbolData = change.Range.FirstOrDefault(x => x != null);
                                            break;
                                    }
                                }

                                if (symbolData is null)
                                    return;

                                lock (query)
                                {
                                    // Recorded under the lock because UnSubscribe also modifies
                                    // this dictionary.
                                    querySymbolData.Add(reqQuery, symbolData);
                                }


                                ((IDataProvider<ExpandoObject>)MktL1Provider!).GetData<IObservable<CurrentAndUpdated<L1QuoteData>>>(requestInfo)
                                    .Where(latest => (!string.IsNullOrEmpty(latest.Update.TradeId) || (!string.IsNullOrEmpty(latest.Update.PrePostMarketTradeId))))
                                    .Select(latest =>
                                    {
                                        // Each row copies the full Current snapshot. The Where
                                        // above keeps only updates that carry a regular or
                                        // pre/post-market trade id.
                                        TradeAndSalesData tnsdata = new TradeAndSalesData();
                                        tnsdata.UpdateWith(latest.Current);
                                        return tnsdata;
                                    })
                                    .ObserveOn(scheduler)
                                    .Scan(new ChangeAwareList<TradeAndSalesData>(-1), (state, tradeAndSalesData) =>
                                    {
                                        // Errors are logged and the state is returned unchanged,
                                        // so one bad print does not end the stream. A
                                        // TradeCondition shorter than two characters, or one with
                                        // an odd number of remaining digits, throws in Substring
                                        // and lands here.
                                        try
                                        {
                                            if (tradeAndSalesData is null)
                                            {
                                                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(TimeAndSalesProvider), nameof(GetData), ProviderID);
                                                return state;
                                            }
                                            StringBuilder sb = new StringBuilder();
                                            string hex = tradeAndSalesData.TradeCondition;
                                            if (hex is not null)
                                            {
                                                // Drops a two-character prefix and turns each
                                                // following pair of hex digits into one character.
                                                // For example, 0x4142 becomes 4142, then 41 gives A
                                                // and 42 gives B, so TradeCondition becomes AB.
                                                var newhex = hex.Substring(2);
                                                for (int i = 0; i < newhex.Length; i += 2)
                                                {
                                                    string hs = newhex.Substring(i, 2);
                                                    sb.Append(Convert.ToChar(Convert.ToUInt32(hs, 16)));
                                                }
                                                tradeAndSalesData.TradeCondition = sb.ToString();
                                            }

                                            state.Add(tradeAndSalesData);
                                            return state;
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Error("{Class} : {Method}, Time and Sales Exception: {ex} latest data was {Data}.", nameof(TimeAndSalesProvider), nameof(GetData), ex.Message, Encoding.ASCII.GetString(JsonChannel.Instance.Serialize(tradeAndSalesData!)));

                                            return state;
                                        }
                                    }).Do(state => postChanges.OnNext(state))
                                    .Subscribe()
                                    .DisposeWith(disposables);
                            },
                            ex => _logger.Error(ex, "{Class} : {Method}, ProviderID: {ProviderID} - Symbol lookup failed for {reqQuery}.", nameof(TimeAndSalesProvider), nameof(GetData), ProviderID, reqQuery))
                            .DisposeWith(disposables);

            // Returned as soon as it is wired up. Rows appear once the symbol lookup and the quote
            // stream produce data.
            return observableData;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // Throws InvalidCastException unless TResult is compatible with the returned
            // IObservableList of TradeAndSalesData.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The L1 provider is looked up only while unset, and later calls reuse it.
            if (MktL1Provider is null)
            {
                MktL1Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<ExpandoObject>>("MktL1Provider");

                if (MktL1Provider is null)
                {
                    _logger.Error("{Class} : {Method}, MktL1Provider is null.", nameof(TimeAndSalesProvider), nameof(Initialize));

                    return false;
                }
            }

            // Forwards the L1 provider's connection state into this provider's BehaviorSubject.
            MktL1Provider.ConnectionState.Subscribe(connectionState);
            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = queryKeySelector(requestInfo);

            lock(query)
            {
                // Symbol data for the key is dropped on every call, even when other subscribers to
                // the key remain.
                if (querySymbolData.TryGetValue(reqQuery, out SymbolData? symbolData))
                {
                    querySymbolData.Remove(reqQuery);
                }

                // With no counter entry, nothing is torn down.
                if (subscriberCounter.TryGetValue(reqQuery, out int count))
                {
                    subscriberCounter.AddOrUpdate(reqQuery, count - 1);

                    // count holds the value before the decrement. With two subscribers, the first
                    // call leaves 1 and keeps everything, and the second call sees 1 and tears
                    // down.
                    if (count <= 1)
                    {
                        if (MktL1Provider is not null)
                        {
                            ((IStreamableDataProvider<ExpandoObject>)MktL1Provider).UnSubscribe(requestInfo);
                        }

                        if (query.ContainsKey(reqQuery))
                        {
                            // Disposing the list and then the CompositeDisposable ends the Subject
                            // and both subscriptions for this key.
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
