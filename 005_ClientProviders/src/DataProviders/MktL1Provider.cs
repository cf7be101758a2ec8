/*
 * Keeps one shared live stream of level-one quote data per query key, counting how many callers
 * use each key so the server streams are only torn down when the last one leaves. GetData looks
 * the query up in SymbolDataProvider, then sends two requests to the "MktEndPoint" endpoint for
 * that symbol: the plain symbol and the symbol with "-TA". It folds both reply streams into one
 * shared state object that is pushed into a per-key BehaviorSubject. UnSubscribe reverses this on
 * the single event-loop scheduler: it sends stop requests, removes the cached subject and disposes
 * the endpoint subscriptions. Initialize must run first, since it sets the endpoint used by both
 * methods and forwards the endpoint's connection state.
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
using System.Threading;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using NLog;
using static Client.MktLibBO.BusinessObjects.MktLibCommAndBOEnums;

namespace Client.Providers.DataProviders
{
    /// <summary>
    /// This class offers L1 information
    /// </summary>
    internal class MktL1Provider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// This scheduler makes sure that all operation is done on one thread, thereby preserving thread safety
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Cache
        /// </summary>
        private ConcurrentDictionary<string, SubjectBase<CurrentAndUpdated<L1QuoteData>>> query = new ConcurrentDictionary<string, SubjectBase<CurrentAndUpdated<L1QuoteData>>>();

        /// <summary>
        /// Dependent Conctainer
        /// </summary>
        private ConcurrentDictionary<string, CompositeDisposable> queryDisposables = new ConcurrentDictionary<string, CompositeDisposable>();

        /// <summary>
        /// Cache
        /// </summary>
        private ConcurrentDictionary<string, int> subscriberCounter = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Query Key
        /// </summary>
        private Func<ExpandoObject, bool> queryExists = (exObj) => exObj.ExistsValue("QueryKey");

        /// <summary>
        /// Query Key
        /// </summary>
        private Func<ExpandoObject, string?> querySelector = (exObj) => exObj.GetValueOrDefault<string?>("QueryKey");

        #region Socket Handling

        /// <summary>
        /// Connection State Selector delegate.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Closed);

        /// <summary>
        /// End point to be connected
        /// </summary>
        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;

        #endregion Socket Handling

        #region Local copies

        /// <summary>
        /// Symbol Dictionary.
        /// </summary>
        private ConcurrentDictionary<string, SymbolData> querySymbolData = new ConcurrentDictionary<string, SymbolData>();

        #endregion Local copies

        #region Provider Methods

        /// <summary>
        /// Returns ProvidId.
        /// </summary>
        public string ProviderID => "MktL1Provider";

        /// <summary>
        /// Returns Connection Status
        /// </summary>
        public IObservable<EndPointState> ConnectionState => this.connectionState;

        /// <summary>
        /// This method returns L1 information based on query in request info
        /// </summary>
        /// <param name="requestInfo">Query Key</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">Throws when query key is missing.</exception>
        public object GetData(ExpandoObject requestInfo)
        {
            // A request without a "QueryKey" entry is rejected before any counter or cache is
            // touched, so a failed call leaves no bookkeeping behind.
            if (!this.queryExists(requestInfo))
            {
                this._logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", "MktL1Provider", "GetData", this.ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            // The same key is used for the subscriber counter, the subject cache, the disposable
            // container and the stored symbol. These four dictionaries must stay keyed alike,
            // because UnSubscribe cleans them up together.
            var reqQuery = this.querySelector(requestInfo);
            this._logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", "MktL1Provider", "GetData", this.ProviderID, reqQuery);
            L1QuoteData data = new L1QuoteData();
            CurrentAndUpdated<L1QuoteData> exState = new CurrentAndUpdated<L1QuoteData>();
            BehaviorSubject<CurrentAndUpdated<L1QuoteData>>? queryFilter = null;
            int subscriberCount;
            this.subscriberCounter.TryGetValue(reqQuery, out subscriberCount);
            this._logger.Debug("{Class} : {Method}, Subscribing data for {reqQuery}.", "MktL1Provider", "GetData", reqQuery);
            // AddOrUpdate returns the new count, so subtracting one gives the count before this
            // call. For a first caller the entry is created at 1 and the result is 0. A second
            // caller raises it to 2 and gets 1.
            subscriberCount = this.subscriberCounter.AddOrUpdate(reqQuery, 1, (key, count) => count + 1) - 1;
            this._logger.Info("{Class} : {Method}, Subscribed data for {reqQuery}.", "MktL1Provider", "GetData", reqQuery);
            this._logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", "MktL1Provider", "GetData", reqQuery, subscriberCount);
            // Reached on a cache hit after the counter has already been raised. Each GetData,
            // whether it hits the cache or not, therefore needs a matching UnSubscribe before
            // teardown can happen.
            if (this.query.ContainsKey(reqQuery))
            {
                this._logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", "MktL1Provider", "GetData", reqQuery);
                return this.query[reqQuery];
            }

            // The container is created before the lookup starts so the lookup callback can attach
            // the endpoint subscriptions to it. UnSubscribe removes and disposes it, and the
            // callback checks for that.
            if (!this.queryDisposables.ContainsKey(reqQuery))
            {
                this._logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqQuery}.", "MktL1Provider", "GetData", reqQuery);
                this.queryDisposables.AddOrUpdate(reqQuery, new CompositeDisposable());
            }
            data.Symbol = this.querySelector(requestInfo);
            // Trim removes dots only at the two ends. For example "..X." becomes "X", while a dot
            // in the middle stays.
            data.OMSSymbol = data.Symbol.Trim('.');
            // Current and Update start as the same instance, so the first Scan step changes the
            // seed object that the BehaviorSubject already holds.
            exState.Current = data;
            exState.Update = data;
            // A BehaviorSubject replays its latest value, so every subscriber, including later
            // cache-hit callers, first receives the seeded symbol and then any merged updates.
            queryFilter = new BehaviorSubject<CurrentAndUpdated<L1QuoteData>>(exState);

            this._logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", "MktL1Provider", "GetData", reqQuery);
            // The subject is cached before the symbol lookup runs, so calls for the same key that
            // arrive while the lookup is pending get this same subject back.
            this.query.AddOrUpdate(reqQuery, queryFilter);
            this._logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", "MktL1Provider", "GetData", reqQuery);
            // Step 1:
            // Get the response from Server.
            // The Server will always send response.
            // The Client will process the response accordingly.
            Helper.GetDataFromDataProvider<IObservableList<SymbolData>>("SymbolDataProvider", requestInfo).Connect(null)
                .SubscribeOn(this.scheduler)
                .Subscribe(symbolDataUpdate =>
                {
                    // Of each change set only Add and AddRange are used, and later changes
                    // override earlier ones. With an Add of A followed by an AddRange of [null,
                    // B], the result is B. Removals and other reasons are ignored.
                    SymbolData? symbolData = null;

                    foreach (var change in symbolDataUpdate)
                    {
                        switch (change.Reason)
                        {
                            case ListChangeReason.Add:
                                if (change.Item.Current is not null)
                                {
                                    symbolData = change.Item.Current;
                                }

                                break;

                            case ListChangeReason.AddRange:
                                symbolData = change.Range.FirstOrDefault(x => x is not null);
                                break;
                        }
                    }
                    // If no symbol is resolved, no server request is sent and the subject keeps
                    // emitting only its seed value.
                    if (symbolData is null)
                    {
                        return;
                    }
                    // Step 1: Store query for L1 Quote
                    this.querySymbolData.TryAdd(reqQuery, symbolData);

                    // Dependent item for L1QuoteData
                    CompositeDisposable? compositeDisposableContainer;

                    // A missing or disposed container means UnSubscribe has already torn this key
                    // down. Returning here keeps a late lookup result from opening server streams
                    // that nothing would stop.
                    if (!this.queryDisposables.TryGetValue(reqQuery, out compositeDisposableContainer) || compositeDisposableContainer.IsDisposed)
                    {
                        return;

                    }
                    // The Scan seed is the same exState object used by the trade-analysis stream
                    // below, so both streams change one shared state. Each reply is merged into
                    // the accumulated Current, and Update is rebuilt so it holds only that reply's
                    // fields.
                    this.endPoint.Send(new Dictionary<uint, string>() { { (uint)CFERequestCommand.GetL1Quote, symbolData.Symbol } })
                                                .SubscribeOn(this.scheduler)
                                                .Scan(exState, (state, latest) =>
                                                {
                                                    // A null reply re-emits the unchanged state, so
                                                    // subscribers still receive a value but nothing in
                                                    // it changes.
                                                    if (latest == null)
                                                    {
                                                        this._logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", "MktL1Provider", "GetData", this.ProviderID);
                                                        return state;
                                                    }
                                                    // Step 1: Update current item.
                                                    state.Current.UpdateMarketDataWith(latest);
                                            // Step 2: Update incremental item.
                                            state.Update = new L1QuoteData();
                                            state.Update.UpdateMarketDataWith(latest);
                                            // The display fields are recalculated only when the
                                            // reply carries a non-empty ClientIdentity. Other
                                            // replies leave the Display values as they were.
                                            if (latest is not null && !string.IsNullOrEmpty(state.Update.ClientIdentity))
                                            {
                                                this.UpdateOverwrittenDisplayValues(state);
                                            }

                                            return state;

                                        }).Subscribe(queryFilter).DisposeWith(compositeDisposableContainer);
                    // Request for TradeAnalysis
                    this.endPoint.Send(new Dictionary<uint, string>() { { (uint)CFERequestCommand.GetL1Quote, symbolData.Symbol + "-TA" } })
                                                    .SubscribeOn(this.scheduler)
                                                    .Scan(exState, (state, latest) =>
                                                    {
                                                        // This handler serves the "-TA" request for the same
                                                        // symbol and merges into the same state. Its replies
                                                        // go through the same null guard and ClientIdentity
                                                        // check.
                                                        if (latest == null)
                                                        {
                                                            this._logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", "MktL1Provider", "GetData", this.ProviderID);
                                                            return state;
                                                        }
                                                        // Step 1: Update current item.
                                                        state.Current.UpdateMarketDataWith(latest.Where(x => x.Key == "Vwap"));
                                                        // Step 2: Update incremental item.
                                                        state.Update = new L1QuoteData();
                                                        state.Update.UpdateMarketDataWith(latest.Where(x => x.Key == "Vwap"));
                                                        if (latest is not null && !string.IsNullOrEmpty(state.Update.ClientIdentity))
                                                        {
                                                            this.UpdateOverwrittenDisplayValues(state);
                                                        }

                                                        return state;

                                                    }).Subscribe(queryFilter).DisposeWith(compositeDisposableContainer);

                },
                ex => this._logger.Error(ex, "{Class} : {Method}, ProviderID: {ProviderID} - Symbol lookup failed for {reqQuery}.", "MktL1Provider", "GetData", this.ProviderID, reqQuery));

            // The subject is returned at once, before the lookup or any server reply has arrived.
            // Callers observe it rather than wait for data.
            return queryFilter;
        }

        /// <summary>
        /// Updates Overwritten values
        /// </summary>
        /// <param name="state">State</param>
        private void UpdateOverwrittenDisplayValues(CurrentAndUpdated<L1QuoteData> state)
        {
            // Which source feeds the display fields is decided only from the timestamps in the
            // latest reply (Update), and the chosen source is copied on both Current and Update.
            // With nullable times, a comparison is false if either side is null. So the regular
            // fields win only when their time is strictly later, or present while the
            // pre/post-market time is absent. A tie, both absent, or only the pre/post-market time
            // present selects pre/post-market.
            if (state.Update.HighTime > state.Update.PrePostMarketTradeHighTime
                || (state.Update.HighTime is not null && state.Update.PrePostMarketTradeHighTime is null))
            {
                // Current takes its display values from its own accumulated fields, not from
                // Update, so Current and Update can show different values after the same choice.
                state.Current.DisplayHigh = state.Current.High;
                state.Current.DisplayHighExchange = state.Current.HighExchange;
                state.Current.DisplayHighTime = state.Current.HighTime;
                state.Update.DisplayHigh = state.Update.High;
                state.Update.DisplayHighExchange = state.Update.HighExchange;
                state.Update.DisplayHighTime = state.Update.HighTime;
            }
            else
            {
                state.Current.DisplayHigh = state.Current.PrePostMarketTradeHigh;
                state.Current.DisplayHighExchange = state.Current.PrePostMarketTradeHighExchange;
                state.Current.DisplayHighTime = state.Current.PrePostMarketTradeHighTime;
                state.Update.DisplayHigh = state.Update.PrePostMarketTradeHigh;
                state.Update.DisplayHighExchange = state.Update.PrePostMarketTradeHighExchange;
                state.Update.DisplayHighTime = state.Update.PrePostMarketTradeHighTime;
            }
            // The low fields use the same rule with LowTime against PrePostMarketTradeLowTime,
            // independently of the choice made for the high.
            if (state.Update.LowTime > state.Update.PrePostMarketTradeLowTime
                || (state.Update.LowTime is not null && state.Update.PrePostMarketTradeLowTime is null))
            {
                state.Current.DisplayLow = state.Current.Low;
                state.Current.DisplayLowExchange = state.Current.LowExchange;
                state.Current.DisplayLowTime = state.Current.LowTime;
                state.Update.DisplayLow = state.Update.Low;
                state.Update.DisplayLowExchange = state.Update.LowExchange;
                state.Update.DisplayLowTime = state.Update.LowTime;
            }
            else
            {
                state.Current.DisplayLow = state.Current.PrePostMarketTradeLow;
                state.Current.DisplayLowExchange = state.Current.PrePostMarketTradeLowExchange;
                state.Current.DisplayLowTime = state.Current.PrePostMarketTradeLowTime;
                state.Update.DisplayLow = state.Update.PrePostMarketTradeLow;
                state.Update.DisplayLowExchange = state.Update.PrePostMarketTradeLowExchange;
                state.Update.DisplayLowTime = state.Update.PrePostMarketTradeLowTime;
            }
            // For trades, the trade time comparison also decides the source of cumulative volume
            // and value, so those figures always come from the same session as the last price.
            if (state.Update.TradeTime > state.Update.PrePostMarketTradeTime
                || (state.Update.TradeTime is not null && state.Update.PrePostMarketTradeTime is null))
            {
                state.Current.DisplayTradeExchange = state.Current.TradeExchange;
                state.Current.DisplayLast = state.Current.Last;
                state.Current.DisplayLastTrend = state.Current.LastTrend;
                state.Current.DisplayLastSize = state.Current.LastSize;
                state.Current.DisplayTradeTime = state.Current.TradeTime;
                state.Current.DisplayCumulativeVolume = state.Current.Volume;
                state.Current.DisplayCumulativeValue = state.Current.CumulativeValue;
                state.Update.DisplayTradeExchange = state.Update.TradeExchange;
                state.Update.DisplayLast = state.Update.Last;
                state.Update.DisplayLastTrend = state.Update.LastTrend;
                state.Update.DisplayLastSize = state.Update.LastSize;
                state.Update.DisplayTradeTime = state.Update.TradeTime;
                state.Update.DisplayCumulativeVolume = state.Update.Volume;
                state.Update.DisplayCumulativeValue = state.Update.CumulativeValue;
            }
            else
            {
                // On the pre/post-market side, DisplayCumulativeVolume comes from
                // PrePostMarketCumulativeVolume rather than Volume.
                state.Current.DisplayTradeExchange = state.Current.PrePostMarketTradeExchange;
                state.Current.DisplayLast = state.Current.PrePostMarketTrade;
                state.Current.DisplayLastTrend = state.Current.PrePostMarketTradeTrend;
                state.Current.DisplayLastSize = state.Current.PrePostMarketTradeSize;
                state.Current.DisplayTradeTime = state.Current.PrePostMarketTradeTime;
                state.Current.DisplayCumulativeVolume = state.Current.PrePostMarketCumulativeVolume;
                state.Current.DisplayCumulativeValue = state.Current.PrePostMarketCumulativeValue;
                state.Update.DisplayTradeExchange = state.Update.PrePostMarketTradeExchange;
                state.Update.DisplayLast = state.Update.PrePostMarketTrade;
                state.Update.DisplayLastTrend = state.Update.PrePostMarketTradeTrend;
                state.Update.DisplayLastSize = state.Update.PrePostMarketTradeSize;
                state.Update.DisplayTradeTime = state.Update.PrePostMarketTradeTime;
                state.Update.DisplayCumulativeVolume = state.Update.PrePostMarketCumulativeVolume;
                state.Update.DisplayCumulativeValue = state.Update.PrePostMarketCumulativeValue;
            }
        }

        /// <summary>
        /// Method to get "this" provider.
        /// </summary>
        /// <typeparam name="TResult">Type of result expected.</typeparam>
        /// <param name="requestInfo">Request Information</param>
        /// <returns>Typed data.</returns>
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // The result is either the cached SubjectBase or the new BehaviorSubject, so a TResult
            // that neither converts to causes an InvalidCastException here.
            return (TResult)this.GetData(requestInfo);
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="endPointManager">End Point Manager</param>
        /// <returns>True for success.</returns>
        public bool Initialize(Client.Communication.Interfaces.IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast yields null when the endpoint is absent or has another payload type, and
            // that case is reported through the false return.
            this.endPoint = (endPointManager.GetEndPoint("MktEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>)!;
            if (this.endPoint is null)
            {
                this._logger.Error("{Class} : {Method}, MktEndPoint is null.", "MktL1Provider", "Initialize");
                return false;
            }

            // Forwarding the endpoint's state into the local BehaviorSubject lets ConnectionState
            // report Closed before Initialize and then follow the endpoint, if the endpoint
            // exposes a state.
            if (this.endPoint is IServerState serverState)
            {
                serverState.ConnectionState.Subscribe(this.connectionState);
            }
            return true;
        }

        /// <summary>
        /// This method unsubscribes the request.
        /// </summary>
        /// <param name="requestInfo">Query Key</param>
        /// <exception cref="InvalidOperationException">Throws when query key is missing.</exception>
        public void UnSubscribe(ExpandoObject requestInfo)
        {
            // UnSubscribe validates the request in the same way as GetData, so a request that
            // GetData would accept is also valid here.
            if (!this.queryExists(requestInfo))
            {
                this._logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", "MktL1Provider", "UnSubscribe", this.ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }
            var reqQuery = this.querySelector(requestInfo);

            // This needs to be done in background as recursion happenes for each subscription. Better to disconnect in background thread.
            new Thread(() =>
            {
                int subscriberCount;
                // Keys that GetData never counted have no entry, and the whole call does nothing
                // for them.
                if (this.subscriberCounter.TryGetValue(reqQuery, out subscriberCount))
                {
                    // Subscription Management
                    this._logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                    // The lambda lowers the count, and adding one back gives the count before this
                    // call. If two callers share a key, the first UnSubscribe takes it from 2 to 1
                    // and sees 2. The second takes it to 0 and sees 1. The entry stays in the
                    // dictionary at 0.
                    subscriberCount = this.subscriberCounter.AddOrUpdate(reqQuery, 0, (key, count) => count - 1) + 1;
                    this._logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                    this._logger.Debug("{Class} : {Method}, Subscription count of {reqQuery} is {count}.", "MktL1Provider", "UnSubscribe", reqQuery, subscriberCount);
                    // Teardown runs only for the call that brings the count from 1 to 0. Earlier
                    // calls only lower the counter.
                    if (subscriberCount == 1)
                    {
                        // The symbol is taken out before scheduling so the scheduled work can send
                        // stop requests for it. If the lookup never stored a symbol, this yields
                        // null and no stop requests are sent.
                        this.querySymbolData.TryRemove(reqQuery, out var symbolData);
                        // Without a cached subject there is nothing to tear down. The counter has
                        // already dropped to 0, so a later GetData starts again from a fresh
                        // count.
                        if (!this.query.ContainsKey(reqQuery))
                        {
                            this._logger.Error("{Class} : {Method}, {reqQuery} not found.", "MktL1Provider", "UnSubscribe", reqQuery);
                            return;
                        }
                        // Teardown is queued on the same event-loop scheduler that the
                        // subscriptions use, so it runs after work already queued on that thread
                        // and never overlaps it.
                        this.scheduler.Schedule(() =>
                        {
                            // Server Management

                            // Level1 data
                            if (symbolData != null)
                            {
                                // One stop request is sent for each stream GetData opened: the
                                // plain symbol and the "-TA" symbol.
                                this.endPoint.Send(new Dictionary<uint, string>() { { (uint)CFERequestCommand.StopL1Quote, symbolData.Symbol } });
                                // Trade analysis
                                this.endPoint.Send(new Dictionary<uint, string>() { { (uint)CFERequestCommand.StopL1Quote, symbolData.Symbol + "-TA"} });
                            }

                            // The subject is taken before it is removed from the cache, so it can
                            // still be disposed below. After removal, a new GetData for this key
                            // builds a fresh subject.
                            var subject = this.query[reqQuery];
                            this._logger.Debug("{Class} : {Method}, Removing  the L1Quote data for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                            this.query.RemoveIfExist(reqQuery);
                            this._logger.Info("{Class} : {Method}, Removed the L1Quote data for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                            // Disposing the container ends both endpoint subscriptions feeding the
                            // subject. It also makes a lookup callback that is still pending
                            // return early.
                            if (this.queryDisposables.ContainsKey(reqQuery))
                            {
                                var disposable = this.queryDisposables[reqQuery];
                                this.queryDisposables.RemoveIfExist(reqQuery);
                                disposable?.Dispose();
                            }
                            this._logger.Debug("{Class} : {Method}, Disposing the data L1QuoteData for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                            // The subject is disposed last, after its sources are cut, so no Scan
                            // step pushes into it once it is disposed.
                            subject?.Dispose();
                            this._logger.Info("{Class} : {Method}, Disposed the L1Quote data for {reqQuery}.", "MktL1Provider", "UnSubscribe", reqQuery);
                        });
                    }
                }
            })
            { IsBackground = true }.Start();

        }

        #endregion Provider Methods
    }
}
