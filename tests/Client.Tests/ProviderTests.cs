/*
 * Starts fake servers on loopback for every endpoint the providers use and registers those
 * endpoints under the names the providers look up. The servers are ProtoBuf, JSON and FlexBuffer
 * stream servers, symbol and option query servers, a chart batch server, a logon server, an
 * address with no server and an HTTP listener. It then loads every IProvider type of
 * Client.Providers through GlobalProvider. ProviderServers is an xUnit class fixture, built once
 * for ProviderTests and disposed after its last test, so all tests share one set of servers and
 * providers. Each test therefore uses its own cache names or keys, reaches the providers through
 * Helper or GlobalProvider, and pushes updates through the fixture's handlers.
 */
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Reflection;
using System.Text;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.ProtocolChannel;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.LibBO.StaticData;
using Client.Providers.DataProviders;
using Client.Providers.ServiceProviders;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Client.Tests.Peers;

namespace Client.Tests;

// The servers of every endpoint the providers need, played on 127.0.0.1, with the endpoints configured as the
// EnvironmentManager templates do and every provider found and loaded the way the Bootstrapper does.
public sealed class ProviderServers : IDisposable
{
    // The provider IDs Bootstrapper.InitializeProviders asks for, in its order.
    public static readonly string[] Ids = ("L2DataProvider BuyingPowerProvider EtbHtb Executions Locates MktProvider MktL1Provider MktRankingProvider " +
        "OHLCDataProvider OptMktL1Provider OptMktProvider OptionMarketWindowDataProvider OrderAuditTrail Orders PositionsWithMktData PositionTrails " +
        "Positions StaticData TimeAndSalesProvider Config DocumentService Logon OrderExec PositionService SettingService FeeAndCommissionService " +
        "MERDataProvider OptionsChainDataProvider PlanDetailsService SimMktProvider SimTimeAndSalesProvider SymbolDataProvider LegacyL2DataProvider " +
        "MktBBO10DataProvider MktMakerDataProvider MktOrderBookProvider ExecutionProviderDTO LocateProviderDTO LocateSummaryProviderDTO " +
        "OrderAuditTrailDTO OrderDataProviderDTO PositionsWithMktDataDTO PositionProviderDTO PositionTrailsDTO SymbolLookupProvider " +
        "MarketHolidaysProvider ArchiveDataProvider").Split(' ');

    /// <summary>
    /// Selectors for the DTO streams, in the order Stream reads them: request key, reply key, seek
    /// info, response and request type.
    /// </summary>
    private static readonly string[] DtoSelectors = { "it.QueryKey", "it.QueryKey", "it.SeekInfo", "it.Data", "it.RequestType" };
    /// <summary>
    /// The same five selectors for JSON ExpandoObject messages; each reads a member through
    /// object(it) and converts it, for example SeekInfo to long.
    /// </summary>
    private static readonly string[] JsonSelectors = { "string(object(it).QueryKey)", "string(object(it).QueryKey)", "long(object(it).SeekInfo)", "ExpandoObject(object(it).Data)", "int(object(it).RequestType)" };
    /// <summary>
    /// Market-data selectors. The request key is the first value plus "|", the reply key is Symbol,
    /// the seek is the constant 1 and the whole message is the response. A first field tag of 0, 1
    /// or 3 gives request type 1, 2 or 4, and any other tag gives 0.
    /// </summary>
    private static readonly string[] MktSelectors = { "string(it.First().Value) + \"|\"", "string(object(it).Symbol)", "1", "it", "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0" };

    /// <summary>
    /// Holds every server and registration; disposing it removes the endpoints before it stops the
    /// servers.
    /// </summary>
    public readonly Peers Peers = new();
    /// <summary>
    /// Public so that tests can Publish DTO updates through the stream server it is attached to.
    /// </summary>
    public readonly Handler<QueryRequestDTO, ResponseDTO> Dto = new(DtoReply);
    /// <summary>
    /// Handler of the JSON stream server shared by StaticDataEndPoint, QueryEndPoint and
    /// LocateEndPoint.
    /// </summary>
    public readonly Handler<ExpandoObject, ExpandoObject> Json = new(JsonReply);
    /// <summary>
    /// Handler of the FlexBuffer market-data stream server shared by MktEndPoint and MktL2EndPoint.
    /// </summary>
    public readonly Handler<Dictionary<uint, string>, ExpandoObject> Mkt = new(MktReply);
    /// <summary>
    /// Assigned in the constructor, because its answer calls Push on Logon itself and a field
    /// initializer cannot refer to the instance.
    /// </summary>
    public readonly Handler<LogonRequestDTO, LogonResponseDTO> Logon;
    /// <summary>
    /// Assigned in the constructor for the same reason: its answer pushes ticks through Tss.
    /// </summary>
    public readonly Handler<Dictionary<uint, string>, ExpandoObject> Tss;
    /// <summary>
    /// Serves the HTTP services at HttpBase; ServeHttp answers its requests in a background loop.
    /// </summary>
    public readonly HttpListener Http = new();
    /// <summary>
    /// Loopback base address on a port that FreePort found free when the fixture was created.
    /// </summary>
    public readonly string HttpBase = $"http://127.0.0.1:{FreePort()}";
    /// <summary>
    /// Each HTTP call is recorded as "METHOD path?query Authorization", so tests can check which
    /// token was sent.
    /// </summary>
    public readonly ConcurrentQueue<string> HttpCalls = new();
    /// <summary>
    /// Settings bodies saved by POST, keyed by the UserName inside each body; the GET route reads
    /// them back.
    /// </summary>
    public readonly ConcurrentDictionary<string, string> StoredSettings = new();
    /// <summary>
    /// Provider IDs from Ids that no loaded type declares; it is empty when every one is found.
    /// </summary>
    public readonly List<string> Missing;
    /// <summary>
    /// What LoadAllProviders returned for the providers that were found.
    /// </summary>
    public readonly bool Loaded;

