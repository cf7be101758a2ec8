/*
 * Exposes option level-1 quote data by delegating to another streamable provider, looked up in
 * GlobalProvider under "OptMktL1Provider". Initialize resolves that inner provider and forwards
 * its connection state into this provider's own state stream. GetData blocks until the inner quote
 * stream yields its first item and returns that item's Current quote. UnSubscribe passes the
 * request straight to the inner provider.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using NLog;
using System.Dynamic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders;

internal class OptMktDataProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
    public OptMktDataProvider() { }

    #region State
    IStreamableDataProvider OptMktL1Provider = null!;
    /// <summary>
    /// Starts as Down and replays the latest value to each new subscriber, so callers see the inner
    /// provider's state only after Initialize links the two.
    /// </summary>
    private readonly BehaviorSubject<EndPointState> connectionState = new(EndPointState.Down);
    #endregion
    #region Constants
    public string ProviderID => "OptMktProvider";

    #endregion
    #region Observables
    public IObservable<EndPointState> ConnectionState => connectionState;
    #endregion

    public object GetData(ExpandoObject requestInfo)
    {
        try
        {
            // Take(1).Wait() blocks the calling thread until the first update arrives; a stream
            // that ends with no item makes Wait throw, which lands in the catch below.
            return ((IDataProvider<ExpandoObject>)OptMktL1Provider).GetData<IObservable<CurrentAndUpdated<L1QuoteData>>>(requestInfo).Take(1).Wait().Current;
        }
        catch (Exception)
        {
            _logger.Warn("{Class} : {Method}, {ProviderID} : Data dispose before GetData.", nameof(OptMktDataProvider), nameof(GetData), ProviderID);
            // Every exception is caught here, so callers get null rather than an error and must
            // check for it.
            return null!;
        }
    }

    /// <summary>
    /// The cast fails at run time unless TResult matches the L1QuoteData type that Current holds,
    /// or is a base type of it; a null result passes the cast for reference types.
    /// </summary>
    public TResult GetData<TResult>(ExpandoObject requestInfo) =>
        (TResult)GetData(requestInfo);

    public bool Initialize(IReadOnlyEndPointManager endPointManager)
    {
        if (OptMktL1Provider is null)
        {
            OptMktL1Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("OptMktL1Provider");
            if (OptMktL1Provider is null)
            {
                _logger.Error("{Class} : {Method}, OptMktL1Provider is null.", nameof(OptMktDataProvider), nameof(GetData));
                return false;
            }
        }
        // The inner state stream is subscribed with the subject as its observer, so a completion
        // or error from the inner stream also ends this provider's ConnectionState.
        OptMktL1Provider.ConnectionState.Subscribe(connectionState);
        return true;
    }

    public void UnSubscribe(ExpandoObject requestInfo)
    {
        if (OptMktL1Provider is null)
        {
            // Resolves the inner provider lazily, so UnSubscribe works even when Initialize was
            // never called.
            OptMktL1Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("OptMktL1Provider");
        }
        OptMktL1Provider.UnSubscribe(requestInfo);
    }
}
