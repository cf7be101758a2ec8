/*
 * Serves lists of SymbolData for requests naming a RequestType and a Symbol, querying the
 * MktQueryEndPoint with a single delimited query string. GetData reuses a cached list only when it
 * already holds rows. Otherwise it builds a new subject-backed list under a lock, then sends the
 * query and folds each reply into a ChangeAwareList on the provider's event-loop thread. Replies
 * are appended rather than replacing earlier rows, and errors or completion from the server are
 * forwarded to the list. Initialize must succeed first.
 */
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using DynamicData;
using NLog;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.Providers.DataProviders
{
    public class SymbolDataProvider : Client.Providers.Interfaces.IDataProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// A dedicated thread shared by every query stream of this provider, so replies are folded
        /// one at a time.
        /// </summary>
        readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Keyed by RequestType and Symbol only, so requests that differ just in Exchange or
        /// Permissions share one entry.
        /// </summary>
        private Dictionary<string, IObservableList<SymbolData>> query = new Dictionary<string, IObservableList<SymbolData>>();
        private ICommunicationEndPoint<Dictionary<UInt32, string>, ExpandoObject> endPointQuery;

        private Func<ExpandoObject, bool> queryExists = exObj => exObj.ExistsValue("RequestType") && exObj.ExistsValue("Symbol");
        /// <summary>
        /// Joins the two parts with an underscore; for example, RequestType R and Symbol S give the
        /// key R_S.
        /// </summary>
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValueOrDefault<string>("RequestType") + "_" + exObj.GetValueOrDefault<string>("Symbol");

        public string ProviderID => "SymbolDataProvider";

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)this.GetData(requestInfo);
        }

        public object? GetData(ExpandoObject requestInfo)
        {

            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(SymbolDataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = querySelector(requestInfo);

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(SymbolDataProvider), nameof(GetData), ProviderID, reqQuery);

            var requestType = requestInfo.GetValueOrDefault<string>("RequestType", null);
            var symbol = requestInfo.GetValueOrDefault<string>("Symbol", null);
            var exch = requestInfo.GetValueOrDefault<string>("Exchange", null);
            var permissions = requestInfo.GetValueOrDefault<List<string>>("Permissions", null);
            var updateRate = requestInfo.GetValueOrDefault<bool>("NoMER", false);

            // Without Permissions no server call is made and nothing is cached; the caller gets an
            // empty list.
            if (permissions == null)
            {
                return Observable.Empty<IEnumerable<SymbolData>>().ToObservableChangeSet().AsObservableList();
            }

            Subject<ChangeAwareList<SymbolData>> postChanges;
            IObservableList<SymbolData> source;

            lock (query)
            {

                // An entry that exists but is still empty is replaced: a new list is built and a
                // second query is sent, while the earlier list stays with whoever already holds
                // it.
                if (query.ContainsKey(reqQuery) && query[reqQuery].Count > 0)
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(SymbolDataProvider), nameof(this.GetData), reqQuery);
                    return query[reqQuery];
                }

                postChanges = new Subject<ChangeAwareList<SymbolData>>();

                source = postChanges
                .Select(x =>
                {
                    return x.CaptureChanges();
                })
                .AsObservableList();

                _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(SymbolDataProvider), nameof(this.GetData), reqQuery);
                query.AddOrUpdate(reqQuery, source);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(SymbolDataProvider), nameof(this.GetData), reqQuery);
            }

            // The query value has the form RequestType;Symbol;Exchange;p1~p2; with permissions
            // joined by tildes and a trailing separator; a missing Exchange leaves its slot empty.
            endPointQuery.Send(new Dictionary<UInt32, string>() { { (UInt32)MessageKeys.QUERY_KEY, requestType + ";" + symbol + ";" + exch + ";" + string.Join('~', permissions) + ";" } })
                         .ObserveOn(scheduler)
                         .Scan(
                              new ChangeAwareList<SymbolData>(-1),
                              (state, latest) =>
                              {
                                  if (latest == null)
                                  {
                                      _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(SymbolDataProvider), nameof(GetData), ProviderID);
                                      return state;
                                  }

                                  var data = new List<SymbolData>();
                                  int symbolCount;
                                  // The Symbol field decides how many entries a reply holds: one
                                  // for a single string, or the list length for a list. Any other
                                  // shape leaves the list unchanged.
                                  if (latest?.GetValueOrDefault<object>("Symbol", null) is string)
                                      symbolCount = 1;
                                  else if (latest?.GetValueOrDefault<object>("Symbol", null) is List<object> symbols)
                                      symbolCount = symbols.Count;
                                  else
                                      return state;

                                  // UpdateMarketDataWith receives the reply and that count and
                                  // fills data, whose items are then appended.
                                  data.UpdateMarketDataWith(latest, symbolCount);

                                  foreach (var item in data)
                                  {
                                      // Rows are only ever added, so repeated replies for the same
                                      // symbol produce additional rows rather than updating
                                      // existing ones.
                                      state.Add(item);
                                  }

                                  return state;
                              })
                              .Subscribe(x =>
                              {
                                  postChanges.OnNext(x);
                              },
                              ex =>
                              {
                                  _logger.Error(ex, "{Class} : {Method}, ProviderID: {ProviderID} - Subscription error for {reqQuery}.", nameof(SymbolDataProvider), nameof(GetData), ProviderID, reqQuery);
                                  postChanges.OnError(ex);
                              },
                              () =>
                              {
                                  postChanges.OnCompleted();
                              });

            return source;
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The endpoint takes a dictionary of UInt32 keys to strings and replies with
            // ExpandoObject; any other type makes Initialize return false.
            endPointQuery = endPointManager.GetEndPoint("MktQueryEndPoint") as ICommunicationEndPoint<Dictionary<UInt32, string>, ExpandoObject>;

            if (endPointQuery == null)
            {
                _logger.Error("{Class} : {Method}, MktQueryEndPoint is null.", nameof(SymbolDataProvider), nameof(GetData));
                return false;
            }

            return true;
        }
    }

}
