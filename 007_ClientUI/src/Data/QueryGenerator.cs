/*
 * Builds query messages for named data caches from a table of per-type templates that LoadData
 * fills on the shared instance. Callers ask for a one-time, subscription or unsubscribe request,
 * and the wrappers forward to one of two parallel builders: GetQueryCore returns a dynamic
 * ExpandoObject, and GetQueryRequest returns a typed QueryRequest with QueryDetail bodies. Both
 * builders look up the template and derive a query key from user, booth and type. They then merge
 * the template condition and predicate with the caller's filter and with the account restriction
 * that CreateGlobalQueryPredicate builds once, and render a SELECT text with an optional LIMIT.
 * Position types are then wrapped in an outer request that also carries a LocateSummary query.
 * LoadData and the user, booth and account data in StaticData must be in place first; otherwise
 * lookups return null and no account restriction is applied.
 */
using CefSharp;
using Client.LibBO.Transactional;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Client.MktLibBO;

namespace Client.UI.Data
{
    /// <summary>
    /// One shared instance holds both template tables and the cached account strings, and callers
    /// reach it through Instance. No constructor is declared, so the implicit public one still
    /// allows separate instances, each starting with empty tables.
    /// </summary>
    public class QueryGenerator
    {
        /// <summary>
        /// Logger looked up by name. GetQueryObject and GetQueryDetail each write one Info entry
        /// before rendering a query and one after.
        /// </summary>
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Static lock used in two places: the first creation of the instance, and the one-time
        /// build of the account strings in CreateGlobalQueryPredicate. Neither use takes the other
        /// inside this class.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static QueryGenerator queryGenerator;
        /// <summary>
        /// Lazily created process-wide instance. The new instance has empty template tables until
        /// LoadData runs on it.
        /// </summary>
        public static QueryGenerator Instance
        {
            get
            {
                // The outer null test skips the lock once the instance exists, so most reads take
                // no lock at all.
                if (queryGenerator is null)
                {
                    lock (_lock)
                    {
                        // Second test under the lock: two threads that both saw null at the outer
                        // test still produce only one instance, because the second thread finds it
                        // already assigned.
                        if (queryGenerator is null)
                        {
                            queryGenerator = new QueryGenerator();
                        }
                    }
                }
                return queryGenerator;
            }
        }
        /// <summary>
        /// Account restriction in SQL form, for example " ( Account IN (  'A1', 'B2' ) )" with its
        /// leading space. It stays null until CreateGlobalQueryPredicate finds a booth and at least
        /// one account. Its nullness is what that method tests, so assigning it from outside also
        /// stops the build and replaces the restriction for every later query.
        /// </summary>
        public string? GlobalQueryCondition { get; set; }

        /// <summary>
        /// The same account list in predicate form, with values in double quotes. UpdatePredicate
        /// checks it for null before calling the builder, but UpdateQuery calls the builder
        /// regardless.
        /// </summary>
        public string? GlobalQueryPredicate { get; set; }
        /// <summary>
        /// Primary templates keyed by query type. For any type absent here, every non-fallback
        /// builder call returns null.
        /// </summary>
        public readonly Dictionary<QueryType, QueryData> queryDatas = new ();
        /// <summary>
        /// Alternative templates, used when a caller passes fallback true. Their static-data
        /// conditions compare USERNAME with an empty literal instead of the current user's name,
        /// and the keys built from them get a _Fallback suffix.
        /// </summary>
        public readonly Dictionary<QueryType, QueryData> fallbackQueryDatas = new ();

        /// <summary>
        /// Typed one-time request. The wrappers differ only in the RequestType value passed
        /// through, and each returns null when no template exists for the type.
        /// </summary>
        internal QueryRequest GetOneTimeQueryRequest(QueryType queryType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            return GetQueryRequest(queryType, (int)RequestType.OneTime, fallback, updateQuery, orderBy, customQueryKey);
        }

        /// <summary>
        /// Typed subscription request. GetQueryRequest also calls it to build the LocateSummary
        /// query nested inside each position subscription.
        /// </summary>
        public QueryRequest GetContinousQueryRequest(QueryType queryType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            return GetQueryRequest(queryType, (int)RequestType.Continuos, fallback, updateQuery, orderBy, customQueryKey);
        }
        /// <summary>
        /// Typed unsubscribe request. It reads only the primary table and passes no filter or
        /// ordering, so the generated key never ends in _Fallback unless customQueryKey supplies
        /// that text. The full query text, with account restriction, is still rendered.
        /// </summary>
        public QueryRequest GetUnsubscribeQueryRequest(QueryType queryType, string customQueryKey = "")
        {
            return GetQueryRequest(queryType, (int)RequestType.Unsubscribe, false, "", "", customQueryKey);
        }

        /// <summary>
        /// Dynamic one-time request, using the same rules as the typed wrapper but returning an
        /// ExpandoObject.
        /// </summary>
        internal ExpandoObject GetOneTimeQuery(QueryType queryType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            return GetQueryCore(queryType, (int)RequestType.OneTime, fallback, updateQuery, orderBy, customQueryKey);
        }