    public ProviderServers()
    {
        // Set before any endpoint parses the JSON and FlexBuffer selectors, which name
        // ExpandoObject.
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        Logon = new(request =>
        {
            // A second session of the same user: the server tells the first one it is logged out.
            if (request.UserName == "twice") Logon.Push(new LogonResponseDTO { QueryKey = "notice", Reason = "Logged in elsewhere" });
            // Every logon succeeds with OK and the token "jwt-" plus the user name, under the
            // request's own key.
            return new LogonResponseDTO { QueryKey = request.QueryKey, Status = Status.OK, JWTToken = "jwt-" + request.UserName };
        });
        // Chart batch server. The key is the fifth ';'-separated part of field 1; for a five-part
        // value, this is what the TssMktEndPoint request selector takes as the last part of a
        // split into at most five.
        Tss = new(request =>
        {
            // Ticks of the bar request, after a pause so the caller has subscribed; every reply carries CustomStatus
            // (the batch-end test reads it), and 1 ends the batch.
            var queryKey = request[1].Split(';')[4];
            Thread.Sleep(200);
            // Three ticks, two within 10:15:30 and one at 10:15:31, which the chart test expects
            // to become two bars.
            foreach (var (price, time) in new[] { (10.0, "10:15:30.2"), (12.0, "10:15:30.9"), (11.0, "10:15:31.1") })
                Tss.Push(Fields(("QueryKey", queryKey), ("CustomStatus", 0L), ("Price", price), ("DateTime", $"2025-01-02 {time}000000")));
            // CustomStatus 1 meets the TssMktEndPoint batch-end predicate and closes the batch
            // after the pushed ticks.
            return Fields(("QueryKey", queryKey), ("CustomStatus", 1L));
        });
        // Channels are registered under the names the configurations give as ProtocolChannelName;
        // the FlexBuffer channel is named "FlexBuffer", not after its type.
        foreach (var (name, type) in new[] { ("ProtoBufChannel", "ProtoBufChannel"), ("JsonChannel", "JsonChannel"), ("FlexBuffer", "FlexBufferChannel"), ("MessagePackChannel", "MessagePackChannel") })
            ProtocolChannelManager.Instance.Initialize(new ProtocolChannelConfiguration { ProtocolTypeName = "Client.Communication.ProtocolChannel." + type, Name = name });

        // One stream server for each encoding; several endpoint names below share each one.
        var dto = Peers.ServeStream(ProtoBufChannel.Instance, Dto);
        var json = Peers.ServeStream(JsonChannel.Instance, Json);
        var mkt = Peers.ServeStream(FlexBufferChannel.Instance, Mkt);
        // Two free ports with no server, for endpoints that must exist but are never answered.
        var nobody = (Address(FreePort()), Address(FreePort()));
        // Two DTO endpoint names on the same ProtoBuf server, since the DTO providers look up
        // both.
        Peers.Initialize(Stream<QueryRequestDTO, Data, ResponseDTO>("QueryEndPointDTO", "ProtoBufChannel", dto, DtoSelectors));
        Peers.Initialize(Stream<QueryRequestDTO, Data, ResponseDTO>("LocateEndPointDTO", "ProtoBufChannel", dto, DtoSelectors));
        // Three JSON endpoint names backed by one server; JsonReply tells their queries apart by
        // Cache.
        foreach (var name in new[] { "StaticDataEndPoint", "QueryEndPoint", "LocateEndPoint" })
            Peers.Initialize(Stream<ExpandoObject, ExpandoObject, ExpandoObject>(name, "JsonChannel", json, JsonSelectors));
        // Level-1 and level-2 market data share the FlexBuffer server, and MktReply tells them
        // apart by key shape.
        Peers.Initialize(Stream<Dictionary<uint, string>, ExpandoObject, ExpandoObject>("MktEndPoint", "FlexBuffer", mkt, MktSelectors));
        Peers.Initialize(Stream<Dictionary<uint, string>, ExpandoObject, ExpandoObject>("MktL2EndPoint", "FlexBuffer", mkt, MktSelectors));
        // The MessagePack market stream points at the address with no server. Its reply-key
        // selector is left null, and its other selectors are the FlexBuffer ones.
        Peers.Initialize(Stream<Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>, IEnumerable<KeyValuePair<uint, object>>>("MktEndPointMsgPack", "MessagePackChannel", nobody,
            MktSelectors.Select((selector, i) => i == 1 ? null : selector).ToArray()));
        // Symbol lookup query endpoint over FlexBuffer, answered by SymbolReply.
        Peers.Initialize(new QueryEndPointConfiguration { EndPointType = typeof(QueryEndPoint<string, Dictionary<uint, string>, ExpandoObject>), Name = "MktQueryEndPoint",
            QueryEndPoint = Peers.Serve<Dictionary<uint, string>, ExpandoObject>(FlexBufferChannel.Instance, SymbolReply), QueyTimeout = TimeSpan.FromSeconds(2), ProtocolChannelName = "FlexBuffer" });
        // Option chain query endpoint over MessagePack. It is declared with
        // IEnumerable<KeyValuePair<uint, object>> responses, while its server replies with a
        // Dictionary<uint, object> keyed by numeric tag.
        Peers.Initialize(new QueryEndPointConfiguration { EndPointType = typeof(QueryEndPoint<string, Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>>), Name = "MktQueryEndPointMsgPack",
            QueryEndPoint = Peers.Serve<Dictionary<uint, string>, Dictionary<uint, object>>(MessagePackChannel.Instance, ChainReply), QueyTimeout = TimeSpan.FromSeconds(2), ProtocolChannelName = "MessagePackChannel" });
        // Chart batch endpoint. The request key is the last of at most five ';' parts of the first
        // value, and a message with CustomStatus 1 ends the batch.
        Peers.Initialize(new RequestBatchResponseEndPointConfiguration<string, Dictionary<uint, string>, ExpandoObject>
        {
            EndPointType = typeof(RequestBatchResponseEndPoint<string, Dictionary<uint, string>, ExpandoObject>), Name = "TssMktEndPoint", QueryEndPoint = Peers.Serve(FlexBufferChannel.Instance, Tss),
            QueyTimeout = TimeSpan.FromSeconds(2), ProtocolChannelName = "FlexBuffer", HeartbeatIntervalStr = "00:00:10", HeartbeatTimeoutStr = "00:00:20",
            BatchEndPredicateStr = "long(object(it).CustomStatus) == 1", RequestsKeySelectorStr = "string(it.First().Value).Split(\";\".ToCharArray(),5).LastOrDefault()", ReplyKeySelectorStr = "string(object(it).QueryKey)"
        });
        // Logon request-pull endpoint. Both key selectors read QueryKey, so the pushed "notice"
        // reply matches no request.
        Peers.Initialize(new RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>
        {
            EndPointType = typeof(RequestPullEndPoint<string, LogonRequestDTO, LogonResponseDTO>), Name = "Logon", QueryEndPoint = Peers.Serve(ProtoBufChannel.Instance, Logon),
            QueyTimeout = TimeSpan.FromSeconds(2), ProtocolChannelName = "ProtoBufChannel", HeartbeatIntervalStr = "00:00:20", HeartbeatTimeoutStr = "00:00:40",
            RequestsKeySelectorStr = "it.QueryKey", ResponcesKeySelectorStr = "it.QueryKey"
        });
        // Built as the Bootstrapper builds it from the ConfigServer setting.
        var config = new QueryEndPoint<string, LogonRequestDTO, ResponseDTO>(new QueryEndPointConfiguration { QueryEndPoint = nobody.Item1, QueyTimeout = TimeSpan.FromSeconds(20), ProtocolChannel = ProtoBufChannel.Instance });
        // The Config endpoint points at the address with no server, with a 20-second timeout. It
        // is run here and added to the manager already built, rather than from a configuration.
        config.Run();
        EndPointManager.Instance.AddEndPoint("Config", config);
        // The manager keeps Config by name, so its removal is queued on Peers to run before the
        // servers stop.
        Peers.Add(() => EndPointManager.Instance.RemoveEndPoint("Config"));

        // HttpListener prefixes must end with '/'.
        Http.Prefixes.Add(HttpBase + "/");
        Http.Start();
        // The accept loop runs in the background until Http closes; its task is never awaited.
        _ = Task.Run(ServeHttp);
        // Every HTTP service name points at the same listener, and HttpAnswer tells them apart by
        // path. These names are registered on the manager directly, so Peers never removes them.
        foreach (var name in "DocumentServer TokenServer ProfileServer FeeAndCommissionServer TokenSeverForFeeAndCommission SymbolLookupServer MarketHolidaysServer ArchiveServer".Split(' '))
            EndPointManager.Instance.Initialize(new HttpEndpointConfiguration { Name = name, QueryEndPoint = HttpBase, QueryTimeout = TimeSpan.FromSeconds(2) });

        // As DependencyServicesHelper finds them: every concrete IProvider of Client.Providers, keyed by ProviderID.
        var providers = Assembly.Load("Client.Providers").GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(typeof(IProvider)))
            .Select(type => (IProvider)Activator.CreateInstance(type)).ToDictionary(provider => provider.ProviderID);
        // Providers are keyed by ProviderID, so an ID in Ids that no type declares shows up here.
        Missing = Ids.Where(id => !providers.ContainsKey(id)).ToList();
        // Only the providers that were found are loaded, in the order of Ids.
        Loaded = GlobalProvider.Instance.LoadAllProviders(Ids.Where(providers.ContainsKey).Select(id => providers[id]).ToList());
    }

    public void Dispose()
    {
        // Closing the listener makes the pending GetContextAsync throw, which ends ServeHttp
        // before the sockets and endpoints are torn down.
        Http.Close();
        Peers.Dispose();
    }

    /// <summary>
    /// Builds an ExpandoObject from name/value pairs, adding them in the order given.
    /// </summary>
    public static ExpandoObject Fields(params (string Key, object Value)[] fields)
    {
        var message = new ExpandoObject();
        foreach (var (key, value) in fields)
            message.AddOrUpdate(key, value);
        return message;
    }

    // The query stream answers by the cache asked for; an unknown cache gets a reply without rows.
    public static ResponseDTO DtoReply(QueryRequestDTO request) => DtoMessage(request.QueryKey, 1, EventType.CompleteData, request.Cache switch
    {
        "Orders" => DataItem.Create(new List<OrderDTO> { new() { ID = "o1", Symbol = "IBM", Account = "A1" } }),
        "Executions" => DataItem.Create(new List<ExecutionDTO> { new() { ID = "e1", Symbol = "IBM" } }),
        "AuditTrail" => DataItem.Create(new List<Communication.DTOs.AuditTrailDTO> { new() { ID = "a1", Symbol = "IBM" } }),
        "Locates" => DataItem.Create(new List<LocateDetailsDTO> { new() { ID = "l1", Symbol = "IBM" } }),
        "LocateSummary" => DataItem.Create(new List<LocateSummaryDTO> { new() { ID = "s1", BoothID = "B1", Symbol = "ORCL", Account = "A1" } }),
        "Positions" => DataItem.Create(new List<PositionDTO> { new() { ID = "B1-ORCL-A1", BoothID = "B1", Symbol = "ORCL", Account = "A1" }, new() { ID = "B1-ORCL-A2", BoothID = "B1", Symbol = "ORCL", Account = "A2" } }),
        "PositionTrails" => DataItem.Create(new List<PositionTrailDTO> { new() { ID = "t1", Symbol = "IBM" }, new() { ID = "t2", Symbol = "IBM" } }),
        _ => null
    });

    /// <summary>
    /// A DTO stream message with a Success status; the event type and seek are the caller's, so
    /// tests can send updates and deletes after the seek-1 snapshot.
    /// </summary>
    public static ResponseDTO DtoMessage(string queryKey, long seek, EventType eventType, DataItem data) =>
        new() { QueryKey = queryKey, SeekInfo = seek, Status = Status.Success, Data = new Data { EventType = eventType, EventData = data } };

    /// <summary>
    /// JSON stream message with EventType 1 and the rows as anonymous objects. With no rows
    /// EventData is an empty array, which the dropped-position test sends as a snapshot that no
    /// longer holds the position.
    /// </summary>
    public static ExpandoObject JsonMessage(string queryKey, long seek, params object[] rows) =>
        Fields(("QueryKey", queryKey), ("SeekInfo", seek), ("Data", new { EventType = 1, EventData = rows }));

    /// <summary>
    /// Reads QueryKey and Cache from the request; an unknown cache gets a reply whose rows array is
    /// empty, not null.
    /// </summary>
    private static ExpandoObject JsonReply(ExpandoObject request) => JsonMessage(request.GetValue<string>("QueryKey"), 1, request.GetValue<string>("Cache") switch
    {
        "Side" => new object[] { new { ID = "1", Value = "1", Name = "Buy" }, new { ID = "2", Value = "2", Name = "Sell" } },
        "EasyToBorrow" => new object[] { new { ID = "B1-IBM", BoothID = "B1", Symbol = "IBM" } },
        "NetLimitSummary" => new object[] { new { ID = "A1", Account = "A1", BoothID = "B1", Cash = 1000.5 } },
        _ => Array.Empty<object>()
    });

    // The symbol lookup answers the symbol of "type;symbol;exchange;permissions;", and nothing for an unknown one.
    private static ExpandoObject SymbolReply(Dictionary<uint, string> request)
    {
        // Field 4 holds the lookup string, and part 1 is the symbol. "NONE" gets an empty object,
        // with no Symbol to key a market stream by.
        var symbol = request[4].Split(';')[1];
        return symbol == "NONE" ? new ExpandoObject() : Fields(("Symbol", symbol));
    }

    // The option query server: the symbol query "OPTIONS;symbol;…" names the chain's topic, and the topic's reply lists
    // the OSI symbols of the symbol's put and call at two strikes of one expiry under the Symbol field (456).
    private static Dictionary<uint, object> ChainReply(Dictionary<uint, string> request)
    {
        // When field 4 is present, this is the symbol query, and the reply carries the topic
        // "chain:" plus the symbol under tag 2509. Otherwise field 2 is expected to hold such a
        // topic.
        if (request.TryGetValue(4, out var query)) return new() { [2509] = "chain:" + query.Split(';')[1] };
        // Drops the "chain:" prefix to get the symbol back.
        var symbol = request[2]["chain:".Length..];
        // For strike 150 then 155, and side P then C, each entry is the symbol padded to six
        // characters, the expiry, the side, and the strike times 1000 in eight digits. For
        // example, "XYZ" at 155 put gives "XYZ   250117P00155000", four entries in all.
        return new() { [456] = new[] { 150, 155 }.SelectMany(strike => "PC".Select(side => $"{symbol,-6}250117{side}{strike * 1000:D8}")).ToArray() };
    }

    // Each test asks for market data of its own symbols, so no test finds a stream another one opened.
    // Market data by subscription key: a ranking, trade analysis, a market maker ("MM:"), BBO10 levels (a symbol
    // with an exchange suffix), else a level-1 quote with a trade. The snapshot carries the key as its Symbol.
    private static ExpandoObject MktReply(Dictionary<uint, string> request)
    {
        // The first value is the subscription key, and the checks below pick a reply from its
        // shape.
        var key = request.First().Value;
        // A server's latency: the market-data providers subscribe to the endpoint's stream on their own scheduler,
        // after sending, and a snapshot that came back sooner would be lost.
        Thread.Sleep(50);
        // Every snapshot's Symbol is the key plus "|", which the market reply-key selector matches
        // to the request key.
        var symbol = ("Symbol", (object)(key + "|"));
        // A '+' marks a ranking, whose ranked symbols come back as Symbol01 and Symbol02.
        if (key.Contains('+')) return Fields(symbol, ("Symbol01", "MSFT"), ("Symbol02", "AMZN"));
        // A key ending in "-TA" asks for trade analysis and gets a Vwap of 1.55.
        if (key.EndsWith("-TA")) return Fields(symbol, ("Vwap", 1.55));
        // A market-maker key gets one maker's bid and ask; it is checked before '.', so an "MM:"
        // key that also has a dot still lands here.
        if (key.StartsWith("MM:")) return Fields(symbol, ("MarketMakerId", "MMA"), ("Bid", 10.1), ("Ask", 10.2), ("BidSize", 300L), ("AskSize", 400L));
        // A dotted key gets one BBO10 level on each side.
        if (key.Contains('.')) return Fields(symbol, ("Ask1", 10.5), ("Ask1Size", 100L), ("Bid1", 10.4), ("Bid1Size", 200L));
        // Any other key gets a level-1 quote with trade fields; the time-and-sales test expects
        // TradeCondition "0x41" to come out as "A".
        return Fields(symbol, ("Bid", 1.5), ("Ask", 1.75), ("Last", 1.6), ("TradeId", "t1"), ("TradeCondition", "0x41"));
    }

    private async Task ServeHttp()
    {
        while (Http.IsListening)
        {
            HttpListenerContext context;
            // Once Http is closed the pending wait throws, and any exception ends the loop.
            try { context = await Http.GetContextAsync(); }
            catch (Exception) { return; }
            var request = context.Request;
            // The body is read in full before answering, because the POST routes parse it.
            var body = await new StreamReader(request.InputStream).ReadToEndAsync();
            // Recorded before answering, so the log also holds calls that fail.
            HttpCalls.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["Authorization"]}");
            // Requests are handled one at a time, each answered before the next is accepted.
            var (status, reply) = HttpAnswer(request, body);
            context.Response.StatusCode = status;
            // A null reply is written as an empty body.
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply ?? ""));
            // Closing the response sends it to the client.
            context.Response.Close();
        }
    }

    // The HTTP services. The document and fee services want the bearer token that POST /api/v1/Token hands out.
    private (int, string) HttpAnswer(HttpListenerRequest request, string body)
    {
        var path = request.Url.AbsolutePath;
        var query = request.QueryString;
        // The token route hands out "tok-1" for 3600 seconds whatever the request holds.
        if (path == "/api/v1/Token") return (200, """{"access_token":"tok-1","expires_in":3600}""");
        // Document and fee routes need exactly "Bearer tok-1"; any other Authorization value gets
        // 401 before the routes below are tried.
        if ((path.StartsWith("/api/v1/UserAcceptedDocuments/") || path.StartsWith("/api/FeeAndCommission/")) && request.Headers["Authorization"] != "Bearer tok-1") return (401, "");
        // The last path segment is echoed as Accepted; a segment ending in "@DOWN" gets 503, so
        // that call fails.
        if (path.StartsWith("/api/v1/UserAcceptedDocuments/acceptedDocumentTypes/"))
            return path.EndsWith("@DOWN") ? (503, "") : (200, JsonConvert.SerializeObject(new { Accepted = path.Split('/').Last(), Documents = new[] { "Terms" } }));
        // The body is a JSON list of accounts, and each gets the plan "Plan-" plus the account and
        // a FormulaID by position from 1. For example, ["A1","A2"] gives FormulaIDs 1 and 2.
        if (path == "/api/FeeAndCommission/GetFeeAndCommission")
            return (200, JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<string>>(body).Select((account, i) => new { Account = account, Plan = "Plan-" + account, FormulaID = i + 1 })));
        // Returns as many empty method objects as FormulaId says; for example, FormulaId=3 gives
        // three.
        if (path == "/api/FeeAndCommission/GetMethod")
            return (200, JsonConvert.SerializeObject(new { MethodsForIxnevex = Enumerable.Repeat(new { }, int.Parse(query["FormulaId"])) }));
        // GET with a trailing slash looks the user up by the UserName query value; an unknown or
        // missing user gets 404.
        if (path == "/api/v1/Settings/" && request.HttpMethod == "GET")
            return StoredSettings.TryGetValue(query["UserName"] ?? "", out var stored) ? (200, stored) : (404, "");
        // POST without the slash stores the raw body under its UserName and echoes it back with
        // 201.
        if (path == "/api/v1/Settings" && request.HttpMethod == "POST")
        {
            StoredSettings[JObject.Parse(body)["UserName"].ToString()] = body;
            return (201, body);
        }
        // Keeps the rows in which any '|' part starts with the query value t. For example, "BRK-"
        // matches one row and "ZZZ" none.
        if (path == "/int/api/v1/SymbolLookup")
            return (200, JsonConvert.SerializeObject(new { symbols = new[] { "BRK-B|Berkshire Hathaway|NYSE", "BRKR|Bruker", "T|AT&T|NYSE", "ATO|Atmos Energy|NYSE" }.Where(s => s.Split('|').Any(part => part.StartsWith(query["t"]))), search_time = 0.1 }));
        // Two holidays are returned as a fixed JSON array.
        if (path == "/api/v1/MarketHolidays") return (200, """[{"holiday_dt":"2025-12-25T00:00:00"},{"holiday_dt":"2026-01-01T00:00:00"}]""");
        // The archive filter answers only when the UserName header is "u1" and the BoothId header
        // is "B1"; anything else falls through to 404.
        if (path == "/int/oms/archive/api/v1/Orders/Filter" && request.Headers["UserName"] == "u1" && request.Headers["BoothId"] == "B1")
        {
            var options = JObject.Parse(body)["loadOptions"];
            // Rows are numbered from skip+1, take of them, under a fixed TotalCount of 42. For
            // example, skip 20 and take 20 give o21 through o40.
            var (skip, take) = ((int)options["skip"], (int)options["take"]);
            return (200, JsonConvert.SerializeObject(new { TotalCount = 42, Data = Enumerable.Range(skip + 1, take).Select(n => new { ID = $"o{n}", Symbol = "IBM" }) }));
        }
        // Any other path or method gets 404.
        return (404, "");
    }
}

