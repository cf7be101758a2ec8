/*
 * Builds a carry-over option position report and exports it to a file. ExportToAsync reads the
 * first change set of positions from a provider cache and gives each position an OSI symbol. With
 * permissions present, GetL1Data resolves each distinct OSI symbol to a market query key over one
 * endpoint, fetches its close price over another, and writes Close and MPID back onto the
 * positions. The positions, the shared ReportHelper.Instance.SymbolList and the report object live
 * on a lazily created singleton, and are reset at the start of every export.
 */
using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;

using DevExpress.XtraReports.UI;
using ReportExporter.ReportViews;
using ReportExporter.Services;
using DynamicData; 
using Client.Global.CustomCollections;
using NLog;
using Client.MktLibBO;
using System.Dynamic;
using System.Reactive.Linq;
using System;
using ReportExporter.ReportTemplates;
using System.Data;
using Client.Communication.Interfaces;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ReportExporter.ReportModels
{
    public class CarryOverOptionPositionReportModel
    {
        /// <summary>
        /// Guards creation of the single instance in Instance; it is held statically, so every
        /// caller shares one model.
        /// </summary>
        private static readonly object _lock = new object();
        private static CarryOverOptionPositionReportModel _CarryOverOptionPositionReportModel = null;

        /// <summary>
        /// Replaced with a new report on every export, so it holds the last report built.
        /// </summary>
        public static ReportExporter.ReportViews.CarryOverOptionPositionReport CarryOverOptionPositionReport { get; protected set; }

        private readonly NLog.ILogger _logger = LogManager.GetLogger("ReportLogger");
        private ReportService reportService { get; set; }
        private ReadOnlyKeyedObservableCollection<string, System.Dynamic.ExpandoObject> Accounts { get; set; }
        private Func<ExpandoObject, string> keySelector = exObj => exObj.GetValue<string>("ID");
        private Func<ExpandoObject, long> eventTypeSelector = exObj => exObj.GetValue<long>("EventType");
        private Func<ExpandoObject, IEnumerable<object>> eventDataSelector = exObj => exObj.GetValue<IEnumerable<object>>("EventData");

        /// <summary>
        /// Filled from the cache result on each export; the same objects are then given OSISymbol,
        /// Close and MPID before being bound as the report's data source.
        /// </summary>
        public List<Position> Positions { get; set; } = new();


        /// <summary>
        /// Both endpoints are looked up by name once, in the constructor; because of the as cast,
        /// each is null if the registered endpoint has another type.
        /// </summary>
        private Client.Communication.Interfaces.ICommunicationEndPoint<Dictionary<UInt32, string>, IEnumerable<System.Collections.Generic.KeyValuePair<UInt32, object>>>? mktQueryEndPoint = null;
        private Client.Communication.Interfaces.ICommunicationEndPoint<Dictionary<UInt32, string>, IEnumerable<System.Collections.Generic.KeyValuePair<UInt32, object>>>? mktEndPoint = null;
        public CarryOverOptionPositionReportModel()
        {
            
            mktQueryEndPoint = EndPointManager.Instance.GetEndPoint("MktQueryEndPointMsgPack") as Client.Communication.Interfaces.ICommunicationEndPoint<Dictionary<UInt32, string>, IEnumerable<System.Collections.Generic.KeyValuePair<UInt32, object>>>;
            mktEndPoint = EndPointManager.Instance.GetEndPoint("MktEndPointMsgPack") as Client.Communication.Interfaces.ICommunicationEndPoint<Dictionary<UInt32, string>, IEnumerable<System.Collections.Generic.KeyValuePair<UInt32, object>>>;
            
        }
        public static CarryOverOptionPositionReportModel Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once created, the inner
                // check stops two threads that passed the first check from both creating an
                // instance.
                if (_CarryOverOptionPositionReportModel == null)
                {
                    lock (_lock)
                    {
                        if (_CarryOverOptionPositionReportModel == null)
                        {
                            _CarryOverOptionPositionReportModel = new CarryOverOptionPositionReportModel();
                        }
                    }
                }
                return _CarryOverOptionPositionReportModel;
            }
        }
        public async Task<string> ExportToAsync(string fileName, string exportType, List<string> permissions, QueryRequest query, QueryRequest unSubQuery, ReadOnlyKeyedObservableCollection<string, System.Dynamic.ExpandoObject> _Accounts, TimeSpan timeout)
        {
            // Resets shared state first: positions and symbols from an earlier export would
            // otherwise leak into this report.
            Accounts = _Accounts;
            CarryOverOptionPositionReport = new CarryOverOptionPositionReport();
            reportService = new ReportService();
            Positions.Clear();
            ReportHelper.Instance.SymbolList.Clear();
            _logger.Info("{Class} : {Method}, load Option Position start.", "CarryOverOptionPositionReportModel", "ExportToAsync");
            _logger.Info("{Class} : {Method}, Query : {mainQuery}.", "CarryOverOptionPositionReportModel", "ExportToAsync", query.QueryObject.Query);
            var provider = GlobalProvider.Instance.GetProvider<IDataProvider<QueryDetail>>(query.Provider);

            if (provider == null)
            {
                // With no provider, nothing is exported or unsubscribed and the caller gets an
                // empty path.
                return "";
            }
            string Filepath = "";
            var cache = provider.GetData<IObservableCache<Position, string>>(query.QueryObject);
            try
            {
                // Takes only the first change set from the cache; if none arrives within timeout,
                // Timeout throws the TimeoutException caught below.
                var result =
                    await cache
                    .Connect().FirstOrDefaultAsync().Timeout(timeout);

                // An empty or null result still exports the freshly created report, with no data
                // source set.
                if (result != null && result.Count > 0)
                {
                    _logger.Info("{Class} : {Method}, load Option Position complete.", "CarryOverOptionPositionReportModel", "ExportToAsync");

                    Positions = result.Select(x => x.Current).ToList();

                    // The Select assigns each position's OSISymbol as a side effect and yields
                    // that string, so enumerating it here sets the symbol on the objects held in
                    // Positions; Distinct then lets each symbol appear once.
                    foreach (var _position in result.Select(x => x.Current.OSISymbol = MktLibBoHelper.GetOSIFromOptionsFields(x.Current.OptionSymbol, x.Current.StrikePrice, x.Current.MaturityMonthYear, x.Current.MaturityDay, x.Current.PutOrCall)).Distinct())
                    {
                        // Empty OSI strings are skipped; each distinct symbol starts with a close
                        // of 0 until GetL1Data replaces it.
                        if (_position.Length > 0)
                        {
                            if (!ReportHelper.Instance.SymbolList.ContainsKey(_position))
                            {
                                ReportHelper.Instance.SymbolList.Add(_position, 0);
                            }
                        }
                        
                    }
                    // Without permissions no market data is fetched, so Close and MPID are left as
                    // they came from the cache.
                    if (permissions != null && permissions.Count() > 0)
                    {
                        await GetL1Data(permissions);
                    }
                    else
                    {
                        _logger.Warn("{Class} : {Method}, CarryOver OptionPosition : Permission is not available.", "CarryOverOptionPositionReportModel", "ExportToAsync");
                    }
                    CarryOverOptionPositionReport.DataSource = Positions;
                    Filepath = await reportService.ExportTo(exportType, fileName, CarryOverOptionPositionReport);
                    _logger.Info("{Class} : {Method}, CarryOver Position execution completed.", "CarryOverOptionPositionReportModel", "ExportToAsync");
                }
                else
                {
                    _logger.Info("{Class} : {Method}, No Data found for query {query}", "CarryOverOptionPositionReportModel", "ExportToAsync", query.QueryObject.Query);
                    Filepath = await reportService.ExportTo(exportType, fileName, CarryOverOptionPositionReport);
                }
                // The streaming subscription named by unSubQuery is released after a normal export
                // or a timeout; the general catch below returns without unsubscribing.
                UnSubscribe(unSubQuery);
                return Filepath;
            }
            catch (TimeoutException)
            {
                _logger.Error("{Class} : {Method}, No Data found for query {Query} and got timedout", "OptionPositionReportModel", "ExportToAsync", query.QueryObject.Query);
                // On timeout the report is still exported, with whatever data source it had, so a
                // file path is returned.
                Filepath = await reportService.ExportTo(exportType, fileName, CarryOverOptionPositionReport);
                UnSubscribe(unSubQuery);
                return Filepath;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);                   
                // Any other failure is logged and reported to the caller as an empty path.
                return "";
            }
        }

        private async Task GetL1Data(List<string> permissions)
        {
            // At most 20 symbols are queried at once; each iteration makes two sequential endpoint
            // calls.
            ParallelOptions pm = new() { MaxDegreeOfParallelism = 20 };
            await Parallel.ForEachAsync(ReportHelper.Instance.SymbolList, pm, async (_position, ct) =>
            {
                // The key is passed as both queryKey and omsSymbol, so the request's QueryKey and
                // OSISymbol are the same string and Exchange is empty.
                var queryData = GetDataForOptionMarketDataQuery(_position.Key ?? "", "optl1", string.Empty, _position.Key, string.Empty, permissions);
                string? actSymbol = queryData.GetValueOrDefault<string>("OSISymbol");
                string? exchange = queryData.GetValueOrDefault<string>("Exchange");
                string? requestType = queryData.GetValueOrDefault<string>("RequestType");
                _logger.Error("{Class} : {Method}, Get Active Symbol for {Key}.", "CarryOverOptionPositionReportModel", "GetL1Data", _position.Key);

                // The query key has the form requestType;symbol;exchange;permissions;. For
                // example, permissions A and B give "optl1;<OSI>;;A~B;".
                var response = await mktQueryEndPoint.Send(new Dictionary<UInt32, string>
                {
                    { (UInt32)MessageKeys.QUERY_KEY,  $"{requestType};{actSymbol};{exchange};{string.Join("~",permissions)};" ?? "" }
                }); ;

                if (response != null)
                {
                    // The fallback pair has a null value, so a response without a SYMBOL entry
                    // fails the string test below and the symbol keeps its close of 0.
                    var mktDataResponse = response.FirstOrDefault(x => x.Key == (uint)MessageKeys.SYMBOL, new KeyValuePair<uint, object?>(1, null)); ;
                    var mktDataResponseValue = mktDataResponse.Value;
                    if (mktDataResponseValue is string symbolQuery && !string.IsNullOrEmpty(symbolQuery))
                    {
                        _logger.Info("{Class} : {Method}, Active Symbol recieved for {Key}.", "CarryOverOptionPositionReportModel", "GetL1Data", _position.Key);
                       
                            _logger.Info("{Class} : {Method}, Get L1 Option data for {SymbolQuery}.", "CarryOverOptionPositionReportModel", "GetL1Data", symbolQuery);
                            // Uses the last message the market endpoint emits, keyed by the
                            // resolved symbol query as transaction id.
                            var l1Response = await mktEndPoint.Send(new Dictionary<uint, string>()
                            {
                                {(UInt32)MessageKeys.TRANSACTIONID, $"{symbolQuery ?? ""}" }
                            }).LastOrDefaultAsync();
                        
                        if (l1Response != null)
                        {
                            _logger.Info("{Class} : {Method}, L1 Option data recieved for {SymbolQuery}.", "CarryOverOptionPositionReportModel", "GetL1Data", symbolQuery);
                            double close = 0;
                            var closeValue = l1Response.FirstOrDefault(x => x.Key == (uint)MessageKeys.CLOSE_PRICE, new KeyValuePair<uint, object?>(1, null));
                            // A missing close price leaves close at 0; TryParse also yields 0 on
                            // text that is not a number, so "12.5" gives 12.5 and "n/a" gives 0.
                            if (closeValue.Value!=null)
                            {
                                Double.TryParse(closeValue.Value.ToString(), out close);
                            }
                            // Writes the fetched close over the placeholder 0 for this OSI symbol.
                            ReportHelper.Instance.SymbolList.AddOrUpdate(_position.Key, close);                                
                        }
                        else
                        {
                            _logger.Info("{Class} : {Method}, L1 Option data not recieved for {SymbolQuery}.", "CarryOverOptionPositionReportModel", "GetL1Data", symbolQuery);
                        }
                    }
                }
                else
                {
                    _logger.Error("{Class} : {Method}, Active Symbol not recieved for {Key}.", "CarryOverOptionPositionReportModel", "GetL1Data", _position.Key);
                }
            });
            _logger.Info("{Class} : {Method}, Active Symbol and L1 Option data fetching Completed.", "CarryOverOptionPositionReportModel", "GetL1Data"); 

            // Runs after every parallel lookup has finished, so each position reads the final
            // close for its OSISymbol from the shared list.
            Positions.Where(x=> x!=null).ToList().ForEach(x=> { double margin = 0; ReportHelper.Instance.SymbolList.TryGetValue(x.OSISymbol, out margin); x.Close = margin;
                                                                    // MPID is copied only for positions whose account is
                                                                    // in the Accounts collection passed to
                                                                    // ExportToAsync; others keep their existing MPID.
                                                                    if (Accounts.Contains(x.Account))
                                                                    {
                                                                        x.MPID = Accounts[x.Account].GetValueOrDefault("MPID", "");
                                                                    }

            });
            _logger.Info("{Class} : {Method}, Set close value into Position List Completed", "CarryOverOptionPositionReportModel", "GetL1Data");
        }
        private void UnSubscribe(QueryRequest? data)
        {
            var unSubscribeRequest = data;
            // A null request yields a null provider key, and the null-conditional calls then skip
            // the unsubscribe.
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unSubscribeRequest?.Provider);
            provider?.UnSubscribe(unSubscribeRequest?.QueryObject);
        }

        private static ExpandoObject GetDataForOptionMarketDataQuery(string queryKey, string requestType, string symbol, string omsSymbol, string Exchange, List<string> permissions)
        {
            #region Create Option Request for L1 Quote
            // Falls back to omsSymbol as the query key only when queryKey is empty and omsSymbol
            // is not.
            if (string.IsNullOrEmpty(queryKey) && !string.IsNullOrEmpty(omsSymbol))
            {
                queryKey = omsSymbol;
            }
            // Builds a dynamic request bag whose property names are read back by GetL1Data as
            // OSISymbol, Exchange and RequestType.
            dynamic result = new System.Dynamic.ExpandoObject();
            result.RequestType = requestType;
            result.Exchange = Exchange;
            result.Permissions = permissions;
            result.Symbol = symbol;
            result.QueryKey = queryKey;
            result.OSISymbol = omsSymbol;
            #endregion
            return result;
        }
    }
}
