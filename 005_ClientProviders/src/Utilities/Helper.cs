/*
 * Routes market-data, order, settings and service requests from client code to providers fetched
 * by fixed name from GlobalProvider.Instance, and converts a few provider formats. Most Get
 * methods pack their arguments into an ExpandoObject, look a provider up by name and return its
 * GetData result, or default(TResult) when the lookup yields null. The matching UnSubscribe
 * methods build a payload for the same provider name and pass it to UnSubscribe. Shared plumbing
 * sits in GetDataFromDataProvider, UnSubscribeFromStreamableDataProvider and the two private
 * payload builders, so a key renamed there changes every query built through them. All state is
 * static: one logger, two flags and two lookup dictionaries.
 */
using AutoMapper;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using DevExpress.XtraPrinting.Native;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using IServiceProvider = Client.Providers.Interfaces.IServiceProvider;

namespace Client.Providers.Utilities
{
    /// <summary>
    /// Stateless apart from its static members, so every caller in the process shares the same
    /// logger, flags and dictionaries; each call re-resolves its provider rather than caching it,
    /// so a provider registered later is still picked up.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Every log call here uses structured templates whose Class and Method placeholders are
        /// filled with nameof values, so renaming a method also renames it in the log output.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Static, so one value is shared by every caller in the process; it starts false.
        /// </summary>
        public static bool UseSimulatedMarketData { get; set; } = false;

        /// <summary>
        /// Static and process-wide like the flag above; it starts false.
        /// </summary>
        public static bool LoadBuyingPower { get; set; } = false;

        #region MER Data

        /// <summary>
        /// Extension on string. A null symbol gives an empty QueryKey, but the Symbol field stays
        /// null, because only the first argument is coalesced. The request type is fixed to "L1"
        /// and the exchange is empty.
        /// </summary>
        public static TResult GetMERDataFromProvider<TResult>(this string symbol, List<string> permissions)
        {
            var data = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("MERDataProvider", data);
        }

        #endregion

        #region Symbol Data

        /// <summary>
        /// Convenience overload that forwards with an empty exchange, so callers without an
        /// exchange get the same payload shape as the full overload.
        /// </summary>
        public static TResult GetSymbolDataFromProvider<TResult>(string requestType, string symbol,
                List<string> permissions, bool noMER = false)
        {
            return GetSymbolDataFromProvider<TResult>(requestType, symbol, string.Empty, permissions, noMER);
        }

        /// <summary>
        /// Builds its payload inline instead of using GetDataForMarketDataQuery because it needs a
        /// different QueryKey and an extra NoMER field. It checks for the provider itself rather
        /// than going through GetDataFromDataProvider, so it can log first and return default
        /// before building anything.
        /// </summary>
        public static TResult GetSymbolDataFromProvider<TResult>(string requestType, string symbol, string exchange,
                List<string> permissions, bool noMER = false)
        {
            _logger.Info("{Class} : {Method}, Get symbol data from provider for symbol: {Symbol}.", nameof(Helper), nameof(GetSymbolDataFromProvider), symbol);
            var dataProvider = GlobalProvider.Instance.GetProvider<IDataProvider>("SymbolDataProvider");
            if (dataProvider == null)
                return default;

            dynamic data = new ExpandoObject();
            data.RequestType = requestType;
            data.Exchange = exchange;
            data.Permissions = permissions;
            data.Symbol = symbol;
            // The key joins request type and symbol with an underscore: requestType "X" with
            // symbol "ABC" gives "X_ABC". A null symbol concatenates as empty, giving "X_".
            data.QueryKey = requestType + "_" + symbol;
            data.NoMER = noMER;
            return dataProvider.GetData<TResult>(data as ExpandoObject);
        }

        /// <summary>
        /// Lets callers that have already assembled their own ExpandoObject send it to the same
        /// provider name unchanged.
        /// </summary>
        public static TResult GetSymbolDataFromProvider<TResult>(ExpandoObject data)
        {
            return GetDataFromDataProvider<TResult>("SymbolDataProvider", data);
        }