// One test per job through the providers, against the servers above.
[Collection("NetMQ")]
public class ProviderTests(ProviderServers servers) : IClassFixture<ProviderServers>
{
    /// <summary>
    /// How long the stream and pull waits last before a test fails.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Market-data permissions passed with every query.
    /// </summary>
    private static readonly List<string> Permissions = new() { "P1" };


    // A subscription may reach the publisher after its snapshot, so an update is repeated until it has arrived.
    private static void PublishUntil(Action publish, Func<bool> arrived)
    {
        // Up to 50 publishes 100 ms apart, about 5 seconds, stopping as soon as arrived holds; the
        // final assert fails if it never does.
        for (var tries = 0; tries < 50 && !arrived(); tries++)
        {
            publish();
            Thread.Sleep(100);
        }
        Assert.True(arrived());
    }

    /// <summary>
    /// Looks a provider up in GlobalProvider by ID, typed as the interface the test needs.
    /// </summary>
    private static T Provider<T>(string id) where T : IProvider => GlobalProvider.Instance.GetProvider<T>(id);

    /// <summary>
    /// A query keyed "u1_B1_" plus the cache, for example "u1_B1_Orders", matching the keys the
    /// tests publish under. The request type defaults to 2, the streaming one.
    /// </summary>
    private static QueryDetail Query(string cache, int requestType = 2) => new() { QueryKey = "u1_B1_" + cache, Cache = cache, RequestType = requestType, MarketDataAggrements = Permissions };