        /// <summary>
        /// Dynamic subscription request. GetQueryCore calls it with LocateSummary to fill
        /// LocateCache on position requests.
        /// </summary>
        public ExpandoObject GetContinousQuery(QueryType queryType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            return GetQueryCore(queryType, (int)RequestType.Continuos, fallback, updateQuery, orderBy, customQueryKey);
        }
        /// <summary>
        /// Dynamic unsubscribe request; like the typed one, it always reads the primary table.
        /// </summary>
        public ExpandoObject GetUnsubscribeQuery(QueryType queryType, string customQueryKey = "")
        {
            return GetQueryCore(queryType, (int)RequestType.Unsubscribe, false, "", "", customQueryKey);
        }

        /// <summary>
        /// Dynamic counterpart of GetQueryRequest, with the same lookup, key and text rules. Its
        /// results differ in four ways: QueryType holds the enum rather than an int, the body is an
        /// ExpandoObject, the position wrapper's provider is PositionsWithMktData, and the locate
        /// query sits in LocateCache as a subscription whatever reqType is.
        /// </summary>
        private ExpandoObject GetQueryCore(QueryType queryType, int reqType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            // The default key joins user description, booth and type name with underscores: user
            // U1, booth B7 and type Orders give U1_B7_Orders. A non-empty customQueryKey replaces
            // it entirely; a null or empty one leaves the default.
            string queryKey = string.IsNullOrEmpty(customQueryKey) ? $"{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_{queryType}" : customQueryKey;
            QueryData queryData;
            // Choosing the table here also decides whether the key gets the fallback suffix below.
            if (!fallback)
            {
                if (!(queryDatas.ContainsKey(queryType)))
                {
                    // null! only silences the nullable analysis; callers still receive null at run
                    // time for an unknown type and must check for it.
                    return null!;
                }
                queryData = queryDatas[queryType];
            }
            else
            {
                if (!(fallbackQueryDatas.ContainsKey(queryType)))
                {
                    return null!;
                }
                // The suffix is appended after the key is chosen, so a custom key gets it too:
                // custom key K with fallback true becomes K_Fallback.
                queryKey += "_Fallback";
                queryData = fallbackQueryDatas[queryType];
            }

            // Members assigned through dynamic become entries of the ExpandoObject named Provider,
            // QueryType and QueryObject.
            dynamic newQueryRequest = new ExpandoObject();
            newQueryRequest.Provider = queryData.Provider;
            newQueryRequest.QueryType = queryType;
            // With a caller filter, the SQL condition is the template condition AND the filter, or
            // the filter alone when the template has none. The account restriction is then
            // appended if the template asks for it, and only after that " Order By " and orderBy.
            // The predicate gets the same filter with single quotes turned into double quotes.
            // UpdateQuery is evaluated before UpdatePredicate in this argument list, so it builds
            // the shared account strings first.
            newQueryRequest.QueryObject = updateQuery is not null && updateQuery != "" ?
                    GetQueryObject(queryKey, queryData.Columns, queryData.Cache, queryData.Table, UpdateQuery(queryData.Condition == "" ? updateQuery : queryData.Condition + " AND " + updateQuery, queryData.ApplyAccountsConstraints) + (string.IsNullOrEmpty(orderBy) ? "" : " Order By " + orderBy), UpdatePredicate(queryData.Predicate == "" ? updateQuery.Replace("'", "\"") : queryData.Predicate + " AND " + updateQuery.Replace("'", "\""), queryData.ApplyAccountsConstraints), reqType, UpdateQueryExpression(queryData.ApplyExpression)) :
                    GetQueryObject(queryKey, queryData.Columns, queryData.Cache, queryData.Table, UpdateQuery(queryData.Condition, queryData.ApplyAccountsConstraints) + (string.IsNullOrEmpty(orderBy) ? "" : " Order By " + orderBy), UpdatePredicate(queryData.Predicate, queryData.ApplyAccountsConstraints), reqType, UpdateQueryExpression(queryData.ApplyExpression));

            // Each template whose provider is PositionProviderDTO appears in this list, and
            // GetQueryRequest repeats the same list. A new position type has to be added to both,
            // or it is returned without the wrapper.
            if (queryType == QueryType.EquityPositions || queryType == QueryType.OptionPositions 
                || queryType == QueryType.FilteredPositionRecords || queryType == QueryType.FilteredOptionPositionRecords
                || queryType == QueryType.EquityFirmPositions || queryType == QueryType.PaginationEquityPositions
                || queryType == QueryType.PaginationFilterEquityPositions || queryType == QueryType.PaginationOptionPositions
                || queryType == QueryType.PaginationFilterOptionPositions || queryType == QueryType.PortfolioSummaryPositions
                || queryType == QueryType.FilteredPortfolioSummaryPositionRecords || queryType == QueryType.PaginationPortfolioSummaryPositions
                || queryType == QueryType.PaginationFilterPortfolioSummaryPositions || queryType == QueryType.Positions)
            {
                // dynamicQuery refers to the same object as newQueryRequest, so the two members
                // set below land on the inner request itself.
                dynamic dynamicQuery = newQueryRequest;
                // Read from StaticData each time a position request is built.
                dynamicQuery.MarketDataAggrements = StaticData.Instance.MarketDataAggrementsAccepted;
                // Nested LocateSummary subscription. That template applies the account
                // restriction, so the locate query covers the same accounts. LocateSummary is not
                // in the position list, so this call does not wrap again.
                dynamicQuery.LocateCache = GetContinousQuery(QueryType.LocateSummary, false, "", "", "");

                // The outer object keeps the original QueryType but names the PositionsWithMktData
                // provider, and its QueryObject is the whole inner request, provider included.
                dynamic updatedQueryRequest = new ExpandoObject();
                updatedQueryRequest.Provider = "PositionsWithMktData";
                updatedQueryRequest.QueryType = queryType;
                updatedQueryRequest.QueryObject = dynamicQuery;
                return updatedQueryRequest;
            }
            // Non-position types return the request exactly as built above.
            return newQueryRequest;
        }

