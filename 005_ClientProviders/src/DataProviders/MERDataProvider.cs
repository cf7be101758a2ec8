/*
 * Turns a symbol request into a stream of server replies for that symbol's ".MER" query, keeping
 * one BehaviorSubject per requested "Symbol" value. The first GetData for a symbol subscribes to
 * the symbol list from SymbolDataProvider. Each added SymbolData is cut at its first '.', given
 * the ".MER" suffix, and sent to the market endpoint, and every reply is pushed into the shared
 * subject. Later requests for the same symbol get that subject back at once. Initialize must run
 * before GetData so the endpoint is set.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using System.Linq;
using Client.Communication.Interfaces;
using Client.Providers.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using System.Reactive.Concurrency;
using DynamicData;

namespace Client.Providers.DataProviders
{
    public class MERDataProvider : IDataProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        /// <summary>
        /// All symbol-list callbacks for every key run in order on this one dedicated thread.
        /// </summary>
        private readonly EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Keyed by the "Symbol" string. Entries are only added here, so a symbol keeps its subject
        /// for the provider's lifetime.
        /// </summary>
        private Dictionary<string, BehaviorSubject<ExpandoObject>> query = new Dictionary<string, BehaviorSubject<ExpandoObject>>();

        private Func<ExpandoObject, bool> queryExists = (ExpandoObject exObj) => exObj.ExistsValue("Symbol");

        private Func<ExpandoObject, string> querySelector = (ExpandoObject exObj) => exObj.GetValueOrDefault<string>("Symbol");

        public string ProviderID => "MERDataProvider";

        private ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject> endPoint;

        public object GetData(ExpandoObject requestInfo)
        {
            if (!queryExists(requestInfo))
            {
                _logger.Error("{Class} : {Method}, ProviderID: {ProviderID} - Request must contains query for server.", nameof(MERDataProvider), nameof(GetData), ProviderID);
                throw new InvalidOperationException("Request must contains query for server.");
            }

            string key = querySelector(requestInfo);
            _logger.Info("{Class} : {Method}, ProviderID: {ProviderID} - Request Query: {reqQuery}.", nameof(MERDataProvider), nameof(GetData), ProviderID, key);

            requestInfo.GetValueOrDefault<string>("Symbol");

            BehaviorSubject<ExpandoObject> queryFilter;

            // The check and the add sit in one lock, so two concurrent requests for a new symbol
            // get one subject and one upstream subscription.
            lock (query)
            {
                if (query.ContainsKey(key))
                {
                    _logger.Info("{Class} : {Method}, Data is already Subscribed for {reqQuery}.", nameof(MERDataProvider), nameof(GetData), key);
                    return query[key];
                }

                // Seeded with null, so a subscriber receives null at once, before any server reply
                // arrives.
                queryFilter = new BehaviorSubject<ExpandoObject>(null);

                _logger.Debug("{Class} : {Method}, Adding {reqQuery} data in Cache.", nameof(MERDataProvider), nameof(GetData), key);
                query.Add(key, queryFilter);
                _logger.Info("{Class} : {Method}, Added {reqQuery} data in Cache.", nameof(MERDataProvider), nameof(GetData), key);
            }

            // Runs outside the lock and is reached only by the first caller for a key.
            Helper.GetDataFromDataProvider<IObservableList<SymbolData>>(nameof(SymbolDataProvider), requestInfo).Connect().ObserveOn(scheduler).Subscribe(symbolDataUpdate =>
            {
                SymbolData symbolData = null!;
                // Keeps the last usable item in the change set. An Add with a null Current leaves
                // the earlier pick, and an AddRange takes the first non-null item of its range.
                // Example: [Add A, AddRange [null, B]] picks B.
                foreach (var item in symbolDataUpdate)
                {
                    switch (item.Reason)
                    {
                        case ListChangeReason.Add:
                            if (item.Item.Current is not null)
                            {
                                symbolData = item.Item.Current;
                            }
                            break;
                        case ListChangeReason.AddRange:
                            symbolData = item.Range.FirstOrDefault(x => x is not null);
                            break;
                        default:
                            break;
                    }
                }
                // Change sets holding only removals, moves or replacements send nothing.
                if (symbolData == null)
                {
                    return;
                }

                string tempSymbol = "";
                // Example: "ABC.X" becomes "ABC" and "ABC" stays as it is, so both send "ABC.MER".
                if (symbolData.Symbol.Contains("."))
                {
                    tempSymbol = symbolData.Symbol.Substring(0, symbolData.Symbol.IndexOf('.'));
                }
                else
                {
                    tempSymbol = symbolData.Symbol;
                }

                // The request carries the built query under key 0.
                var pt = endPoint.Send(new Dictionary<uint, string>() { { 0, tempSymbol + ".MER" } });
                // Every picked SymbolData sends again and adds another subscription that feeds the
                // same subject.
                pt.Subscribe(x => queryFilter.OnNext(x));
            });

            
            // Returned before any reply, so callers see the null seed first.
            return queryFilter;
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // Works only when TResult is compatible with BehaviorSubject<ExpandoObject>, for
            // example IObservable<ExpandoObject>. Any other type throws InvalidCastException.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast yields null when the endpoint is missing or of another type, and the
            // method then reports failure.
            endPoint = endPointManager.GetEndPoint("MktEndPoint") as ICommunicationEndPoint<Dictionary<uint, string>, ExpandoObject>;
            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, MktEndPoint is null.", nameof(MERDataProvider), nameof(GetData));
                return false;
            }

            return true;
        }
    }
}