        #endregion

        #region L2 Data

        /// <summary>
        /// The provider is looked up as a streamable provider typed on a whole sequence of
        /// SymbolData, so a batch of symbols goes out in one GetData call;
        /// UnSubscribeL2DataFromProvider uses the same name and type.
        /// </summary>
        public static TResult GetL2DataFromProvider<TResult>(IEnumerable<SymbolData> symbolDatas)
        {
            _logger.Info("{Class} : {Method}, Get L2 data from provider.", nameof(Helper), nameof(GetL2DataFromProvider));
            var l2Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<IEnumerable<SymbolData>>>("L2DataProvider");
            if (l2Provider == null)
                return default;

            return l2Provider.GetData<TResult>(symbolDatas);
        }

        /// <summary>
        /// Returns quietly when no provider resolves, so calling it after the provider is gone is
        /// harmless.
        /// </summary>
        public static void UnSubscribeL2DataFromProvider(IEnumerable<SymbolData> symbolDatas)
        {
            _logger.Info("{Class} : {Method}, Unsubscribe L2 data from provider.", nameof(Helper), nameof(UnSubscribeL2DataFromProvider));
            var l2Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<IEnumerable<SymbolData>>>("L2DataProvider");
            if (l2Provider == null)
                return;

            l2Provider.UnSubscribe(symbolDatas);
        }

        #endregion

        #region Time and Sales Data

        /// <summary>
        /// Payload is identical to an L1 quote query (request type "L1", QueryKey equal to the
        /// coalesced symbol); only the provider name tells the two apart.
        /// </summary>
        public static TResult GetTimeAndSalesDataFromProvider<TResult>(string symbol, List<string> permissions)
        {
            var dataProvider = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("TimeAndSalesProvider", dataProvider);
        }

        /// <summary>
        /// Builds exactly the same payload as GetTimeAndSalesDataFromProvider for the same symbol
        /// and permissions. The TResult parameter is not used in the body, so callers must still
        /// supply it explicitly.
        /// </summary>
        public static void UnSubscribeTimeAndSalesFromProvider<TResult>(string symbol, List<string> permissions)
        {
            _logger.Info("{Class} : {Method}, Unsubscribe L2 data from provider.", nameof(Helper), nameof(UnSubscribeTimeAndSalesFromProvider));
            var data = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            UnSubscribeFromStreamableDataProvider("TimeAndSalesProvider", data);
        }

        #endregion

        #region L2 Quotes