    [Fact]
    public void Every_provider_the_bootstrapper_asks_for_is_found_and_initializes_against_the_configured_endpoints()
    {
        // Every ID the bootstrapper asks for must be declared by some provider type.
        Assert.Empty(servers.Missing);
        Assert.True(servers.Loaded);
    }

    [Fact]
    public void Level1_quote_and_time_and_sales_come_from_the_symbol_lookup_and_the_market_stream()
    {
        var trades = Helper.GetTimeAndSalesDataFromProvider<IObservableList<TradeAndSalesData>>("IBM", Permissions);
        var quote = Helper.GetL1QuoteDataFromProvider<L1QuoteData>("IBM", Permissions);

        // A Vwap of 1.55 comes only from the "-TA" branch of MktReply, so this wait covers both
        // the level-1 stream and the trade analysis stream.
        Eventually(() => trades.Count > 0 && quote.Vwap == 1.55);
        Assert.Equal((1.5, 1.75, 1.6), (quote.Bid, quote.Ask, quote.Last));
        // The trade's Last matches the quote's 1.6, and its condition is expected to come out as
        // "A".
        Assert.Equal((1.6, "A"), (trades.Items.First().Last, trades.Items.First().TradeCondition));
        // A symbol the lookup does not know gets no market data.
        var unknown = Helper.GetL1QuoteDataFromProvider<L1QuoteData>("NONE", Permissions);
        // A missing Bid cannot be waited for, so the test pauses long enough for a snapshot to
        // have come if one were sent.
        Thread.Sleep(300);
        Assert.Null(unknown.Bid);
    }

