/*
 * Keeps one L1QuoteData per query key of an ExpandoObject request, with the key as its Symbol, and
 * updates it in place from an endpoint stream. GetData returns the existing object for a known
 * key. For a new key it sends the request and handles replies on an event-loop thread, passing
 * each item of EndOfInitial, CompleteData and Update messages to UpdateWith, and it returns the
 * object at once. Initialize must run first to look up the endpoint.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;

namespace Client.Providers.DataProviders
{
    /// <summary>
    /// Example class which subscibes to an EndPoint. It might have gotten the EndPoint by name, using an
    /// IReadonlyEndPointManager
    /// </summary>
    class SimMktDataProvider : IDataProvider
    {
        #region --- Private Data Members ---

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// All reply handling for this instance runs on this one thread, one message at a time.
        /// </summary>
        readonly EventLoopScheduler scheduler = new();

        private ICommunicationEndPoint<ExpandoObject, ExpandoObject> endPoint;

        /// <summary>
        /// Maps a query key to its L1QuoteData; GetData adds entries and nothing here removes them.
        /// </summary>
        private Dictionary<string, L1QuoteData> query = [];

        #endregion

        #region --- Public Properties ---

        public string ProviderID => "SimMktProvider";

        /// <summary>
        /// Any Int64 casts to EventType; values not listed in the switch are ignored.
        /// </summary>
        private Func<ExpandoObject, Int64> EventTypeSelector = exObj => exObj.GetValue<Int64>("EventType");
        private Func<ExpandoObject, IEnumerable<object>> EventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

        //COMMUNICATION REQUEST
        private Func<ExpandoObject, Boolean> queryExists = exObj => exObj.AsIDictionary().ContainsKey("QueryKey");
        private Func<ExpandoObject, string> querySelector = exObj => exObj.GetValue<string>("QueryKey");

        #endregion

        #region --- public Methods ---

        public object GetData(ExpandoObject requestInfo)
        {
            //CHECK FOR QUERY KEY
            if (!queryExists(requestInfo))
            {
                _logger.Error($"{nameof(SimMktDataProvider)} : {nameof(GetData)}, ProviderID: {ProviderID} - Request must contains query for server.");

                throw new InvalidOperationException("Request must contains query for server.");
            }

            string reqQuery = querySelector(requestInfo);

            _logger.Info($"{nameof(SimMktDataProvider)} : {nameof(GetData)}, ProviderID: ProviderID: {ProviderID} - Request Query: {reqQuery}.");

            // A known key returns the same object without another Send.
            if (query.ContainsKey(reqQuery))
            {
                return query[reqQuery];
            }

            L1QuoteData queryFilter = new()
            {
                Symbol = querySelector(requestInfo),
            };

            // The subscription is not kept, so nothing here ends it; an endpoint error is only
            // logged, after which the object stops receiving updates.
            endPoint.Send(requestInfo)
                .ObserveOn(scheduler)
                .Subscribe(latest =>
                {
                    var eventType = (EventType)EventTypeSelector(latest);
                    var lstEventData = EventDataSelector(latest);

                    // A message with null EventData is skipped.
                    if (lstEventData == null) return;

                    switch (eventType)
                    {
                        case EventType.EndOfInitial:
                        case EventType.CompleteData:
                        case EventType.Update:

                            // foreach casts each element to ExpandoObject, and the items are
                            // passed to UpdateWith in order on the same instance.
                            foreach (ExpandoObject eventData in lstEventData)
                            {
                                queryFilter.UpdateWith(eventData);
                            }

                            if (eventType == EventType.EndOfInitial)
                            {
                                _logger.Info($"{nameof(SimMktDataProvider)} : {nameof(GetData)}, SimMKTData Provider data completed.");
                            }

                            break;
                        default:
                            break;
                    }
                    return;
                },
                ex => _logger.Error(ex, $"{nameof(SimMktDataProvider)} : {nameof(GetData)}, ProviderID: {ProviderID} - Endpoint stream error for query: {reqQuery}."));
            query.Add(reqQuery, queryFilter);

            // The object is returned before any reply is handled, so at first only Symbol is set
            // here.
            return queryFilter;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // as yields null for a missing or differently typed endpoint, yet Initialize returns
            // true either way.
            endPoint = endPointManager.GetEndPoint("SimMktEndPoint") as ICommunicationEndPoint<ExpandoObject, ExpandoObject>;

            return true;
        }

        #endregion

        #region --- private Methods ---

        #endregion
    }
}