        /// <summary>
        /// Returns the provider itself, or null if none is registered under that name, for callers
        /// that need to use it directly.
        /// </summary>
        public static IStreamableDataProvider<SymbolData> GetMktMakerDataProvider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<SymbolData>>("MktMakerDataProvider");
        }

        public static IStreamableDataProvider<SymbolData> GetLegacyLevellIIProvider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<SymbolData>>("LegacyL2DataProvider");
        }

        /// <summary>
        /// Request must be non-null: its Symbol is read for the log before any check, so a null
        /// request throws there instead of returning default.
        /// </summary>
        public static TResult GetLegacyLevelIIDataFromProvider<TResult>(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get Legacy L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(GetLegacyLevelIIDataFromProvider), Request.Symbol);
            var l2Provider = GetLegacyLevellIIProvider();
            if (l2Provider == null)
                return default;

            return l2Provider.GetData<TResult>(Request);
        }

        /// <summary>
        /// Same precondition as the getter: Request is dereferenced for logging before the provider
        /// check.
        /// </summary>
        public static void UnSubscribeLegacyL2DataFromProvider(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Unsubscribe Legacy L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(UnSubscribeLegacyL2DataFromProvider), Request.Symbol);
            var l2Provider = GetLegacyLevellIIProvider();
            if (l2Provider == null)
                return;

            l2Provider.UnSubscribe(Request);
        }

        /// <summary>
        /// Follows the same lookup, null check and GetData sequence as the legacy getter, but
        /// against the market-maker provider.
        /// </summary>
        public static TResult GetMktMakerQuoteDataFromProvider<TResult>(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(GetMktMakerQuoteDataFromProvider), Request.Symbol);
            var l2Provider = GetMktMakerDataProvider();
            if (l2Provider == null)
                return default;

            return l2Provider.GetData<TResult>(Request);
        }

        public static void UnSubscribeMktMakerQuoteDataFromProvider(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Unsubscribe L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(UnSubscribeMktMakerQuoteDataFromProvider), Request.Symbol);
            var l2Provider = GetMktMakerDataProvider();
            if (l2Provider == null)
                return;

            l2Provider.UnSubscribe(Request);
        }

        #endregion

        #region BBO1 Data

        /// <summary>
        /// Separate provider name from the market-maker and legacy L2 lookups; the getter and
        /// unsubscribe below both resolve it through this method.
        /// </summary>
        public static IStreamableDataProvider<SymbolData> GetMktBBO10DataProvider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<SymbolData>>("MktBBO10DataProvider");
        }

        /// <summary>
        /// Request must be non-null because Request.Symbol is logged first; a missing provider
        /// returns default.
        /// </summary>
        public static TResult GetMktBBO10QuoteDataFromProvider<TResult>(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(GetMktBBO10QuoteDataFromProvider), Request.Symbol);
            var l2Provider = GetMktBBO10DataProvider();
            if (l2Provider == null)
                return default;

            return l2Provider.GetData<TResult>(Request);
        }

        public static void UnSubscribeMktBBO10QuoteDataFromProvider(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Unsubscribe L2 quotes data from provider for Request {Symbol}.", nameof(Helper), nameof(UnSubscribeMktBBO10QuoteDataFromProvider), Request.Symbol);
            var l2Provider = GetMktBBO10DataProvider();
            if (l2Provider == null)
                return;

            l2Provider.UnSubscribe(Request);
        }
        #endregion

        #region Order Data

        /// <summary>
        /// Unlike the other order lookups, this provider is typed on QueryDetail, so it receives a
        /// query object extracted from the request rather than the SymbolData itself.
        /// </summary>
        public static IStreamableDataProvider<QueryDetail> GetOrderProvider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>("OrderDataProviderDTO");
        }
        public static IStreamableDataProvider<SymbolData> GetMktOrderBookProvider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<SymbolData>>("MktOrderBookProvider");
        }
        /// <summary>
        /// Returns default both when no provider resolves and when the symbol is null or empty, so
        /// an empty symbol never reaches the provider.
        /// </summary>
        public static TResult GetOrderBookDataFromProvider<TResult>(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get Order book data from provider for symbol {Symbol}.", nameof(Helper), nameof(GetOrderBookDataFromProvider), Request.Symbol);
            var Provider = GetMktOrderBookProvider();
            if (Provider == null || string.IsNullOrEmpty(Request.Symbol))
                return default;

            return Provider.GetData<TResult>(Request);
        }
        /// <summary>
        /// After the same provider and symbol checks, it forwards Request.QueryDTO.QueryObject
        /// instead of the request, so QueryDTO must be set or the call throws.
        /// </summary>
        public static TResult GetOpenOrdeDataFromProvider<TResult>(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get Open Order data from provider for symbol {Symbol}.", nameof(Helper), nameof(GetOpenOrdeDataFromProvider), Request.Symbol);
            var Provider = GetOrderProvider();
            if (Provider == null || string.IsNullOrEmpty(Request.Symbol))
                return default;
            var Request2 = Request.QueryDTO.QueryObject;
            return Provider.GetData<TResult>(Request2);
        }

        /// <summary>
        /// Maps an order onto an L2 book row. Time is reduced to hours and minutes, seconds are
        /// dropped, and a time that neither parse accepts leaves resultTime at default(DateTime),
        /// which yields a zero TimeSpan.
        /// </summary>
        public static L2Data ToL2Data(this Order orderData)
        {
            DateTime resultTime;
            string time = string.Empty;
            // TryParse uses the current culture; the exact "d/M/yyyy h:m:s tt" pattern is tried
            // only when that fails, because || stops after the first success.
            if (DateTime.TryParse(orderData.Time, out resultTime) || DateTime.TryParseExact(orderData.Time, "d/M/yyyy h:m:s tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out resultTime))
                time = resultTime.ToString("HH: mm");
            else
                time = resultTime.ToString("HH: mm");

            // The "HH: mm" format puts a space after the colon, so "14:05" becomes "14: 05" and
            // splits into "14" and " 05"; Convert.ToInt32 accepts the leading space, giving a span
            // of 14 hours 5 minutes.
            string[] times = time.Split(':');
            TimeSpan span = new TimeSpan(Convert.ToInt32(times[0]), Convert.ToInt32(times[1]), 0);

            // SideDesc must equal "BUY" exactly (case-sensitive) to give 'B'; any other value,
            // including null, gives 'A'. Rank is fixed at -1, IsBook is false and L2DataType is
            // "ORDER", and the source order stays attached as OrderData.
            L2Data data = new L2Data()
            {
                Price = orderData.Price,
                MapKey = orderData.OrderID + orderData.ID,
                Maker = orderData.Destination,
                MakerDescription = orderData.Destination,
                BidOrAsk = orderData.SideDesc == "BUY" ? 'B' : 'A',
                Rank = -1,
                Size = Convert.ToDouble(orderData.CompleteQty),
                Time = span,
                IsBook = false,
                OrderData = orderData,
                L2DataType = "ORDER"
            };
            return data;
        }
        /// <summary>
        /// Mirrors GetOrderBookDataFromProvider: an empty symbol or a missing provider skips the
        /// call, so it matches only requests the getter would have sent.
        /// </summary>
        public static void UnSubscribeOrderBookDataFromProvider(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get Order book data from provider for Request {Symbol}.", nameof(Helper), nameof(UnSubscribeOrderBookDataFromProvider), Request.Symbol);
            var Provider = GetMktOrderBookProvider();
            if (Provider == null || string.IsNullOrEmpty(Request.Symbol))
                return;

            Provider.UnSubscribe(Request);
        }
        /// <summary>
        /// Sends Request.UnsubQueryDTO.QueryObject, not the QueryDTO used when fetching, so that
        /// member must be populated before unsubscribing.
        /// </summary>
        public static void UnSubscribeOpenOrderDataFromProvider(SymbolData Request)
        {
            _logger.Info("{Class} : {Method}, Get Open Order book data from provider for Request {Symbol}.", nameof(Helper), nameof(UnSubscribeOpenOrderDataFromProvider), Request.Symbol);
            var Provider = GetOrderProvider();
            if (Provider == null || string.IsNullOrEmpty(Request.Symbol))
                return;
            Provider.UnSubscribe(Request.UnsubQueryDTO.QueryObject);
        }


        #endregion

        #region Settings

        /// <summary>
        /// Reads settings through the IDataProvider lookup under the name "SettingService".
        /// </summary>
        public static TResult GetSettingsFromProvider<TResult>(ExpandoObject param)
        {
            return GetDataFromDataProvider<TResult>("SettingService", param);
        }

        /// <summary>
        /// Uses the same name as the read, but asks for IServiceProvider and calls SendData. The
        /// object result is cast to TResult, so a result of another type throws
        /// InvalidCastException, and a null result throws when TResult is a value type.
        /// </summary>
        public static TResult SaveSettingsByProvider<TResult>(ExpandoObject param)
        {
            var provider = GlobalProvider.Instance.GetProvider<IServiceProvider>("SettingService");
            if (provider == null)
                return default;
            return (TResult)provider.SendData(param);
        }

        #endregion

        #region OHLC Data

        /// <summary>
        /// QueryKey joins all four arguments with semicolons: "ABC", "1D", "S", "E" gives
        /// "ABC;1D;S;E", so each time range gets its own key. Period, StartTime and EndTime are
        /// then added as separate payload fields through AddOrUpdate.
        /// </summary>
        public static TResult GetOHLCDataFromProvider<TResult>(string symbol, string period, string startTime, string endTime, List<string> permissions)
        {
            var data = GetDataForMarketDataQuery($"{symbol};{period};{startTime};{endTime}", "L1", symbol, string.Empty, permissions);
            data.AddOrUpdate<string>("Period", period);
            data.AddOrUpdate<string>("StartTime", startTime);
            data.AddOrUpdate<string>("EndTime", endTime);
            return GetDataFromDataProvider<TResult>("OHLCDataProvider", data);
        }

        #endregion

        #region Ranking Data

        /// <summary>
        /// Returns default without contacting the provider when rankingType or market is null or
        /// empty.
        /// </summary>
        public static TResult GetRankingDataFromProvider<TResult>(string rankingType, string market, List<string> permissions)
        {
            _logger.Info("{Class} : {Method}, Get Ranking data from provider for rankingType {RankingType}.", nameof(Helper), nameof(GetRankingDataFromProvider), rankingType);
            var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("MktRankingProvider");
            if (dataProvider == null || string.IsNullOrEmpty(rankingType) || string.IsNullOrEmpty(market))
                return default;
            var data = new ExpandoObject();
            // Request joins type and market with a plus sign: "A" and "B" give "A+B". Permissions
            // go under the key spelled "MarketDataAggrements".
            data.AddOrUpdate<string>("Request", rankingType + "+" + market);
            data.AddOrUpdate<List<string>>("MarketDataAggrements", permissions);
            return dataProvider.GetData<TResult>(data);
        }

        /// <summary>
        /// Uses the same "type+market" Request value as the getter but sends no permissions, and
        /// skips the call on the same empty checks.
        /// </summary>
        public static void UnSubscribeRankingDataFromProvider(string rankingType, string market)
        {
            _logger.Info("{Class} : {Method}, Get Ranking data from provider for rankingType {RankingType}.", nameof(Helper), nameof(UnSubscribeRankingDataFromProvider), rankingType);
            var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("MktRankingProvider");
            if (dataProvider == null || string.IsNullOrEmpty(rankingType) || string.IsNullOrEmpty(market))
                return;
            var data = new ExpandoObject();
            data.AddOrUpdate<string>("Request", rankingType + "+" + market);
            dataProvider.UnSubscribe(data);
        }

        /// <summary>
        /// Same name the L1 quote getter and unsubscribe use; this one returns the provider as
        /// IStreamableDataProvider for direct use.
        /// </summary>
        public static IStreamableDataProvider GetL1Provider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("MktProvider");
        }

        /// <summary>
        /// Extension on string. GetDataFromDataProvider looks "MktProvider" up as IDataProvider,
        /// while UnSubscribeL1QuoteDataFromProvider looks the same name up as
        /// IStreamableDataProvider.
        /// </summary>
        public static TResult GetL1QuoteDataFromProvider<TResult>(this string symbol, List<string> permissions)
        {
            var data = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("MktProvider", data);
        }

        /// <summary>
        /// Builds the same payload as the getter from the same symbol and permissions.
        /// </summary>
        public static void UnSubscribeL1QuoteDataFromProvider(this string symbol, List<string> permissions)
        {
            var data = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            UnSubscribeFromStreamableDataProvider("MktProvider", data);
        }

        #endregion

        /// <summary>
        /// The payload carries a single field, AccountsList, holding the list as given; a null list
        /// is sent as null.
        /// </summary>
        public static TResult GetFeeAndCommissionFromProvider<TResult>(List<string> AccountsList)
        {

            dynamic data = new ExpandoObject();
            data.AccountsList = AccountsList;
            return GetDataFromDataProvider<TResult>("FeeAndCommissionService", data as ExpandoObject);
        }

        /// <summary>
        /// Single-field payload carrying the formula id.
        /// </summary>
        public static TResult GetPlanDetailsFromProvider<TResult>(int FormulaId)
        {
            dynamic data = new ExpandoObject();
            data.FormulaId = FormulaId;
            return GetDataFromDataProvider<TResult>("PlanDetailsService", data as ExpandoObject);
        }


        #region Level1

        /// <summary>
        /// Same payload as GetL1QuoteDataFromProvider, but sent to the provider named
        /// "MktL1Provider".
        /// </summary>
        public static TResult GetL1QuoteDeltaDataFromProvider<TResult>(string symbol, List<string> permissions)
        {
            var data = GetDataForMarketDataQuery(symbol ?? "", "L1", symbol, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("MktL1Provider", data);
        }

        #endregion

        #region Option Chain

        /// <summary>
        /// Uses the option payload builder with request type "OPTIONS" and an empty OSI symbol, so
        /// the QueryKey comes from the symbol alone.
        /// </summary>
        public static TResult GetOptionChainDataFromProvider<TResult>(string symbol, List<string> permissions)
        {
            var data = GetDataForOptionMarketDataQuery(symbol ?? "", "OPTIONS", symbol, string.Empty, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("OptionsChainDataProvider", data);
        }

        #endregion

        #region Option L1
        /// <summary>
        /// Returns the option L1 provider named "OptMktProvider", or null, for direct use.
        /// </summary>
        public static IStreamableDataProvider GetOptionL1Provider()
        {
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("OptMktProvider");
        }

        /// <summary>
        /// Request type here is "optl1". When activSymbol is null or empty and omsSymbol is set,
        /// the builder uses omsSymbol as the QueryKey, so one OSI symbol is enough to key the
        /// request.
        /// </summary>
        public static TResult GetOptionL1QuoteDataFromProvider<TResult>(this string activSymbol, string omsSymbol, List<string> permissions)
        {
            var data = GetDataForOptionMarketDataQuery(activSymbol ?? "", "optl1", activSymbol, omsSymbol, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("OptMktProvider", data);
        }

        /// <summary>
        /// Same payload as the option chain query, sent to "OptionMarketWindowDataProvider"
        /// instead.
        /// </summary>
        public static TResult GetOptionMktDataFromProvider<TResult>(string symbol, List<string> permissions)
        {
            var data = GetDataForOptionMarketDataQuery(symbol ?? "", "OPTIONS", symbol, string.Empty, string.Empty, permissions);
            return GetDataFromDataProvider<TResult>("OptionMarketWindowDataProvider", data);
        }


        /// <summary>
        /// Builds the same payload as GetOptionMktDataFromProvider for the same arguments.
        /// </summary>
        public static void UnSubscribeOptionMktDataFromProvider(string symbol, List<string> permissions)
        {
            var data = GetDataForOptionMarketDataQuery(symbol ?? "", "OPTIONS", symbol, string.Empty, string.Empty, permissions);
            UnSubscribeFromStreamableDataProvider("OptionMarketWindowDataProvider", data);
        }

        /// <summary>
        /// Builds its payload with request type "OPTIONS", while the getter above uses "optl1"; the
        /// symbols, permissions and QueryKey fallback are otherwise the same.
        /// </summary>
        public static void UnSubscribeOptionL1QuoteDataFromProvider(this string activSymbol, string omsSymbol, List<string> permissions)
        {
            var data = GetDataForOptionMarketDataQuery(activSymbol ?? "", "OPTIONS", activSymbol, omsSymbol, string.Empty, permissions);
            UnSubscribeFromStreamableDataProvider("OptMktProvider", data);
        }
        #endregion

        #region Data Provider Helper Methods

        /// <summary>
        /// Central GetData route for most methods above. A name with no registered provider returns
        /// default(TResult): null for reference types, zero or false for value types. Callers
        /// cannot tell that case from a provider that returned the same value.
        /// </summary>
        public static TResult GetDataFromDataProvider<TResult>(string providerName, ExpandoObject data)
        {
            var provider = GlobalProvider.Instance.GetProvider<IDataProvider>(providerName);
            if (provider == null)
                return default(TResult);
            return provider.GetData<TResult>(data);
        }

        /// <summary>
        /// Used by unsubscribe paths that build an ExpandoObject; silently does nothing when no
        /// streamable provider resolves under the name.
        /// </summary>
        public static void UnSubscribeFromStreamableDataProvider(string providerName, ExpandoObject data)
        {
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(providerName);
            if (provider == null)
                return;
            provider.UnSubscribe(data);
        }

        /// <summary>
        /// Returns null when no service provider resolves, otherwise whatever SendData returns,
        /// uncast.
        /// </summary>
        public static object SendDatatoServiceProvider(string providerName, object Data)
        {
            var provider = GlobalProvider.Instance.GetProvider<IServiceProvider>(providerName);
            if (provider == null)
                return null;
            return provider.SendData(Data);
        }

        #endregion

        #region Data Conversion Helper Methods

        /// <summary>
        /// Accepts only a boxed long or a string; any other type, including int and null, returns
        /// TimeSpan.Zero.
        /// </summary>
        public static TimeSpan ConvertMktTimeToTimeSpan(object mktTime)
        {
            if (mktTime is long)
            {
                var lVal = (long)mktTime;
                // The long is divided by 100 before becoming ticks, so each unit is one hundredth
                // of a tick: 1,000,000,000 becomes 10,000,000 ticks, one second. The integer
                // division drops any remainder below 100.
                return TimeSpan.FromTicks(lVal / 100); //The TimeSpan ticks are one ten million of a second (or 100 nano seconds).
            }
            else
            {
                if (mktTime is string)
                {
                    // workaround for missing subseconds
                    var strTime = mktTime as string;

                    strTime.ThrowArgIfNull(nameof(strTime));

                    // Sixteen characters is "hh:mm:ss." plus the seven fraction digits the format
                    // allows, so longer input is cut to fit ParseExact.
                    if (strTime.Length > 16)
                        strTime = strTime.Remove(16);

                    // A time with no fraction, such as "09:30:15" (8 characters), gets a trailing
                    // dot because the pattern's dot is literal; the seven F digits are optional,
                    // so "09:30:15." parses to 9h 30m 15s.
                    if (strTime.Length < 9)
                    {
                        strTime += ".";
                    }
                    return TimeSpan.ParseExact(strTime, @"hh\:mm\:ss\.FFFFFFF", CultureInfo.InvariantCulture);
                }
                return TimeSpan.Zero;
            }

        }

        /// <summary>
        /// Builds the common quote payload with five dynamic members: RequestType, Exchange,
        /// Permissions, Symbol and QueryKey. Their spellings are the field names the provider
        /// receives, and every market-data method above that calls it shares them.
        /// </summary>
        private static ExpandoObject GetDataForMarketDataQuery(string queryKey, string requestType, string symbol, string Exchange, List<string> permissions)
        {
            dynamic data = new ExpandoObject();
            data.RequestType = requestType;
            data.Exchange = Exchange;
            data.Permissions = permissions;
            data.Symbol = symbol;
            data.QueryKey = queryKey;
            return data as ExpandoObject;
        }
        /// <summary>
        /// Same five members as the plain builder plus OSISymbol. When queryKey is null or empty
        /// and omsSymbol is set, QueryKey becomes omsSymbol: queryKey "" with omsSymbol "X" gives
        /// QueryKey "X".
        /// </summary>
        private static ExpandoObject GetDataForOptionMarketDataQuery(string queryKey, string requestType, string symbol, string omsSymbol, string Exchange, List<string> permissions)
        {
            if (string.IsNullOrEmpty(queryKey) && !string.IsNullOrEmpty(omsSymbol))
                queryKey = omsSymbol;

            dynamic data = new ExpandoObject();
            data.RequestType = requestType;
            data.Exchange = Exchange;
            data.Permissions = permissions;
            data.Symbol = symbol;
            data.QueryKey = queryKey;
            data.OSISymbol = omsSymbol;
            return data as ExpandoObject;
        }

        #endregion

        /// <summary>
        /// Maps a flat field name to a pair of level and attribute: "Ask3Size" gives ("Ask3",
        /// "Size") and "Bid" gives ("Bid", "Price"). Ask and Bid, and Ask1 through Ask10 and Bid1
        /// through Bid10, have Price and Size entries. Only Ask, Ask1, Bid and Bid1 also have a
        /// Time entry, so 48 keys in all.
        /// </summary>
        public static Dictionary<string, Pair<string, string>> L2DatakeyValuePairs = new Dictionary<string, Pair<string, string>>()
        {
            {"Ask", new Pair<string, string>("Ask", "Price")},{"AskSize", new Pair<string, string>("Ask", "Size")},{"AskTime", new Pair<string, string>("Ask", "Time")},
            {"Ask1", new Pair<string, string>("Ask1", "Price")},{"Ask1Size", new Pair<string, string>("Ask1", "Size")},{"Ask1Time", new Pair<string, string>("Ask1", "Time")},
            {"Ask2", new Pair<string, string>("Ask2", "Price")},{"Ask2Size", new Pair<string, string>("Ask2", "Size")},{"Ask3", new Pair<string, string>("Ask3", "Price")},
            {"Ask3Size", new Pair<string, string>("Ask3", "Size")},{"Ask4", new Pair<string, string>("Ask4", "Price")},{"Ask4Size", new Pair<string, string>("Ask4", "Size")},
            {"Ask5", new Pair<string, string>("Ask5", "Price")},{"Ask5Size", new Pair<string, string>("Ask5", "Size")},{"Ask6", new Pair<string, string>("Ask6", "Price")},
            {"Ask6Size", new Pair<string, string>("Ask6", "Size")},{"Ask7", new Pair<string, string>("Ask7", "Price")},{"Ask7Size", new Pair<string, string>("Ask7", "Size")},
            {"Ask8", new Pair<string, string>("Ask8", "Price")},{"Ask8Size", new Pair<string, string>("Ask8", "Size")},{"Ask9", new Pair<string, string>("Ask9", "Price")},
            {"Ask9Size", new Pair<string, string>("Ask9", "Size")},{"Ask10", new Pair<string, string>("Ask10", "Price")},{"Ask10Size", new Pair<string, string>("Ask10", "Size")},
            {"Bid", new Pair<string, string>("Bid", "Price")},{"BidSize", new Pair<string, string>("Bid", "Size")},{"BidTime", new Pair<string, string>("Bid", "Time")},
            {"Bid1", new Pair<string, string>("Bid1", "Price")},{"Bid1Size", new Pair<string, string>("Bid1", "Size")},{"Bid1Time", new Pair<string, string>("Bid1", "Time")},
            {"Bid2", new Pair<string, string>("Bid2", "Price")},{"Bid2Size", new Pair<string, string>("Bid2", "Size")},{"Bid3", new Pair<string, string>("Bid3", "Price")},
            {"Bid3Size", new Pair<string, string>("Bid3", "Size")},{"Bid4", new Pair<string, string>("Bid4", "Price")},{"Bid4Size", new Pair<string, string>("Bid4", "Size")},
            {"Bid5", new Pair<string, string>("Bid5", "Price")},{"Bid5Size", new Pair<string, string>("Bid5", "Size")},{"Bid6", new Pair<string, string>("Bid6", "Price")},
            {"Bid6Size", new Pair<string, string>("Bid6", "Size")},{"Bid7", new Pair<string, string>("Bid7", "Price")},{"Bid7Size", new Pair<string, string>("Bid7", "Size")},
            {"Bid8", new Pair<string, string>("Bid8", "Price")},{"Bid8Size", new Pair<string, string>("Bid8", "Size")},{"Bid9", new Pair<string, string>("Bid9", "Price")},
            {"Bid9Size", new Pair<string, string>("Bid9", "Size")},{"Bid10", new Pair<string, string>("Bid10", "Price")},{"Bid10Size", new Pair<string, string>("Bid10", "Size")},
        };

        //MRCD => EA=ARCA, EI=NASDAQ, OB=NYSE
        public static Dictionary<string, string> MakerDict = new Dictionary<string, string>
        {
            { "EA", "ARCA" },
            { "EI", "NSDQ" },
            { "OB", "NYSE" },
        };
    }


}