    [Fact]
    public void Ranking_rows_are_the_priced_quotes_of_the_ranked_symbols_in_rank_order()
    {
        var ranking = Helper.GetRankingDataFromProvider<IObservableCache<L1QuoteData, int>>("GAINERS", "US", Permissions);

        // The two rows are the Symbol01 and Symbol02 of the '+' reply, each priced from its own
        // level-1 snapshot with a Bid of 1.5.
        Eventually(() => ranking.Count == 2 && ranking.Items.All(row => row.Bid == 1.5));
        // Rows are keyed by rank, 1 and 2 in the order the reply lists them.
        Assert.Equal(("MSFT", "AMZN"), (ranking.Lookup(1).Value.OMSSymbol, ranking.Lookup(2).Value.OMSSymbol));
        Helper.UnSubscribeRankingDataFromProvider("GAINERS", "US");
        // After the unsubscribe, a new request builds a new cache instead of returning the old
        // one.
        Assert.NotSame(ranking, Helper.GetRankingDataFromProvider<IObservableCache<L1QuoteData, int>>("GAINERS", "US", Permissions));
    }

    [Fact]
    public void Option_chain_has_one_row_per_strike_and_expiry_with_its_put_and_call()
    {
        var chain = Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, string>>("AAPL", Permissions);

        // Two strikes, each with a put and a call, give two rows once both sides are filled.
        Eventually(() => chain.Count == 2 && chain.Items.All(row => row.PutSymbolData != null && row.CallSymbolData != null));
        var row = chain.Items.Single(row => row.StrikePrice == 155m);
        // The expiry is read from the six digits that follow the padded symbol.
        Assert.Equal(("AAPL  250117P00155000", "AAPL  250117C00155000", new DateTime(2025, 1, 17)), (row.PutSymbolData.OSISymbol, row.CallSymbolData.OSISymbol, row.Expiry));
    }

    [Fact]
    public void Level2_merges_the_market_maker_and_bbo10_rows()
    {
        // The "MM:" key gets the market-maker reply, and the dotted key gets the BBO10 reply.
        var requests = new[] { new SymbolData { QueryKey = "MM:MSFT", RequestType = "MKR" }, new SymbolData { QueryKey = "MSFT.EA", RequestType = "MBP" } };
        var book = Helper.GetL2DataFromProvider<IObservableCache<L2Data, string>>(requests);

        // Two market-maker rows, one bid and one ask, plus two BBO10 rows.
        Eventually(() => book.Count == 4);
        var rows = book.Items.ToDictionary(row => row.MapKey);
        // The maker's ask row is keyed "A:" plus the maker and takes its size 400 from AskSize.
        Assert.Equal((10.2, 400.0, 'A', "MMA"), (rows["A:MMA"].Price, rows["A:MMA"].Size, rows["A:MMA"].BidOrAsk, rows["A:MMA"].Maker));
        Assert.Equal((10.1, 300.0, 'B'), (rows["B:MMA"].Price, rows["B:MMA"].Size, rows["B:MMA"].BidOrAsk));
        // BBO10 rows are keyed by exchange suffix, request key and level, and their Maker is the
        // suffix.
        Assert.Equal((10.5, 100.0, "EA"), (rows["EA|MSFT.EA/Ask1"].Price, rows["EA|MSFT.EA/Ask1"].Size, rows["EA|MSFT.EA/Ask1"].Maker));
        Assert.Equal(10.4, rows["EA|MSFT.EA/Bid1"].Price);
        Helper.UnSubscribeL2DataFromProvider(requests);
    }

    [Fact]
    public void Chart_bars_gather_the_ticks_of_each_second_from_one_batch()
    {
        var bars = Helper.GetOHLCDataFromProvider<IObservableList<OHLCData>>("IBM", "1D", "0930", "1600", Permissions);

        // The three ticks fall into two seconds, so they make two bars.
        Eventually(() => bars.Count == 2);
        var (first, second) = (bars.Items.First(), bars.Items.Last());
        // The ticks at 10 and then 12 give open 10, high 12, low 10, close 12.
        Assert.Equal((10.0, 12.0, 10.0, 12.0), (first.Open, first.HighIndicationPrice, first.LowIndicationPrice, first.Close));
        // The single tick at 11 forms the second bar, stamped with its whole second.
        Assert.Equal((11.0, new DateTime(2025, 1, 2, 10, 15, 31)), (second.Close, second.DateTime));
    }

