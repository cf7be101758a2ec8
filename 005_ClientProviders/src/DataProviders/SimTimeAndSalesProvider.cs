/*
 * Turns a request carrying a QueryKey into a live DynamicData list of trade records, fed by the
 * endpoint that Initialize obtains; Initialize must run before GetData. GetData sends the request
 * once for each distinct QueryKey. It folds each server event into a change-aware list on one
 * shared event-loop thread and caches the resulting list, so later callers with the same key get
 * the same instance. Each record keeps only fields whose names start with Last or Trade. Time,
 * date and condition fields are converted to typed or decoded values along the way.
 */
using System.Globalization;
using System.Text;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using NLog;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Client.Providers.DataProviders
{
    internal class SimTimeAndSalesProvider : IDataProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// A single dedicated thread on which every stream of this provider runs its Scan step, so
        /// events from different queries are folded one at a time.
        /// </summary>
        readonly EventLoopScheduler scheduler = new EventLoopScheduler();
        /// <summary>
        /// Maps each QueryKey to the list built for it; entries are never removed, so a key's list
        /// lives as long as the provider.
        /// </summary>
        private Dictionary<string, IObservableList<ExpandoObject>> query = new Dictionary<string, IObservableList<ExpandoObject>>();
        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        private Func<ExpandoObject, long> EventTypeSelector = exObj => exObj.GetValue<long>("EventType");
        private Func<ExpandoObject, IEnumerable<object>?> EventDataSelector = exObj => exObj.GetValue<IEnumerable<object>?>("EventData");

        private Func<ExpandoObject, bool> queryKeyExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");
        private Func<ExpandoObject, string> queryKeySelector = exObj => exObj.GetValue<string>("QueryKey");

        public string ProviderID => "SimTimeAndSalesProvider";

        /// <summary>
        /// Casts the untyped result, so TResult must be compatible with
        /// IObservableList&lt;ExpandoObject&gt; or the cast throws.
        /// </summary>
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)this.GetData(requestInfo);
        }

        public object? GetData(ExpandoObject requestInfo)
        {
            if (!queryKeyExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(SimTimeAndSalesProvider), nameof(this.GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            var reqQuery = queryKeySelector(requestInfo);

            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(SimTimeAndSalesProvider), nameof(GetData), ProviderID, reqQuery);

            // A repeated key skips the server call entirely and shares the existing list,
            // including every record it has already collected.
            if (query.ContainsKey(reqQuery))
            {
                return query[reqQuery];
            }

            // Scan keeps one ChangeAwareList across all events. After each event, CaptureChanges
            // hands downstream only the additions made since the previous capture, so the list
            // returned to callers grows incrementally rather than being replaced.
            var source = endPoint.Send(requestInfo)
                                .ObserveOn(scheduler)
                             .Scan(
                                  new ChangeAwareList<ExpandoObject>(-1),
                                  (state, latest) =>
                                  {
                                      if (latest == null)
                                      {
                                          _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Null value received from server in response of subscription.", nameof(SimTimeAndSalesProvider), nameof(this.GetData), ProviderID);
                                          return state;
                                      }

                                      var msgType = (EventType)this.EventTypeSelector(latest);
                                      var data = this.EventDataSelector(latest);

                                      // A message without EventData leaves the list unchanged and
                                      // emits an empty change set.
                                      if (data == null)
                                          return state;
                                      switch (msgType)
                                      {
                                          case EventType.Completed:
                                          case EventType.Progress:
                                          case EventType.Error:
                                              // Completed, Progress and Error events are handled
                                              // identically: each payload item becomes a new
                                              // record appended at the end, never merged with
                                              // earlier ones. Items must be ExpandoObject or the
                                              // foreach cast throws.
                                              foreach (ExpandoObject item in data)
                                              {
                                                  var exObj = new ExpandoObject();
                                                  var newExObj = exObj.AsIDictionary();

                                                  foreach (var element in item.AsIDictionary())
                                                  {

                                                      // Fields not starting with Last or Trade are
                                                      // dropped. The suffix checks run in order, so a name
                                                      // ending in Time is converted as a time even if it
                                                      // also contains Date or Condition.
                                                      if (element.Key.StartsWith("Last") || element.Key.StartsWith("Trade"))
                                                      {
                                                          if (element.Key.EndsWith("Time"))
                                                              newExObj.Add(element.Key, Helper.ConvertMktTimeToTimeSpan(element.Value));
                                                          else if (element.Key.EndsWith("Date"))
                                                          {
                                                              // Dates must be exact yyyy-MM-dd text in the
                                                              // invariant culture; any other text makes ParseExact
                                                              // throw, which Rx turns into an error on the stream.
                                                              newExObj.Add(element.Key, DateTime.ParseExact((element.Value as string)!, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                                                          }
                                                          else if (element.Key.EndsWith("Condition"))
                                                          {
                                                              StringBuilder strObj = new StringBuilder();
                                                              // Condition values are hex text. The first two
                                                              // characters are skipped, and each following pair is
                                                              // parsed as a base-16 number and turned into one
                                                              // character, so a 10-character value yields 4
                                                              // characters. An odd remaining length makes the last
                                                              // Substring throw.
                                                              var rawString = (element.Value as string)!.Substring(2);
                                                              for (int start = 0; start < rawString.Length; start += 2)
                                                              {
                                                                  string substring = rawString.Substring(start, 2);
                                                                  strObj.Append(Convert.ToChar(Convert.ToUInt32(substring, 16)));
                                                              }
                                                              newExObj.Add(element.Key, strObj.ToString());
                                                          }
                                                          else
                                                              newExObj.Add(element.Key, element.Value);
                                                      }
                                                  }
                                                  state.Add(exObj);
                                              }
                                              // Completion is only logged; the list stays open and
                                              // keeps its records.
                                              if (msgType == EventType.Completed)
                                                  _logger.Info("{Class} : {Method}, SimTimeAndSales Provider data completed.", nameof(SimTimeAndSalesProvider), nameof(this.GetData));
                                              break;
                                          // Fatal and unknown event types add nothing but still
                                          // reach the return below, so an empty change set is
                                          // emitted.
                                          case EventType.Fatal:
                                              break;
                                          default:
                                              break;
                                      }

                                      return state;
                                  })
                                  .Select(state => state.CaptureChanges())
                                  .AsObservableList();

            query.Add(reqQuery, source);

            return source;
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            endPoint = endPointManager.GetEndPoint("SimMktEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;
            return true;
        }
    }
}