        /// <summary>
        /// Fills both template tables from fixed entries. The user description and booth ID are
        /// baked into the conditions here, so LoadData must run after they are set, and later
        /// changes to them are not picked up. A second call on the same instance throws
        /// ArgumentException from Dictionary.Add at the first entry, before anything new is added.
        /// </summary>
        public void LoadData()
        {
            // Single quotes are doubled before interpolation so that a value containing one stays
            // inside its SQL string literal: user A'B is written as 'A''B'.
            string userName = EscapeSqlLiteral(StaticData.Instance.OriginatingUserDesc);
            string boothId = EscapeSqlLiteral(StaticData.Instance.BoothID);

            // Condition is the SQL text placed after WHERE; Predicate is a separate expression
            // sent beside the query text. The two are written independently, in differing syntax
            // across entries, so editing one does not change the other. Table keeps ORDER in
            // double quotes, rendering as SELECT * FROM "Orders"."ORDER".
            queryDatas.Add(QueryType.Level2OpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade='false')", Predicate = "( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade==false)", ApplyAccountsConstraints = true });
            // The UnknownAccount types leave the account restriction off, so their own conditions
            // alone decide which rows match.
            queryDatas.Add(QueryType.UnknownAccountAllOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade='false'", Predicate = "IsOptionTrade==false", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.UnknownAccountOpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade='false')", Predicate = "( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade==false)", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.UnknownAccountExecutions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade='false'", Predicate = "IsOptionTrade==false", ApplyAccountsConstraints = false });
            // The Filtered record types apply no account restriction; any further narrowing comes
            // only from the updateQuery filter passed in.
            queryDatas.Add(QueryType.FilteredPositionRecords, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade='false' AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredOptionPositionRecords, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade='true' AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredPortfolioSummaryPositionRecords, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "( PositionOperation IN (1, 2) )", Predicate = "( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredExecOrderRecords, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade='false'", Predicate = "IsOptionTrade==false", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredOpenOrdersRecords, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade='false')", Predicate = "( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade==false )", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredAllOrderRecords, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredExecOrderOptionTradeRecords, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredOpenOrdersOptionTradeRecords, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade='true')", Predicate = "IsOptionTrade=TRUE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade==true)", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.FilteredAllOrderOptionTradeRecords, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = false });
            // The audit-trail templates have an empty Predicate. With the account restriction on,
            // UpdatePredicate returns the account predicate alone.
            queryDatas.Add(QueryType.EquityOrderAuditTrail, new QueryData { Columns = "*", Provider = "OrderAuditTrailDTO", Cache = "AuditTrail", Table = "AUDITTRAIL", Condition = "IsOptionTrade=FALSE", Predicate = "", ApplyAccountsConstraints = true });
            // Empty condition, empty predicate and no account restriction: the query is the bare
            // SELECT with no WHERE, plus whatever filter or ordering the caller passes.
            queryDatas.Add(QueryType.AuditTrail, new QueryData { Columns = "*", Provider = "OrderAuditTrailDTO", Cache = "AuditTrail", Table = "AUDITTRAIL", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.OptionsAuditTrail, new QueryData { Columns = "*", Provider = "OrderAuditTrailDTO", Cache = "AuditTrail", Table = "AUDITTRAIL", Condition = "IsOptionTrade=TRUE", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.ComplexAuditTrail, new QueryData { Columns = "*", Provider = "OrderAuditTrailDTO", Cache = "AuditTrail", Table = "AUDITTRAIL", Condition = "(IsOptionTrade=TRUE OR IsComplexTrade=TRUE)", Predicate = "", ApplyAccountsConstraints = true });
            // Position templates restrict PositionOperation to 1 or 2 in both condition and
            // predicate, and the values are passed through unchanged.
            queryDatas.Add(QueryType.EquityPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.OptionPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Positions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "( PositionOperation IN (1, 2) )", Predicate = "( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true });
            // No condition but the restriction is on, so the WHERE holds the account list alone:
            // SELECT * FROM "Orders"."ORDER" WHERE  ( Account IN (  'A1' ) ). With no accounts
            // built, there is no WHERE at all.
            queryDatas.Add(QueryType.CombinedOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.PortfolioSummaryPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "( PositionOperation IN (1, 2) )", Predicate = "( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true });
            // Same filter as EquityPositions but without the account restriction; it is still in
            // the position list and gets wrapped.
            queryDatas.Add(QueryType.EquityFirmPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.PositionTrails, new QueryData { Columns = "*", Provider = "PositionTrailsDTO", Cache = "PositionTrails", Table = "POSITIONTRAIL", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Orders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.OrderOptionTrade, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.OpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade ='false')", Predicate = "IsOptionTrade=FALSE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade ==false)", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.OpenOrdersOptionTrade, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade='true')", Predicate = "IsOptionTrade=TRUE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade==true)", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Executions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.ExecutionsOptionTrade, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.BuyingPower, new QueryData { Columns = "*", Provider = "Orders", Cache = "BuyingPowers", Table = "BUYINGPOWER", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Locates, new QueryData { Columns = "*", Provider = "LocateProviderDTO", Cache = "Locates", Table = "LOCATEDETAILS", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.LocateSummary, new QueryData { Columns = "*", Provider = "LocateSummaryProviderDTO", Cache = "LocateSummary", Table = "LOCATESUMMARY", Condition = "", Predicate = "", ApplyAccountsConstraints = true });

            // Static lookup templates join a lookup table aliased a with a relation table aliased
            // b from another cache, and select only a's columns. Side renders as SELECT a.* FROM
            // "Side".SIDE a, "TraderSides".TRADERRELATIONWITH b WHERE a.VALUE = b.RECORDID AND
            // b.USERNAME = 'U1' AND b.BOOTHID = 'B7'. Cache supplies the schema of the first table
            // only, so each further table names its own cache inside Table.
            queryDatas.Add(QueryType.Side, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Side", Table = "SIDE a, \"TraderSides\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            // Destination and BoothDestinations have no condition and no account restriction, so
            // their queries have no WHERE unless the caller adds a filter.
            queryDatas.Add(QueryType.Destination, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Destination", Table = "DESTINATIONDETAILS a, \"TraderDestination\".TRADERRELATIONWITH b", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.BoothDestinations, new QueryData { Columns = "*", Provider = "StaticData", Cache = "TraderDestination", Table = "TRADERRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.DestinationAccountRelationWith, new QueryData { Columns = "*", Provider = "StaticData", Cache = "AccountRouteRelation", Table = "ACCOUNTRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Account, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Account", Table = "ACCOUNTDETAILS a, \"TraderAccount\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.TIF, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "TIF", Table = "TIMEINFORCE a, \"TraderTIF\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.OptionTIF, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OptionTIF", Table = "TIMEINFORCE a, \"TraderOptionTIF\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.CommType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CommType", Table = "COMMTYPE a, \"TraderCommType\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.OrdType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OrdType", Table = "ORDERTYPE a, \"TraderOrderType\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.OptionOrdType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OptionOrdType", Table = "ORDERTYPE a, \"TraderOptionOrdType\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.LocateTIF, new QueryData { Columns = "*", Provider = "StaticData", Cache = "LocateTIF", Table = "TIMEINFORCE", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.MktTopPerfCateg, new QueryData { Columns = "*", Provider = "StaticData", Cache = "MarketTopPerformanceCategories", Table = "MARKETTOPPERFCATG", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.MktTopPerfExchange, new QueryData { Columns = "*", Provider = "StaticData", Cache = "MarketTopPerformanceExchanges", Table = "MARKETTOPPERFEXCHANGE", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.TimeZone, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CustomTimeZoneInfo", Table = "CUSTOMTIMEZONEINFO a, \"TraderTimeZones\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            // Here the relation table b comes first, so Cache names its schema, while SIDE is
            // reached through its own quoted cache. The selected columns are b's, and this entry
            // also appends the account restriction.
            queryDatas.Add(QueryType.AccountSide, new QueryData { Columns = "b.*", Provider = "StaticData", Cache = "TraderAccountSides", Table = "TRADERACCOUNTRELATIONWITH b, \"Side\".SIDE a", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.Role, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Roles", Table = "ROLE a, \"TraderRoles\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.ExecInst, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "ExecInst", Table = "ExecInst a, \"TraderExecInst\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.NetLimitSummary, new QueryData { Columns = "*", Provider = "BuyingPowerProvider", Cache = "NetLimitSummary", Table = "NETLIMITSUMMARY", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.ETBHTB, new QueryData { Columns = "*", Provider = "EtbHtb", Cache = "EasyToBorrow", Table = "EasyToBorrow", Condition = "", Predicate = "", ApplyAccountsConstraints = false });

            queryDatas.Add(QueryType.Package, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Packages", Table = "PACKAGE a, \"TraderPackages\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });


            // Three-way join: the account table links the trader relation to booths through
            // a.BOOTH=c.BOOTHID, and only the booth columns of c are selected.
            queryDatas.Add(QueryType.Booth, new QueryData { Columns = "c.*", Provider = "StaticData", Cache = "Booths", Table = "BOOTH c, \"Account\".ACCOUNTDETAILS a, \"TraderAccount\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}' AND a.BOOTH=c.BOOTHID", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.PutCall, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "PutCall", Table = "PutCall a, \"TraderPutCall\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.CustomerFirm, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CustomerFirm", Table = "CustomerFirm a, \"TraderCustomerFirm\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.CoverUnCover, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CoveredUncovered", Table = "CoveredUncovered a, \"TraderCovered\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });
            // Reads the same ACCOUNTRELATIONWITH table as DestinationAccountRelationWith, but from
            // a different cache.
            queryDatas.Add(QueryType.SELVATROAccountRelationWith, new QueryData { Columns = "*", Provider = "StaticData", Cache = "AccountSELVATRO", Table = "ACCOUNTRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            queryDatas.Add(QueryType.SELVATRO, new QueryData { Columns = "*", Provider = "StaticData", Cache = "SELVATRO", Table = "SELVATRO", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            queryDatas.Add(QueryType.TraderPermission, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Permissions", Table = "PERMISSION a, \"TraderPermission\".TRADERRELATIONWITH b", Condition = $"a.VALUE = b.RECORDID AND b.USERNAME = '{userName}' AND b.BOOTHID = '{boothId}'", Predicate = "", ApplyAccountsConstraints = false });

            //pagination example queries.
            queryDatas.Add(QueryType.PaginationFilterOrder, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = false, ApplyExpression = true });
            // Pagination templates set ApplyExpression, which appends LIMIT with the configured
            // page size. Each PaginationFilter entry matches its plain Pagination partner except
            // that it leaves the account restriction off.
            queryDatas.Add(QueryType.PaginationFilterOpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade ='false')", Predicate = "IsOptionTrade=FALSE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade ==false)", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterExecutions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOrder, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=FALSE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade ='false')", Predicate = "IsOptionTrade=FALSE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade ==false)", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationExecutions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=FALSE", Predicate = "IsOptionTrade=FALSE", ApplyAccountsConstraints = true, ApplyExpression = true });
            // The paged position types are also in both position lists, so they get a LIMIT on the
            // inner query and the wrapper around it.
            queryDatas.Add(QueryType.PaginationEquityPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterEquityPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=FALSE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOptionOrder, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterOptionOrder, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOptionOpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade ='true')", Predicate = "IsOptionTrade=TRUE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade ==true)", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterOptionOpenOrders, new QueryData { Columns = "*", Provider = "OrderDataProviderDTO", Cache = "Orders", Table = "\"ORDER\"", Condition = "IsOptionTrade=TRUE AND ( StatusDesc NOT IN ('Filled', 'Cancelled', 'Rejected', 'Expired','Manual Cxl') AND IsOptionTrade ='true')", Predicate = "IsOptionTrade=TRUE AND ( !(StatusDesc IN(\"Filled\", \"Cancelled\", \"Rejected\", \"Expired\",\"Manual Cxl\")) && IsOptionTrade ==true)", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOptionExecutions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterOptionExecutions, new QueryData { Columns = "*", Provider = "ExecutionProviderDTO", Cache = "Executions", Table = "EXECUTION", Condition = "IsOptionTrade=TRUE", Predicate = "IsOptionTrade=TRUE", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationOptionPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterOptionPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", Predicate = "IsOptionTrade=TRUE AND ( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationPortfolioSummaryPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "( PositionOperation IN (1, 2) )", Predicate = "( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = true, ApplyExpression = true });
            queryDatas.Add(QueryType.PaginationFilterPortfolioSummaryPositions, new QueryData { Columns = "*", Provider = "PositionProviderDTO", Cache = "Positions", Table = "POSITION", Condition = "( PositionOperation IN (1, 2) )", Predicate = "( PositionOperation IN (1, 2) )", ApplyAccountsConstraints = false, ApplyExpression = true });
            //Fallback Query
            fallbackQueryDatas.Add(QueryType.TraderPermission, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Permissions", Table = "PERMISSION a, \"TraderPermission\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            // Unlike its primary entry, this fallback template turns the account restriction off.
            fallbackQueryDatas.Add(QueryType.SELVATROAccountRelationWith, new QueryData { Columns = "*", Provider = "StaticData", Cache = "AccountSELVATRO", Table = "ACCOUNTRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            // This fallback template keeps the account restriction on, matching its primary entry.
            fallbackQueryDatas.Add(QueryType.DestinationAccountRelationWith, new QueryData { Columns = "*", Provider = "StaticData", Cache = "AccountRouteRelation", Table = "ACCOUNTRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = true });
            fallbackQueryDatas.Add(QueryType.SELVATRO, new QueryData { Columns = "*", Provider = "StaticData", Cache = "SELVATRO", Table = "SELVATRO", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.PutCall, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "PutCall", Table = "PutCall a, \"TraderPutCall\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.CustomerFirm, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CustomerFirm", Table = "CustomerFirm a, \"TraderCustomerFirm\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.CoverUnCover, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CoveredUncovered", Table = "CoveredUncovered a, \"TraderCovered\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.Booth, new QueryData { Columns = "c.*", Provider = "StaticData", Cache = "Booths", Table = "BOOTH c, \"Account\".ACCOUNTDETAILS a, \"TraderAccount\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "' AND a.BOOTH=c.BOOTHID", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.Side, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Side", Table = "SIDE a, \"TraderSides\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            // As in the primary table, the fallback Destination template has no condition.
            fallbackQueryDatas.Add(QueryType.Destination, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Destination", Table = "DESTINATIONDETAILS a, \"TraderDestination\".TRADERRELATIONWITH b", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.BoothDestinations, new QueryData { Columns = "*", Provider = "StaticData", Cache = "TraderDestination", Table = "TRADERRELATIONWITH", Condition = "", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.Account, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Account", Table = "ACCOUNTDETAILS a, \"TraderAccount\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.TIF, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "TIF", Table = "TIMEINFORCE a, \"TraderTIF\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.OptionTIF, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OptionTIF", Table = "TIMEINFORCE a, \"TraderOptionTIF\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.CommType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CommType", Table = "COMMTYPE a, \"TraderCommType\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.OrdType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OrdType", Table = "ORDERTYPE a, \"TraderOrderType\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.OptionOrdType, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "OptionOrdType", Table = "ORDERTYPE a, \"TraderOptionOrdType\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.TimeZone, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "CustomTimeZoneInfo", Table = "CUSTOMTIMEZONEINFO a, \"TraderTimeZones\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            // The fallback AccountSide template keeps the account restriction, as its primary
            // entry does.
            fallbackQueryDatas.Add(QueryType.AccountSide, new QueryData { Columns = "b.*", Provider = "StaticData", Cache = "TraderAccountSides", Table = "TRADERACCOUNTRELATIONWITH b, \"Side\".SIDE a", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = true });
            fallbackQueryDatas.Add(QueryType.Role, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Roles", Table = "ROLE a, \"TraderRoles\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
            fallbackQueryDatas.Add(QueryType.ExecInst, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "ExecInst", Table = "ExecInst a, \"TraderExecInst\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });
              
            fallbackQueryDatas.Add(QueryType.Package, new QueryData { Columns = "a.*", Provider = "StaticData", Cache = "Packages", Table = "PACKAGE a, \"TraderPackages\".TRADERRELATIONWITH b", Condition = "a.VALUE = b.RECORDID AND b.USERNAME = '' AND b.BOOTHID = '" + boothId + "'", Predicate = "", ApplyAccountsConstraints = false });

        }

        /// <summary>
        /// Doubles each single quote and maps null to an empty string: A'B becomes A''B. It is
        /// applied to the user, booth and account values placed in SQL conditions; the predicate
        /// strings in CreateGlobalQueryPredicate take account values unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string? value)
        {
            return value?.Replace("'", "''") ?? string.Empty;
        }

        /// <summary>
        /// Builds both account strings from the booth's account list. Once it succeeds, later calls
        /// return at the first test. When the booth is empty or the list has no items, it assigns
        /// nothing, so both properties stay null and every later UpdateQuery call tries again.
        /// </summary>
        public void CreateGlobalQueryPredicate()
        {
            // Double-checked on GlobalQueryCondition: the lock is taken only while the condition
            // is still unset.
            if (GlobalQueryCondition is null)
            {
                lock (_lock)
                {
                    if (GlobalQueryCondition is null)
                    {
                        // Without a booth, the accounts are not read and nothing is assigned.
                        // Queries built meanwhile carry no account restriction, because
                        // UpdateQuery and UpdatePredicate treat a null restriction as absent.
                        if (string.IsNullOrEmpty(StaticData.Instance.BoothID))
                        {
                            return;
                        }

                        // With no accounts, nothing is assigned, so an empty IN list is never
                        // produced.
                        if (StaticData.Instance.CmbAccounts.Count > 0)
                        {
                            // Both strings start with the same opening. Each value is appended
                            // with a comma after it, and the last comma is trimmed after the loop.
                            string accountCondition = " ( Account IN ( ";
                            string accountPredicate = " ( Account IN ( ";
                            foreach (dynamic item in StaticData.Instance.CmbAccounts)
                            {
                                // Items are read dynamically through a Value member, so an item
                                // without one throws RuntimeBinderException at run time.
                                // string.Format turns a null Value into an empty string.
                                string accountValue = string.Format("{0}", (object?)item.Value);
                                // Only the SQL form is escaped; a value A'B appears here as
                                // 'A''B'.
                                accountCondition += string.Format(" '{0}',", EscapeSqlLiteral(accountValue));
                                // The predicate form wraps the raw value in double quotes.
                                accountPredicate += string.Format(" \"{0}\",", accountValue);
                            }
                            // Trace for accounts A1 and B2: the text grows to " ( Account IN (
                            // 'A1', 'B2',", TrimEnd drops the final comma, and the closing adds "
                            // ) )", giving " ( Account IN (  'A1', 'B2' ) )". The predicate has
                            // the same shape with double quotes.
                            GlobalQueryPredicate = accountPredicate.TrimEnd(',') + " ) )";
                            // The condition is assigned after the predicate, and it is the
                            // property the double-checked tests read.
                            GlobalQueryCondition = accountCondition.TrimEnd(',') + " ) )";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the account restriction to a SQL condition when bApply is true, after triggering
        /// the one-time build. There are three cases. An empty condition returns the restriction
        /// alone, which is null if none was built. A missing restriction returns the condition
        /// unchanged. Otherwise the two are joined with AND. Callers concatenate the result with
        /// the ordering text, and C# concatenation treats null as empty, so a null result yields no
        /// WHERE.
        /// </summary>
        private string UpdateQuery(string queryCondition, bool bApply = true)
        {
            if (!bApply)
            {
                return queryCondition;
            }
            // Called on every applied condition; after the first success it returns at its outer
            // null test.
            CreateGlobalQueryPredicate();

            if (string.IsNullOrEmpty(queryCondition))
            {
                return GlobalQueryCondition!;
            }
            if (string.IsNullOrEmpty(GlobalQueryCondition))
            {
                return queryCondition;
            }
            // IsOptionTrade=FALSE with account A1 gives "IsOptionTrade=FALSE AND  ( Account IN (
            // 'A1' ) )". The double space comes from the restriction's leading space.
            return queryCondition + " AND " + GlobalQueryCondition;
        }

        /// <summary>
        /// Returns a LIMIT clause when paging is on, and an empty string otherwise. With PageSize
        /// 50 it returns LIMIT 50, which the renderers place after any WHERE and Order By text.
        /// </summary>
        private string UpdateQueryExpression(bool expressionAllow = false)
        {
            string updatedExpression = "";
            if (expressionAllow)
            {
                return updatedExpression = $"LIMIT {StaticData.Instance.PageSize}";
            }
            return updatedExpression;
        }

        /// <summary>
        /// Predicate counterpart of UpdateQuery, with the same three cases. It calls the builder
        /// only while the predicate property is null. In both builders it is evaluated after
        /// UpdateQuery with the same flag, so this call matters only when the earlier build
        /// returned without assigning anything.
        /// </summary>
        private string UpdatePredicate(string predicate, bool bApply = true)
        {
            if (!bApply)
            {
                return predicate;
            }
            // Null means not yet built. An empty string would skip the build and then fall through
            // to the unmodified predicate.
            if (GlobalQueryPredicate is null)
            {
                CreateGlobalQueryPredicate();
            }
            if (string.IsNullOrEmpty(predicate))
            {
                return GlobalQueryPredicate!;
            }
            if (string.IsNullOrEmpty(GlobalQueryPredicate))
            {
                return predicate;
            }
            return predicate + " AND " + GlobalQueryPredicate;
        }

        /// <summary>
        /// Renders a query into an ExpandoObject. The text is SELECT, the columns, FROM, the quoted
        /// cache and the table, then WHERE with the condition, then the paging expression. Token,
        /// key, predicate, cache and request type are stored as separate members beside the text.
        /// </summary>
        private ExpandoObject GetQueryObject(string queryKey, string columns, string cache, string table, string queryCondition, string predicate, int requestType, string queryExpression)
        {
            _logger.Info("{Class} : {Method}, Generating Query for {cache}.{table}.", nameof(QueryGenerator), nameof(GetQueryObject), cache, table);
            dynamic queryObject = new ExpandoObject();
            // The token is read from StaticData when the query is built, so each query object
            // carries whatever token is current at that moment.
            queryObject.JWTToken = StaticData.Instance.JWTToken;
            queryObject.QueryKey = queryKey;
            // The cache is wrapped in double quotes and prefixed to the table, while the table
            // text is inserted as given, so multi-table templates quote their other caches
            // themselves.
            queryObject.Query = $"SELECT {columns} FROM \"{cache}\".{table}";

            if (!string.IsNullOrEmpty(queryCondition))
            {
                // The condition already ends with any Order By text. An empty condition with
                // ordering arrives as " Order By Time" and is appended without WHERE, rendering
                // SELECT * FROM "Orders"."ORDER" Order By Time.
                queryObject.Query += (queryCondition.StartsWith(" Order By ", StringComparison.Ordinal) ? "" : " WHERE ") + queryCondition;
            }

            if (!string.IsNullOrEmpty(queryExpression))
            {
                // The expression is padded with a space on each side, so a paged query ends with a
                // trailing space: "... WHERE IsOptionTrade=FALSE LIMIT 50 ".
                queryObject.Query += " " + queryExpression + " ";
            }

            // The predicate travels beside the text and is never merged into Query.
            queryObject.Predicate = predicate;
            queryObject.Cache = cache;
            queryObject.RequestType = requestType;

            _logger.Info("{Class} : {Method}, Query for {cache}.{table} Generated.", nameof(QueryGenerator), nameof(GetQueryObject), cache, table);
            return queryObject;
        }

        /// <summary>
        /// Typed twin of GetQueryObject: it fills a QueryDetail with the same members using the
        /// same rendering rules. A change to how the text is rendered has to be made in both
        /// methods.
        /// </summary>
        private QueryDetail GetQueryDetail(string queryKey, string columns, string cache, string table, string queryCondition, string predicate, int requestType, string queryExpression)
        {
            _logger.Info("{Class} : {Method}, Generating Query for {cache}.{table}.", nameof(QueryGenerator), nameof(GetQueryDetail), cache, table);
            QueryDetail queryObject = new();
            queryObject.JWTToken = StaticData.Instance.JWTToken;
            queryObject.QueryKey = queryKey;
            queryObject.Query = $"SELECT {columns} FROM \"{cache}\".{table}";
			
            if (!string.IsNullOrEmpty(queryCondition))
            {
                queryObject.Query += (queryCondition.StartsWith(" Order By ", StringComparison.Ordinal) ? "" : " WHERE ") + queryCondition;
            }
            if (!string.IsNullOrEmpty(queryExpression))
            {
                queryObject.Query += " " + queryExpression + " ";
            }
            queryObject.Predicate = predicate;
            queryObject.Cache = cache;
            queryObject.RequestType = requestType;
            _logger.Info("{Class} : {Method}, Query for {cache}.{table} Generated.", nameof(QueryGenerator), nameof(GetQueryDetail), cache, table);
            return queryObject;
        }

        /// <summary>
        /// Typed builder behind the QueryRequest wrappers. Lookup, key, fallback suffix and
        /// condition merging follow GetQueryCore step for step; QueryType is stored as an int, and
        /// position requests are wrapped differently.
        /// </summary>
        private QueryRequest GetQueryRequest(QueryType queryType, int reqType, bool fallback = false, string updateQuery = "", string orderBy = "", string customQueryKey = "")
        {
            string queryKey = string.IsNullOrEmpty(customQueryKey) ? $"{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_{queryType}" : customQueryKey;
            QueryData queryData;
            if (!fallback)
            {
                if (!(queryDatas.ContainsKey(queryType)))
                {
                    return null!;
                }
                queryData = queryDatas[queryType];
            }
            else
            {
                if (!(fallbackQueryDatas.ContainsKey(queryType)))
                {
                    return null!;
                }
                queryKey += "_Fallback";
                queryData = fallbackQueryDatas[queryType];
            }

            // Example for Orders with filter Symbol='X', orderBy Time and accounts A1 and B2. The
            // condition becomes "IsOptionTrade=FALSE AND Symbol='X' AND  ( Account IN (  'A1',
            // 'B2' ) ) Order By Time". The predicate becomes "IsOptionTrade=FALSE AND Symbol="X"
            // AND  ( Account IN (  "A1", "B2" ) )". There is no LIMIT, because Orders does not set
            // ApplyExpression.
            QueryRequest newQueryRequest = new()
            {
                Provider = queryData.Provider,
                QueryType = (int)queryType,
                QueryObject = updateQuery is not null && updateQuery != "" ?
                    GetQueryDetail(queryKey, queryData.Columns, queryData.Cache, queryData.Table, UpdateQuery(queryData.Condition == "" ? updateQuery : queryData.Condition + " AND " + updateQuery, queryData.ApplyAccountsConstraints) + (string.IsNullOrEmpty(orderBy) ? "" : " Order By " + orderBy), UpdatePredicate(queryData.Predicate == "" ? updateQuery.Replace("'", "\"") : queryData.Predicate + " AND " + updateQuery.Replace("'", "\""), queryData.ApplyAccountsConstraints), reqType, UpdateQueryExpression(queryData.ApplyExpression)) :
                    GetQueryDetail(queryKey, queryData.Columns, queryData.Cache, queryData.Table, UpdateQuery(queryData.Condition, queryData.ApplyAccountsConstraints) + (string.IsNullOrEmpty(orderBy) ? "" : " Order By " + orderBy), UpdatePredicate(queryData.Predicate, queryData.ApplyAccountsConstraints), reqType, UpdateQueryExpression(queryData.ApplyExpression))
            };

            // The same fourteen position types as in GetQueryCore; the two lists need to stay
            // identical.
            if (queryType == QueryType.EquityPositions || queryType == QueryType.OptionPositions
                    || queryType == QueryType.FilteredPositionRecords || queryType == QueryType.FilteredOptionPositionRecords
                    || queryType == QueryType.EquityFirmPositions || queryType == QueryType.PaginationEquityPositions
                    || queryType == QueryType.PaginationFilterEquityPositions || queryType == QueryType.PaginationOptionPositions
                    || queryType == QueryType.PaginationFilterOptionPositions || queryType == QueryType.PortfolioSummaryPositions
                    || queryType == QueryType.FilteredPortfolioSummaryPositionRecords || queryType == QueryType.PaginationPortfolioSummaryPositions
                    || queryType == QueryType.PaginationFilterPortfolioSummaryPositions || queryType == QueryType.Positions)
            {
                // An unsubscribe request carries an unsubscribe of its locate query, which the
                // position provider sends on when the last subscriber leaves.
                newQueryRequest.QueryObject.InnerQuery = reqType == (int)RequestType.Unsubscribe ? GetUnsubscribeQueryRequest(QueryType.LocateSummary) : GetContinousQueryRequest(QueryType.LocateSummary, false, "", "", "");
                // Set on the inner QueryDetail, next to the nested locate request.
                newQueryRequest.QueryObject.MarketDataAggrements = StaticData.Instance.MarketDataAggrementsAccepted;
                // The outer request reuses the position type but names the PositionsWithMktDataDTO
                // provider. Its QueryDetail has only InnerQuery set, so text, key, token, cache
                // and request type are reached through the inner request.
                QueryRequest updatedQueryRequest = new()
                {
                    QueryObject = new QueryDetail()
                    {
                        InnerQuery = newQueryRequest
                    },
                    QueryType = (int)queryType,
                    Provider = "PositionsWithMktDataDTO"
                };
                return updatedQueryRequest;
            }
            // Other types return the request as built, with no InnerQuery assigned.
            return newQueryRequest;
        }
    }
}