    [Fact]
    public void Order_blotter_executions_audit_trail_and_locates_fill_their_caches_from_the_dto_streams()
    {
        // Each provider reads the DTO stream of its own cache, all four served by DtoReply.
        var orders = Provider<IStreamableDataProvider<QueryDetail>>("OrderDataProviderDTO").GetData<IObservableCache<Order, string>>(Query("Orders"));
        var executions = Provider<IStreamableDataProvider<QueryDetail>>("ExecutionProviderDTO").GetData<IObservableCache<Execution, string>>(Query("Executions"));
        var trails = Provider<IStreamableDataProvider<QueryDetail>>("OrderAuditTrailDTO").GetData<IObservableCache<AuditTrail, string>>(Query("AuditTrail"));
        var locates = Provider<IStreamableDataProvider<QueryDetail>>("LocateProviderDTO").GetData<IObservableCache<LocateDetails, string>>(Query("Locates"));

        // Each snapshot holds one row.
        Eventually(() => orders.Count == 1 && executions.Count == 1 && trails.Count == 1 && locates.Count == 1);
        Assert.Equal(("IBM", "A1"), (orders.Lookup("o1").Value.Symbol, orders.Lookup("o1").Value.Account));
        Assert.Equal(("IBM", "IBM", "IBM"), (executions.Lookup("e1").Value.Symbol, trails.Lookup("a1").Value.Symbol, locates.Lookup("l1").Value.Symbol));
        // A new order is sent as an Updated message at seek 2, after the seek-1 snapshot.
        PublishUntil(() => servers.Dto.Publish(ProviderServers.DtoMessage("u1_B1_Orders", 2, EventType.Updated,
            DataItem.Create(new List<OrderDTO> { new() { ID = "o2", Symbol = "MSFT" } })), "u1_B1_Orders"), () => orders.Count == 2);
        Assert.Equal("MSFT", orders.Lookup("o2").Value.Symbol);
    }

    [Fact]
    public void Positions_windows_open_while_locates_stream_and_join_each_position_to_its_quote_and_locate_summary()
    {
        // The locate window is open, and updates of its summary (for ORCL in the second account) keep arriving.
        var summary = Provider<IStreamableDataProvider<QueryDetail>>("LocateSummaryProviderDTO").GetData<IObservableCache<LocateSummary, string>>(Query("LocateSummary"));
        using var streaming = new CancellationTokenSource();
        // A background publisher sends the s2 summary update at increasing seeks, about every
        // millisecond, until cancelled, so the stream stays busy while the windows open.
        var updates = Task.Run(() =>
        {
            for (var seek = 2L; !streaming.IsCancellationRequested; seek++, Thread.Sleep(1))
                servers.Dto.Publish(ProviderServers.DtoMessage("u1_B1_LocateSummary", seek, EventType.Updated,
                    DataItem.Create(new List<LocateSummaryDTO> { new() { ID = "s2", BoothID = "B1", Symbol = "ORCL", Account = "A2" } })), "u1_B1_LocateSummary");
        });
        try
        {
            // s1 comes from the snapshot and s2 from the updates.
            Eventually(() => summary.Count == 2);
            // Position windows open meanwhile, each with its own query joined to the summary; none may hang.
            IObservableCache<PositionWithMKTDataObject, string> positions = null;
            // A hundred windows, each with its own key suffix but the same inner LocateSummary
            // query.
            for (var window = 0; window < 100; window++)
            {
                var request = Query("Positions");
                (request.QueryKey, request.InnerQuery) = (request.QueryKey + window, new QueryRequest { Provider = "LocateSummaryProviderDTO", QueryObject = Query("LocateSummary") });
                // Runs on the thread pool so that a hang shows up as a timeout instead of blocking
                // the test.
                var subscribing = Task.Run(() => Provider<IStreamableDataProvider<QueryDetail>>("PositionsWithMktDataDTO").GetData<IObservableCache<PositionWithMKTDataObject, string>>(request));
                Assert.True(subscribing.Wait(Wait), $"position window {window} hung while subscribing");
                positions = subscribing.Result;
            }

            // One symbol held in two accounts is two rows.
            Eventually(() => positions.Count == 2 && positions.Lookup("B1-ORCL-A1").Value is { L1Data.Bid: 1.5, Locate.ID: "s1" } && positions.Lookup("B1-ORCL-A2").Value is { Locate.ID: "s2" });
        }
        finally
        {
            // Stops the publisher before the test ends; Wait rethrows any exception it hit.
            streaming.Cancel();
            updates.Wait();
        }
    }

    // The last positions window to close releases the locate summary query its positions were joined to.
    [Fact]
    public void A_positions_query_left_by_its_last_window_releases_its_locate_summary_query()
    {
        var (locates, positions) = (Provider<IStreamableDataProvider<QueryDetail>>("LocateSummaryProviderDTO"), Provider<IStreamableDataProvider<QueryDetail>>("PositionsWithMktDataDTO"));
        // Builds a positions query with an inner locate summary query, both keys ending in
        // "-closed" so they share no cache with other tests; the request type is the caller's.
        QueryDetail Positions(int requestType)
        {
            var (request, locate) = (Query("Positions", requestType), Query("LocateSummary", requestType));
            (request.QueryKey, locate.QueryKey) = (request.QueryKey + "-closed", locate.QueryKey + "-closed");
            request.InnerQuery = new QueryRequest { Provider = "LocateSummaryProviderDTO", QueryObject = locate };
            return request;
        }
        // The inner locate query from a separate build, with the same key that the positions query
        // carries.
        var summary = Positions(2).InnerQuery.QueryObject;
        positions.GetData<IObservableCache<PositionWithMKTDataObject, string>>(Positions(2));
        // A second hold on the same summary, released straight away, which leaves only the hold of
        // the positions query.
        var joined = locates.GetData<IObservableCache<LocateSummary, string>>(summary);
        locates.UnSubscribe(summary);

        // As in the other unsubscribe calls, request type 4 closes the positions window with the
        // same keys.
        positions.UnSubscribe(Positions(4));

        // A fresh cache shows that the summary query was released along with the positions window.
        Assert.NotSame(joined, locates.GetData<IObservableCache<LocateSummary, string>>(summary));
        locates.UnSubscribe(summary);
    }

    [Fact]
    public void Position_trails_follow_the_event_type_of_each_message()
    {
        var trails = Provider<IStreamableDataProvider<QueryDetail>>("PositionTrailsDTO").GetData<IObservableCache<PositionTrail, string>>(Query("PositionTrails"));

        Eventually(() => trails.Count == 2);
        // The delete message carries ID "t1 " with a trailing space, and t1 is still expected to
        // be removed.
        PublishUntil(() => servers.Dto.Publish(ProviderServers.DtoMessage("u1_B1_PositionTrails", 2, EventType.Delete,
            DataItem.Create(new List<PositionTrailDTO> { new() { ID = "t1 " } })), "u1_B1_PositionTrails"), () => trails.Count == 1);
        Assert.Equal("t2", trails.Keys.Single());
    }

    // The server's position inserts, updates and deletes follow its snapshot into the positions cache.
    [Fact]
    public void Positions_follow_the_servers_updates_and_deletes()
    {
        var positions = Provider<IStreamableDataProvider<QueryDetail>>("PositionProviderDTO").GetData<IObservableCache<Position, string>>(Query("Positions"));

        Eventually(() => positions.Count == 2);
        // EventType.Update with a new ID adds a third row.
        PublishUntil(() => servers.Dto.Publish(ProviderServers.DtoMessage("u1_B1_Positions", 2, EventType.Update,
            DataItem.Create(new List<PositionDTO> { new() { ID = "B1-IBM-A1", BoothID = "B1", Symbol = "IBM", Account = "A1" } })), "u1_B1_Positions"), () => positions.Count == 3);
        // A delete at seek 3 removes the A1 position.
        PublishUntil(() => servers.Dto.Publish(ProviderServers.DtoMessage("u1_B1_Positions", 3, EventType.Delete,
            DataItem.Create(new List<PositionDTO> { new() { ID = "B1-ORCL-A1" } })), "u1_B1_Positions"), () => positions.Count == 2);
        Assert.Equal(new[] { "B1-IBM-A1", "B1-ORCL-A2" }, positions.Keys.OrderBy(key => key));
    }

