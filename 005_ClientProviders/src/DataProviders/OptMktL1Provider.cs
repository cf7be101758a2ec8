/*
 * Streams level-one option quotes to callers and shares one stream per option contract, keyed by
 * its OSI symbol. GetData counts callers per key and, for the first one, creates a BehaviorSubject
 * seeded with the requested symbols. It then either starts the quote stream at once from the
 * exchange symbol, or first asks the query endpoint to resolve that symbol. Every stream
 * subscription for a key goes into that key's CompositeDisposable. UnSubscribe counts callers down
 * and, when the last one leaves, sends a stop request and disposes the key's subscriptions and
 * subject.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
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
using static Client.MktLibBO.BusinessObjects.MktLibCommAndBOEnums;

namespace Client.Providers.DataProviders;

class OptMktL1Provider : IStreamableDataProvider
{
    #region Member Declarations
    private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
    /// <summary>
    /// Single-thread event loop used for subscribing to endpoint streams and for completing
    /// subjects on teardown, so that work runs in queue order on one thread.
    /// </summary>
    private readonly EventLoopScheduler scheduler = new();
    /// <summary>
    /// Subject each caller of a contract receives, keyed by OSI symbol; an entry exists only
    /// between the first GetData and the last UnSubscribe for that key.
    /// </summary>
    private ConcurrentDictionary<string, SubjectBase<CurrentAndUpdated<L1QuoteData>>> query = new();
    /// <summary>
    /// Holds every stream subscription opened for a key, including the resolve query and the quote
    /// stream it starts, so one Dispose stops both.
    /// </summary>
    private ConcurrentDictionary<string, CompositeDisposable> queryDisposables = new();
    /// <summary>
    /// Number of outstanding GetData calls per key. Entries are decremented, never removed, so a
    /// key that has gone back to zero restarts from zero.
    /// </summary>
    private ConcurrentDictionary<string, int> subscriberCounter = new();
    /// <summary>
    /// A request is accepted only if it carries a QueryKey member; its value is never read here.
    /// </summary>
    private Func<ExpandoObject, bool> queryExists = (exObj) => exObj.ExistsValue("QueryKey");
    private Func<ExpandoObject, string> queryActvSymbolSelector = (exObj) => exObj.GetValueOrDefault<string>("Symbol", null);
    private Func<ExpandoObject, string> queryOsiSymbolSelector = (exObj) => exObj.GetValueOrDefault<string>("OSISymbol", null);
    /// <summary>
    /// Quote-stream endpoint, used to start and stop L1 quotes; the next field is the query
    /// endpoint used to resolve an OSI symbol into an exchange symbol.
    /// </summary>
    private ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>> endPointOptMkt;
    private ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>> endPointOptMktQuery;
    /// <summary>
    /// Starts as NotConnected and replays the latest state to each new subscriber; Initialize
    /// forwards the quote endpoint's state into it.
    /// </summary>
    private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.NotConnected);
    /// <summary>
    /// Maps each standard option code to the exchange symbol its stream was started with.
    /// UnSubscribe needs this entry to send the stop request.
    /// </summary>
    private ConcurrentDictionary<string, string> querySymbolData = new();
    #endregion

    #region Public Properties
    public string ProviderID
    {
        get { return nameof(OptMktL1Provider); }
    }

    public IObservable<EndPointState> ConnectionState => connectionState;
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns the shared subject for the request's OSI symbol and starts a stream only for the
    /// first caller. A Symbol member selects the direct quote path; without one, the exchange
    /// symbol is resolved first.
    /// </summary>
    public object GetData(ExpandoObject requestInfo)
    {
        if (!queryExists(requestInfo))
        {
            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OptMktL1Provider), nameof(GetData), ProviderID);
            throw new InvalidOperationException("Request must contains query for server.");
        }

        // A non-empty Symbol wins even when an OSISymbol is also given.
        var isActivSymbolReq = false;
        var reqSymbolQuery = queryActvSymbolSelector(requestInfo);
        var reqOSISymbolQuery = queryOsiSymbolSelector(requestInfo);

        if (!string.IsNullOrEmpty(reqSymbolQuery))
        {
            isActivSymbolReq = true;
        }

        _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqOSISymbolQuery}.", nameof(OptMktL1Provider), nameof(GetData), ProviderID, reqOSISymbolQuery);

        var exState = new L1QuoteData();
        var currentAndUpdatedState = new CurrentAndUpdated<L1QuoteData>();
        BehaviorSubject<CurrentAndUpdated<L1QuoteData>> queryFilter = null;

        // Counting, the existence check and cache insertion must happen together, or two first
        // callers could both create and start a stream for the same key.
        lock (query)
        {
            // A missing key leaves count at 0, so the first caller stores 1. The logged count is
            // the value read before the increment.
            subscriberCounter.TryGetValue(reqOSISymbolQuery, out int count);

            _logger.Debug("{Class} : {Method}, Subscribing data for {reqOSISymbolQuery}.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);

            subscriberCounter.AddOrUpdate(reqOSISymbolQuery, count + 1);

            _logger.Info("{Class} : {Method}, Subscribed data for {reqOSISymbolQuery}.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);

            _logger.Debug("{Class} : {Method}, Subscription count of {reqOSISymbolQuery} is {count}.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery, count);

            // Later callers get the cached subject and do not start another stream. A
            // BehaviorSubject replays its latest state to them first.
            if (query.ContainsKey(reqOSISymbolQuery))
            {
                _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqOSISymbolQuery}.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);
                return query[reqOSISymbolQuery];
            }

            // The bag is created before any subscription so that the streams started below have a
            // place to register.
            if (!queryDisposables.ContainsKey(reqOSISymbolQuery))
            {
                _logger.Info("{Class} : {Method}, Composite Data is already Subscribed for {reqOSISymbolQuery}.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);
                queryDisposables.AddOrUpdate(reqOSISymbolQuery, new CompositeDisposable());
            }

            exState.Symbol = queryActvSymbolSelector(requestInfo);
            exState.OMSSymbol = queryOsiSymbolSelector(requestInfo);
            // Current and Update start as the same object, holding only the requested symbols
            // until the first server update separates them.
            currentAndUpdatedState.Current = exState;
            currentAndUpdatedState.Update = exState;
            queryFilter = new BehaviorSubject<CurrentAndUpdated<L1QuoteData>>(currentAndUpdatedState);

            _logger.Debug("{Class} : {Method}, Adding {reqOSISymbolQuery} data in Cache.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);
            query.AddOrUpdate(reqOSISymbolQuery, queryFilter);
            _logger.Info("{Class} : {Method}, Added {reqOSISymbolQuery} data in Cache.", nameof(OptMktL1Provider), nameof(GetData), reqOSISymbolQuery);

            // An empty OSI symbol is still counted and cached, but no stream is started for it.
            if (!string.IsNullOrEmpty(reqOSISymbolQuery))
            {
                // For OSI-only requests this stores null; GetL1OptionFromOSISymbol replaces it
                // once the server answers. Until then UnSubscribe has no symbol to stop.
                querySymbolData.TryAdd(reqOSISymbolQuery, reqSymbolQuery);
                // A bag already disposed by UnSubscribe must not receive new subscriptions.
                if(queryDisposables.TryGetValue(reqOSISymbolQuery, out var disposables) && !disposables.IsDisposed)
                {
                    if (isActivSymbolReq)
                    {
                        GetL1OptionFromActivSymbol(reqSymbolQuery, currentAndUpdatedState, queryFilter, disposables);
                    }
                    else
                    {
                        GetL1OptionFromOSISymbol(requestInfo, currentAndUpdatedState, queryFilter, disposables);
                    }
                }
            }

            return queryFilter;
        }
    }

    private void GetL1OptionVolGreekDataFromOsiSymbol(
        ExpandoObject requestInfo,
        CurrentAndUpdated<L1QuoteData> exState,
        BehaviorSubject<CurrentAndUpdated<L1QuoteData>> queryFilter,
        CompositeDisposable disposables)
    {
        if (string.IsNullOrEmpty(queryOsiSymbolSelector(requestInfo)))
        {
            return;
        }

        var osiSymbol = requestInfo.GetValueOrDefault<string>("OSISymbol", null);
    }

    /// <summary>
    /// L1 quote, 
    /// </summary>
    private void GetL1OptionFromActivSymbol(
        string symbol,
        CurrentAndUpdated<L1QuoteData> exState,
        BehaviorSubject<CurrentAndUpdated<L1QuoteData>> queryFilter,
        CompositeDisposable disposables)
    {
        // Sends a GetL1Quote request for the exchange symbol and folds each reply into the shared
        // state. Scan reuses the same CurrentAndUpdated object. Current accumulates every field
        // received so far, while Update is rebuilt from only the latest reply. Each result is
        // pushed into the subject that callers hold.
        endPointOptMkt.Send(new() { { (uint)CFERequestCommand.GetL1Quote, symbol } })
            .SubscribeOn(scheduler)
            .Scan(exState, (state, latest) =>
            {
                // A null reply leaves the state unchanged, but Scan still emits it again to
                // subscribers.
                if (latest == null)
                {

                    _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(OptMktL1Provider), nameof(GetData), ProviderID);
                    return state;
                }

                state.Current.UpdateMarketDataWith(latest);
                state.Update = new();
                state.Update.UpdateMarketDataWith(latest);

                return state;
            }).Subscribe(queryFilter)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Resolves an OSI symbol to an exchange symbol through the query endpoint, then chains into
    /// GetL1OptionFromActivSymbol with the same state, subject and disposables bag.
    /// </summary>
    private void GetL1OptionFromOSISymbol(
        ExpandoObject requestInfo,
        CurrentAndUpdated<L1QuoteData> exState,
        BehaviorSubject<CurrentAndUpdated<L1QuoteData>> queryFilter,
        CompositeDisposable disposables)
    {
        var reqOSISymbolQuery = queryOsiSymbolSelector(requestInfo);

        if (string.IsNullOrEmpty(reqOSISymbolQuery))
        {
            return;
        }

        var osiSymbol = requestInfo.GetValueOrDefault<string>("OSISymbol", null);
        var exchange = requestInfo.GetValueOrDefault<string>("Exchange", null);
        // Permissions must be present, since string.Join throws on a null list.
        var permissions = requestInfo.GetValueOrDefault<List<string>>("Permissions", null);
        var requestType = requestInfo.GetValueOrDefault<string>("RequestType", null);

        // The query text is semicolon-separated with a trailing semicolon, and permissions are
        // joined by tildes. For example, type X, symbol O, exchange E and permissions [A, B] give
        // "X;O;E;A~B;".
        endPointOptMktQuery.Send(new()
        {
            { (uint)CFEQueryCommand.L1QueryData, $"{requestType};{osiSymbol};{exchange};{string.Join("~", permissions)};" }
        })
        .SubscribeOn(scheduler)
        .Subscribe(queryResponse =>
        {
            if (queryResponse != null)
            {
                // If the response has no L1QueryResponse entry, the fallback pair has a null
                // value, so the string test below fails and nothing is started.
                var symbolInfo = queryResponse.FirstOrDefault(x => x.Key == (uint)EncoderRequestQueryKeys.L1QueryResponse, new KeyValuePair<uint, object>((uint)CFEEncoderRequestCommand.Invalid, null));
                if (symbolInfo.Value is string symbol)
                {
                    if(exState.Current is not null)
                    {
                        exState.Current.Symbol = symbol;
                    }
                    // Records the resolved symbol so UnSubscribe can send the stop request for it.
                    querySymbolData.AddOrUpdate(reqOSISymbolQuery, symbol);
                    // The quote stream is added to the same bag as this query subscription, so
                    // teardown disposes both.
                    GetL1OptionFromActivSymbol(symbol, exState, queryFilter, disposables);
                }
            }
        }).DisposeWith(disposables);
    }

    /// <summary>
    /// The cast throws InvalidCastException unless TResult is compatible with the subject GetData
    /// returns.
    /// </summary>
    public TResult GetData<TResult>(ExpandoObject requestInfo)
    {
        return (TResult)GetData(requestInfo);
    }

    /// <summary>
    /// Must succeed before GetData or UnSubscribe, which use both endpoints. It returns false when
    /// either named endpoint is missing or has a different message type.
    /// </summary>
    public bool Initialize(IReadOnlyEndPointManager endPointManager)
    {
        endPointOptMktQuery = endPointManager.GetEndPoint("MktQueryEndPointMsgPack") as ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>>;

        endPointOptMkt = endPointManager.GetEndPoint("MktEndPointMsgPack") as ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>>;
        endPointOptMkt = endPointManager.GetEndPoint("MktEndPointMsgPack") as ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>>;

        if (endPointOptMktQuery == null || endPointOptMkt == null)
        {
            _logger.Error("{Class} : {Method}, MktQueryEndPointMsgPack or MktEndPointMsgPack is null.", nameof(OptMktL1Provider), nameof(GetData));
            return false;
        }


        // Connection state is mirrored only from the quote endpoint, and only if it exposes
        // IServerState; otherwise it stays NotConnected.
        if (endPointOptMkt is IServerState server)
        {
            server.ConnectionState.Subscribe(connectionState);
        }
        return true;
    }

    /// <summary>
    /// Like GetData, this runs under the lock on query, so the count update and the teardown
    /// cannot race with a concurrent GetData for the same contract.
    /// </summary>
    public void UnSubscribe(ExpandoObject requestInfo)
    {
        // Keys are OSI symbols, matching those used by GetData; a Symbol member is ignored here.
        if (!queryExists(requestInfo))
        {
            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OptMktL1Provider), nameof(UnSubscribe), ProviderID);
            throw new InvalidOperationException("Request must contains query for server.");
        }

        var reqQuery = queryOsiSymbolSelector(requestInfo);

        // A key that was never counted falls through without any change.
        lock (query)
        if (subscriberCounter.TryGetValue(reqQuery, out int count))
        {

            _logger.Debug("{Class} : {Method}, Unsubscribing the data for {reqQuery}.", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery);
            subscriberCounter.AddOrUpdate(reqQuery, count - 1);
            _logger.Info("{Class} : {Method}, Unsubscribed data for {reqQuery}.", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery);

            _logger.Debug("{Class} : {Method},  Subscription count of {reqQuery} is {count}.", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery, count);

            // count is the value before the decrement, so 1 means this call removes the last
            // caller.
            if (count == 1)
            {
                // Removed before the existence check, so the symbol is dropped even when no
                // subject is cached.
                querySymbolData.TryRemove(reqQuery, out var symbolData);

                if (!query.ContainsKey(reqQuery))
                {
                    _logger.Info("{Class} : {Method}, {reqQuery} not found.", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery);
                    return;
                }

                // If the exchange symbol was never resolved, no stop is sent, but the subject and
                // its disposables are still released, which also drops the pending query reply.
                if (symbolData != null)
                {

                    // Stop is sent to the server first. The cached subject is then removed so new
                    // callers cannot pick it up, the feed subscription is disposed, and finally the
                    // subject is completed and disposed on the scheduler.
                    endPointOptMkt.Send(new() { { (uint)CFERequestCommand.StopL1Quote, symbolData } });
                }

                {
                    // Read before removal so it can still be completed after it leaves the cache.
                    var queryFilter = query[reqQuery];

                    _logger.Debug("{Class} : {Method}, Removing the L1Quote data for {reqQuery} - ({Symbol}).", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery, symbolData);
                    query.RemoveIfExist(reqQuery);
                    _logger.Info("{Class} : {Method}, Removed the L1Quote data for {reqQuery} - ({symbolData}).", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery, symbolData);

                    _logger.Debug("{Class} : {Method}, Disposing the data L1QuoteData for {reqQuery} - ({symbolData}).", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery, symbolData);

                    if (queryDisposables.ContainsKey(reqQuery))
                    {
                        var disposables = queryDisposables[reqQuery];
                        queryDisposables.RemoveIfExist(reqQuery);
                        // Disposing ends both the pending resolve query and the quote
                        // subscription, so nothing more is pushed into the subject.
                        disposables?.Dispose();
                    }

                    // Completion is queued on the event loop, after any work already queued there.
                    // Callers' subscriptions then receive OnCompleted before the subject is
                    // disposed.
                    scheduler.Schedule(() =>
                    {
                        queryFilter?.OnCompleted();
                        queryFilter?.Dispose();
                    });

                    _logger.Info("{Class} : {Method}, Disposed the L1Quote data for {reqQuery} - ({symbolData}).", nameof(OptMktL1Provider), nameof(UnSubscribe), reqQuery, symbolData);

                }
            }
        }
    }
    #endregion
}
