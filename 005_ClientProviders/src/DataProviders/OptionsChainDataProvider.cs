/*
 * Builds an option chain for one symbol through a two-step exchange on the
 * "MktQueryEndPointMsgPack" endpoint, which Initialize must resolve before GetData runs. The first
 * request sends request type, symbol, exchange and permissions. Its reply carries a topic query
 * string, which is sent back as a second request. Each topic reply's symbol entries become chain
 * rows that are accumulated in a ChangeAwareCache and pushed through a subject into the observable
 * cache returned to the caller. Caches are shared per "RequestType_Symbol" key. The subscriptions
 * for each key are gathered into one CompositeDisposable so they can be released together.
 */
#nullable enable 
using Client.Communication.Interfaces;
using Client.Global.Enums;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using NLog;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders;

public class OptionsChainDataProvider : IDataProvider, IDataProvider<ExpandoObject>
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
    public OptionsChainDataProvider() { }

    #region State
    ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>> endPointQuery = null!;
    /// <summary>
    /// One event-loop thread is shared by every query, so the scan steps of all responses run one
    /// at a time on it.
    /// </summary>
    private readonly EventLoopScheduler scheduler = new();
    /// <summary>
    /// Keyed by _SymbolQuerySelector, for example RequestType "Chain" with Symbol "ABC" gives
    /// "Chain_ABC". It is guarded by a lock on the dictionary itself.
    /// </summary>
    private Dictionary<string, IObservableCache<OptionChainData, string>> query = [];
    #endregion
    #region Constants
    public string ProviderID => nameof(OptionsChainDataProvider);
    #endregion
    #region Predicates
    /// <summary>
    /// Only these two fields are required; Exchange is optional, and a missing Permissions list is
    /// handled separately in GetData.
    /// </summary>
    Func<ExpandoObject, bool> _SymbolQueryExists = exObj => exObj.ExistsValue("RequestType") && exObj.ExistsValue("Symbol");
    #endregion
    #region Topic Selectors
    Func<ExpandoObject, string> _SymbolQuerySelector = exObj => exObj.GetValueOrDefault<string>("RequestType") +
                                                                            "_" +
                                                                            exObj.GetValueOrDefault<string>("Symbol");
    Func<ExpandoObject, IEnumerable<object>> _TopicQuerySelector1 = exObj => exObj.GetValueOrDefault<IEnumerable<object>>("OptionSymbol");
    Func<ExpandoObject, IEnumerable<object>> _TopicQuerySelector2 = exObj => exObj.GetValueOrDefault<IEnumerable<object>>("Symbol");
    #endregion
    #region Dispose
    /// <summary>
    /// The entry is created once per key and kept, so a repeated request for the same key adds its
    /// subscriptions to the same composite.
    /// </summary>
    private Dictionary<string, CompositeDisposable> queryDisposables = [];
    #endregion

    public object GetData(ExpandoObject requestInfo)
    {
        var queryResponseSubject = new Subject<ChangeAwareCache<OptionChainData, string>>();
        if (!_SymbolQueryExists(requestInfo))
        {
            _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(OptionsChainDataProvider), nameof(GetData), ProviderID);
            throw new InvalidOperationException("Request must contains query for server.");
        }
        string reqQuery = _SymbolQuerySelector(requestInfo);
        _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(OptionsChainDataProvider), nameof(GetData), ProviderID, reqQuery);
        string? symbol = requestInfo.GetValueOrDefault<string>("Symbol");
		string? requestType = requestInfo.GetValueOrDefault<string>("RequestType");

		string? exchange = requestInfo.GetValueOrDefault<string>("Exchange");
		List<string>? permissions = requestInfo.GetValueOrDefault<List<string>>("Permissions");
        // The cache is built before any check, so even the permissions-failure path returns a
        // cache, one whose stream has faulted. CaptureChanges emits only the changes made since
        // the previous capture of that same state, so the cache receives deltas.
        IObservableCache<OptionChainData, string> clientObservableCache = queryResponseSubject.Select(static state => state.CaptureChanges()).AsObservableCache();
        CompositeDisposable disposables;
        // No request is sent and nothing is stored under the key, so a later call with permissions
        // starts fresh.
        if (permissions == null)
        {
            queryResponseSubject.OnError(new InvalidOperationException("Permissions Not Available"));
            return clientObservableCache;
        }
        lock (query)
        {
            // A cache is reused only once it holds rows. An entry that is still empty is
            // overwritten by AddOrUpdate, so two calls made before data arrives each send their
            // own server request.
            if (query.ContainsKey(reqQuery) && query[reqQuery].Count > 0)
            {
                _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(OptionsChainDataProvider), nameof(GetData), reqQuery);
                return query[reqQuery];
            }//If Query Already has reqQuery
            if (!queryDisposables.ContainsKey(reqQuery))
                queryDisposables.Add(reqQuery, []);
            disposables = queryDisposables[reqQuery];
            _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(OptionsChainDataProvider), nameof(GetData), reqQuery);
            query.AddOrUpdate(reqQuery, clientObservableCache);
            _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(OptionsChainDataProvider), nameof(GetData), reqQuery);
        }// lock

        // Example: requestType "C", symbol "ABC", exchange "X" and permissions ["P1","P2"] give
        // "C;ABC;X;P1~P2;". A null exchange leaves its segment empty.
        var queryResponse = endPointQuery.Send(new()
		{
			{ (uint)MessageKeys.QUERY_KEY, $"{requestType};{symbol};{exchange};{string.Join("~", permissions)};" }
		});
		// The accumulator of this outer scan is never modified, so each outer emission pushes an
		// empty change set. Rows come only from the inner topic stream.
		_ = queryResponse.SubscribeOn(scheduler).
				Scan(new ChangeAwareCache<OptionChainData, string>(),
					  (state, symbolQueryResponse) =>
					  {
						  // An error on the subject ends the client cache's stream. Later OnNext
						  // calls on the subject are then ignored.
						  if (symbolQueryResponse == null)
						  {
                              _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - No Symbol Query Response for {symbol}.", nameof(OptionsChainDataProvider), nameof(GetData), ProviderID, reqQuery);
                              queryResponseSubject.OnError(new InvalidOperationException("No Symbol Query Response for " + symbol));
							  return state;
						  }
						  // The fallback pair has a null value, which fails the string pattern. A
						  // reply that lacks the TopicQuery field, or carries it with a non-string
						  // value, therefore only logs.
						  if (symbolQueryResponse.FirstOrDefault(x => x.Key == (uint)FlexBufferProtocolField.TopicQuery, new KeyValuePair<uint, object>(1, null!)) is KeyValuePair<uint, object>
							  {
								  Value: string reqTopicQuery
							  })
						  {
							  _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Response Recieved: {reqTopicQuery}.", nameof(OptionsChainDataProvider), nameof(GetData), ProviderID, reqTopicQuery);
							  var endPointTopicQuery = endPointQuery.Send(new()
							  {
								  { 2, reqTopicQuery }
							  });
							  // Each topic reply starts a new subscription, which is added to the
							  // same per-key disposables.
							  _ = endPointTopicQuery.SubscribeOn(scheduler).
                                            Scan(new ChangeAwareCache<OptionChainData, string>(),
                                                (state, topicResponse) =>
                                                {
                                                    // The reply lists the chain's OSI symbols under the
                                                    // Symbol field; the put and the call of one strike and
                                                    // expiry share a row, and each side's feed symbol is
                                                    // later resolved from its OSI symbol.
                                                    foreach (var osiSymbol in (topicResponse ?? []).Where(x => x.Key == (uint)MessageKeys.SYMBOL).SelectMany(x => x.Value as IEnumerable<object> ?? [x.Value]).OfType<string>())
                                                    {
                                                        var key = OptionChainData.OptionChainKeyFromOSI(osiSymbol);
                                                        // An existing row is reused so that the put and the
                                                        // call of one key merge. AddOrUpdate then records
                                                        // the change as an update rather than an add.
                                                        var row = state.Lookup(key).ValueOrDefault() ?? new OptionChainData();
                                                        row.SetOptionSymbolData(osiSymbol, null!);
                                                        state.AddOrUpdate(row, key);
                                                    }
                                                    return state;
                                                }).
											Subscribe( x => {
                                                // This inner state is a separate ChangeAwareCache
                                                // from the outer one, and each capture yields only
                                                // rows touched since its last emission.
                                                queryResponseSubject.OnNext(x);
                                            },
                                            () =>
										{
											// Only completion of the topic stream completes the
											// client cache; completion of the first response is
											// not forwarded.
											queryResponseSubject.OnCompleted();
										}).DisposeWith(disposables);
						  }
						  else
						  {
							  _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - No Symbol Query Response for {symbol}.", nameof(OptionsChainDataProvider), nameof(GetData), ProviderID, symbol);
						  }
						  return state;
					  }).Subscribe(
									  x => queryResponseSubject.OnNext(x)
								  ).DisposeWith(disposables); //add all disposable to reqQuery key so that when reqQuery key remove from provider, release all references to itself.
        // Returned at once; rows arrive later on the scheduler thread.
        return clientObservableCache;
    }

	public TResult GetData<TResult>(ExpandoObject requestInfo) =>
        (TResult)GetData(requestInfo);

    public bool Initialize(IReadOnlyEndPointManager endPointManager)
    {
        // The cast uses as, so an endpoint registered with other generic types yields null and
        // Initialize returns false.
        endPointQuery = endPointManager.GetEndPoint("MktQueryEndPointMsgPack") as ICommunicationEndPoint<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>>;
        if (endPointQuery is null)
        {
            _logger.Error("{Class} : {Method}, MktQueryEndPointMsgPack is null.", nameof(OptionsChainDataProvider), nameof(Initialize));
            return false;
        }
        return true;
    }
}