    /// <summary>
    /// A JSON query keyed "u1_B1_" plus the cache; the tests publish under the same key.
    /// </summary>
    private static ExpandoObject JsonQuery(string cache, int requestType) =>
        ProviderServers.Fields(("QueryKey", "u1_B1_" + cache), ("Query", "select"), ("Cache", cache), ("RequestType", requestType));

    // The server ends a query two order windows share: it is dropped for both, and the next window gets a new one.
    [Fact]
    public void A_query_the_server_ends_is_dropped_for_every_window_that_shares_it()
    {
        var orders = Provider<IStreamableDataProvider>("Orders");
        var first = orders.GetData<IObservableCache<Order, string>>(JsonQuery("OrderBook", 2));
        // A second window asks for the same query, and the test expects it to share the first
        // one's.
        orders.GetData<IObservableCache<Order, string>>(JsonQuery("OrderBook", 2));
        var ended = false;
        // Completion of the first cache's change stream marks the end of the query.
        using var watch = first.Connect().Subscribe(changes => { }, () => ended = true);

        // A row is published until the shared query holds it.
        PublishUntil(() => servers.Json.Publish(ProviderServers.JsonMessage("u1_B1_OrderBook", 2, new { ID = "o1", Symbol = "IBM" }), "u1_B1_OrderBook"), () => first.Count == 1);

        // A message with EventType 9 and no rows is what the test expects to end the query.
        servers.Json.Publish(ProviderServers.Fields(("QueryKey", "u1_B1_OrderBook"), ("SeekInfo", 3L), ("Data", new { EventType = 9, EventData = Array.Empty<object>() })), "u1_B1_OrderBook");
        Eventually(() => ended);
        // Once the query has ended, a new request gets a new cache.
        Assert.NotSame(first, orders.GetData<IObservableCache<Order, string>>(JsonQuery("OrderBook", 2)));
    }

    // A position the server's next snapshot no longer holds leaves the positions window.
    [Fact]
    public void A_position_the_server_drops_leaves_the_positions_window()
    {
        // The positions query joins a locate query on the StaticData provider; the "NoLocates"
        // cache gets a reply without rows.
        var positions = Provider<IStreamableDataProvider>("PositionsWithMktData").GetData<IObservableCache<PositionWithMKTData, string>>(ProviderServers.Fields(("QueryObject", JsonQuery("OpenPositions", 2)),
            ("LocateCache", ProviderServers.Fields(("Provider", "StaticData"), ("QueryObject", JsonQuery("NoLocates", 1)))), ("MarketDataAggrements", Permissions)));

        PublishUntil(() => servers.Json.Publish(ProviderServers.JsonMessage("u1_B1_OpenPositions", 2, new { ID = "p1", BoothID = "B1", Symbol = "IBM", Account = "A1" }), "u1_B1_OpenPositions"),
            () => positions.Count == 1);
        // A snapshot at seek 3 with no rows is expected to remove the held position.
        PublishUntil(() => servers.Json.Publish(ProviderServers.JsonMessage("u1_B1_OpenPositions", 3), "u1_B1_OpenPositions"), () => positions.Count == 0);
    }

    [Fact]
    public void Static_data_etb_htb_and_buying_power_rows_are_keyed_by_id()
    {
        var sides = Provider<IStreamableDataProvider>("StaticData").GetData<IObservableCache<ExpandoObject, string>>(JsonQuery("Side", 1));
        var etb = Provider<IStreamableDataProvider>("EtbHtb").GetData<IObservableCache<ExpandoObject, string>>(JsonQuery("EasyToBorrow", 2));
        var buyingPower = Provider<IStreamableDataProvider>("BuyingPowerProvider").GetData<IObservableCache<NetLimitSummary, string>>(JsonQuery("NetLimitSummary", 2));

        // Side has two rows, and the other two caches have one each.
        Eventually(() => sides.Count == 2 && etb.Count == 1 && buyingPower.Count == 1);
        Assert.Equal("Sell", sides.Lookup("2").Value.GetValue<string>("Name"));
        // Cash arrives as the JSON number 1000.5 and is read as a decimal.
        Assert.Equal((1000.5m, "B1"), (buyingPower.Lookup("A1").Value.Cash, buyingPower.Lookup("A1").Value.BoothID));
        PublishUntil(() => servers.Json.Publish(ProviderServers.JsonMessage("u1_B1_EasyToBorrow", 2, new { ID = "B1-MSFT", BoothID = "B1", Symbol = "MSFT" }), "u1_B1_EasyToBorrow"),
            () => etb.Count == 2);
        // The last unsubscribe drops the stream; the next caller gets a new one.
        Provider<IStreamableDataProvider>("EtbHtb").UnSubscribe(JsonQuery("EasyToBorrow", 4));
        Assert.NotSame(etb, Provider<IStreamableDataProvider>("EtbHtb").GetData<IObservableCache<ExpandoObject, string>>(JsonQuery("EasyToBorrow", 2)));
    }

    [Fact]
    public void Order_is_sent_to_the_order_server_of_the_booth_and_acknowledged()
    {
        // The layout the program ships, named as the config server names it.
        ProtocolChannelManager.Instance.Initialize(new OEChannelConfiguration
        {
            ProtocolTypeName = "Client.Communication.ProtocolChannel.OEChannel", Name = "OEChannel", EncodingName = "ASCII", ProtocolMetaFileName = "OEProtocolMetaData.xml"
        });
        var port = FreePort();
        var orders = new BlockingCollection<ExpandoObject>();
        // TCP order server on the OE channel; its handler records each decoded order and returns
        // nothing.
        var server = new OrderExecServiceEndPoint<ExpandoObject, object>(new OrderExecServiceEndPointConfiguration { Port = port, ProtocolChannel = ProtocolChannelManager.Instance.GetChannel("OEChannel") },
            new Handler<ExpandoObject, object>(order => { orders.Add(order); return null; }));
        servers.Peers.Add(server.Dispose);
        // Registers the order endpoint as "B1VT", pointing at that server.
        EndPointManager.Instance.Initialize(new QueryEndPointConfiguration
        {
            EndPointType = typeof(OrderExecEndPoint<ExpandoObject>), Name = "B1VT", QueryEndPoint = Address(port), QueyTimeout = Wait, ProtocolChannelName = "OEChannel"
        });
        // The manager keeps the endpoint by name, so its removal is queued before the servers
        // stop.
        servers.Peers.Add(() => EndPointManager.Instance.RemoveEndPoint("B1VT"));
        // The order's header and body fields, as the OE channel encodes them; MsgType, BoothID and
        // Price are read back on the server.
        var order = ProviderServers.Fields(("ByteOrder", '\x01'), ("MessageTag", 10008), ("HdrBoothID", "B1"), ("MsgType", 10008), ("BoothID", "B1"), ("Price", 12.5));
        // The server listens from its own thread; the order is sent once it accepts connections.
        Eventually(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Dispose(); return true; } catch (System.Net.Sockets.SocketException) { return false; } });

        // Sending to the registered endpoint returns an empty string.
        Assert.Equal("", Helper.SendDatatoServiceProvider("OrderExec", ProviderServers.Fields(("EndPointName", "B1VT"), ("OrderData", order))));
        Assert.True(orders.TryTake(out var received, Wait));
        Assert.Equal((10008, "B1", 12.5), (received.GetValue<int>("MsgType"), received.GetValue<string>("BoothID"), received.GetValue<double>("Price")));
        // An endpoint name that was never registered gets the routing message, which quotes the
        // order's booth.
        Assert.Equal("Unable to route order from B1 booth. Please contact support for further assistance.",
            Helper.SendDatatoServiceProvider("OrderExec", ProviderServers.Fields(("EndPointName", "B2VT"), ("OrderData", order))));
        // Without an EndPointName, the provider reports that no endpoint is configured.
        Assert.Equal("No EndPoint is configured for this booth", Helper.SendDatatoServiceProvider("OrderExec", ProviderServers.Fields(("OrderData", order))));
    }

    [Fact]
    public void Logon_is_answered_and_the_servers_logout_notice_arrives_on_pull()
    {
        var logon = Provider<LogonServiceProvider>("Logon");
        var notices = new BlockingCollection<LogonResponseDTO>();
        // Subscribing before the logon gives the pushed notice a listener.
        using var _ = logon.pull().Subscribe(notices.Add);

        // User "twice" makes the server push a notice keyed "notice" before it replies.
        var reply = (LogonResponseDTO)logon.SendData(new LogonRequestDTO { QueryKey = "q1", UserName = "twice", RequestType = "SoftLogin" });

        Assert.Equal((Status.OK, "jwt-twice"), (reply.Status, reply.JWTToken));
        Assert.True(notices.TryTake(out var notice, Wait));
        Assert.Equal("Logged in elsewhere", notice.Reason);
    }

    [Fact]
    public async Task Settings_are_saved_compressed_and_loaded_back_and_an_unknown_user_gets_none()
    {
        var service = new Client.Services.Services.SettingService();
        var settings = new Client.LibBO.DTOs.SettingDTO { ClientName = "client", UserName = "u1", BoothID = "B1", userSettings = "<Layout theme=\"dark\" />" };

        // The saved body's userSettings is stored compressed, which is why the test decompresses
        // it from StoredSettings.
        Assert.True(await service.SaveSettingOnServerAsync(settings));
        Assert.Equal("<Layout theme=\"dark\" />", Client.Global.Helper.CompressionHelper.Decompress(JObject.Parse(servers.StoredSettings["u1"])["userSettings"].ToString()));
        Assert.Equal("<Layout theme=\"dark\" />", await service.GetSettingFromServerAsync(new() { ClientName = "client", UserName = "u1", BoothID = "B1" }));
        // An unknown user gets a 404, and the service returns an empty string.
        Assert.Equal("", await service.GetSettingFromServerAsync(new() { ClientName = "client", UserName = "nobody", BoothID = "B1" }));
    }

    [Fact]
    public async Task Documents_fees_and_plan_details_are_asked_with_the_bearer_token_and_a_failed_call_gives_no_result()
    {
        // The test expects Accepted to echo the part of the user string after the backslash.
        var documents = (ExpandoObject)await (Task<ExpandoObject>)Helper.SendDatatoServiceProvider("DocumentService", "Desktop\\u1@B1");
        var fees = await Helper.GetFeeAndCommissionFromProvider<Task<List<FeeAndCommissionModel>>>(new List<string> { "A1", "A2" });
        // Formula 3 should come back as three methods.
        var plan = await Helper.GetPlanDetailsFromProvider<Task<DetailedMethodForIxnevex>>(3);

        Assert.Equal("u1@B1", documents.GetValue<string>("Accepted"));
        Assert.Equal(new[] { ("A1", "Plan-A1", 1), ("A2", "Plan-A2", 2) }, fees.Select(fee => (fee.Account, fee.Plan, fee.FormulaID)));
        Assert.Equal(3, plan.MethodsForIxnevex.Count);
        // The GetMethod call is expected to carry the bearer token from the token route.
        Assert.Contains(servers.HttpCalls, call => call.StartsWith("GET /api/FeeAndCommission/GetMethod?FormulaId=3 Bearer tok-1"));
        // The "@DOWN" user gets a 503, and the call yields null.
        Assert.Null(await (Task<ExpandoObject>)Helper.SendDatatoServiceProvider("DocumentService", "Desktop\\u1@DOWN"));
        // With its servers unreachable the service still answers, with no result.
        var unreachable = new DocumentServiceProvider();
        // Initialize succeeds even though every HTTP address it receives is a free port with
        // nothing listening.
        Assert.True(unreachable.Initialize(new Unreachable()));
        Assert.Null(await unreachable.GetUserAcceptedDocumentsAsync("Desktop\\u1@B1"));
    }

    /// <summary>
    /// Returns no socket endpoint for any name, and for every HTTP name a configuration on a
    /// loopback port that was free, so each call fails to connect.
    /// </summary>
    private sealed class Unreachable : Communication.Interfaces.IReadOnlyEndPointManager
    {
        public Communication.Interfaces.ICommunicationEndPoint GetEndPoint(string name) => null;

        public EndPointConfiguration GetHttpEndPoint(string name) => new HttpEndpointConfiguration { Name = name, QueryEndPoint = $"http://127.0.0.1:{FreePort()}", QueryTimeout = Wait };
    }

    [Fact]
    public async Task Symbol_lookup_market_holidays_and_archived_orders()
    {
        var symbols = await new Client.Services.Services.SymbolLookupService().GetMatchedSymbolsAsync("BRK-");
        var holidays = await new Client.Services.Services.MarketHolidaysService().GetMarketHolidaysAsync();
        var orders = await new Client.Services.Services.ArchiveDataService("u1", "B1").GetOrdersAsync(20, 2, new ArchiveFilterSet());

        // The server's dash form comes back with a dot as SymbolTitle, and the description and
        // exchange are split from the '|' parts.
        Assert.Equal(("BRK.B", "Berkshire Hathaway", "NYSE"), (symbols.Single().SymbolTitle, symbols.Single().SymbolDescription, symbols.Single().Exchange));
        Assert.Equal(new DateTime(2025, 12, 25), holidays[0].holiday_dt);
        // A page size of 20 at page 2 reaches the server as skip 20 and take 20, so the first row
        // is o21.
        Assert.Equal((42, 20, "o21"), (orders.TotalCount, orders.Data.Count, orders.Data[0].ID));
        // A query that no row part starts with gets an empty list.
        Assert.Empty(await new Client.Services.Services.SymbolLookupService().GetMatchedSymbolsAsync("ZZZ"));
        // A name with "&" reaches the server whole.
        Assert.Equal("T", (await new Client.Services.Services.SymbolLookupService().GetMatchedSymbolsAsync("AT&T")).Single().SymbolTitle);
    }
}
