using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.ProtocolChannel;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Interfaces;
using DevExpress.Mvvm;
using static Client.Tests.Peers;

namespace Client.UI.Tests;

// The servers the order-entry, blotter, position, locate and symbol-search jobs reach, played on 127.0.0.1, with every
// provider of Client.Providers registered against them, and StaticData holding what the login and the static-data
// load would have put there for one trader (that load itself ends at a WPF colour palette).
public sealed class UIServers : IDisposable
{
    public const string Account = "ACC12", Booth = "BTH12", Route = "DST12", ComplexRoute = "CPX12", VtID = "BTH12VT";
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    public readonly Client.Tests.Peers Peers = new();
    public readonly BlockingCollection<ExpandoObject> Orders = new();
    public readonly ConcurrentQueue<QueryRequestDTO> Queries = new();
    public readonly ConcurrentQueue<string> Searches = new();

    public UIServers()
    {
        try
        {
            Start();
        }
        catch (Exception)
        {
            Dispose();
            throw;
        }
    }

    private void Start()
    {
        ParsingConfig.Default.CustomTypeProvider = new Client.Tests.ExpandoTypeProvider();
        foreach (var (name, type) in new[] { ("ProtoBufChannel", "ProtoBufChannel"), ("FlexBuffer", "FlexBufferChannel") })
            ProtocolChannelManager.Instance.Initialize(new ProtocolChannelConfiguration { ProtocolTypeName = "Client.Communication.ProtocolChannel." + type, Name = name });
        // The order server's wire layout is the one the program ships, named as the config server names it.
        ProtocolChannelManager.Instance.Initialize(new OEChannelConfiguration
        {
            ProtocolTypeName = "Client.Communication.ProtocolChannel.OEChannel", Name = "OEChannel", EncodingName = "ASCII", ProtocolMetaFileName = "OEProtocolMetaData.xml"
        });

        var dto = Peers.ServeStream(ProtoBufChannel.Instance, new Client.Tests.Handler<QueryRequestDTO, ResponseDTO>(DtoReply));
        var mkt = Peers.ServeStream(FlexBufferChannel.Instance, new Client.Tests.Handler<Dictionary<uint, string>, ExpandoObject>(MktReply));
        foreach (var name in new[] { "QueryEndPointDTO", "LocateEndPointDTO" })
            Peers.Initialize(Stream<QueryRequestDTO, Communication.DTOs.Data, ResponseDTO>(name, "ProtoBufChannel", dto,
                new[] { "it.QueryKey", "it.QueryKey", "it.SeekInfo", "it.Data", "it.RequestType" }));
        Peers.Initialize(Stream<Dictionary<uint, string>, ExpandoObject, ExpandoObject>("MktEndPoint", "FlexBuffer", mkt,
            new[] { "string(it.First().Value) + \"|\"", "string(object(it).Symbol)", "1", "it", "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0" }));
        Peers.Initialize(new QueryEndPointConfiguration
        {
            EndPointType = typeof(QueryEndPoint<string, Dictionary<uint, string>, ExpandoObject>), Name = "MktQueryEndPoint", QueyTimeout = TimeSpan.FromSeconds(2), ProtocolChannelName = "FlexBuffer",
            QueryEndPoint = Peers.Serve<Dictionary<uint, string>, ExpandoObject>(FlexBufferChannel.Instance, request => Row(("Symbol", request[4].Split(';')[1])))
        });

        // The booth's order server, reached under the booth's VtID as OrderManager names it.
        var port = FreePort();
        var server = new OrderExecServiceEndPoint<ExpandoObject, object>(new OrderExecServiceEndPointConfiguration { Port = port, ProtocolChannel = ProtocolChannelManager.Instance.GetChannel("OEChannel") },
            new Client.Tests.Handler<ExpandoObject, object>(order => { Orders.Add(order); return null; }));
        Peers.Add(server.Dispose);
        Peers.Initialize(new QueryEndPointConfiguration { EndPointType = typeof(OrderExecEndPoint<ExpandoObject>), Name = VtID, QueryEndPoint = Address(port), QueyTimeout = Wait, ProtocolChannelName = "OEChannel" });
        Eventually(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Dispose(); return true; } catch (System.Net.Sockets.SocketException) { return false; } });

        // The symbol lookup server: the symbols starting with the text typed, answered after a while, so that a search
        // is still running when the next text is typed. The same server hands out the fee server's token and knows
        // the fee plan of this trader's account by its number.
        var lookup = new HttpListener();
        var http = $"http://127.0.0.1:{FreePort()}";
        lookup.Prefixes.Add(http + "/");
        lookup.Start();
        Peers.Add(lookup.Close);
        _ = Task.Run(async () =>
        {
            while (lookup.IsListening)
            {
                var context = await lookup.GetContextAsync().ContinueWith(task => task.IsCompletedSuccessfully ? task.Result : null);
                if (context == null) return;
                if (context.Request.Url.AbsolutePath != "/int/api/v1/SymbolLookup")
                {
                    object answer = context.Request.Url.AbsolutePath == "/api/v1/Token" ? new { access_token = "tok12" }
                        : Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(await new StreamReader(context.Request.InputStream).ReadToEndAsync())
                            .Where(account => account == Account).Select(account => new { Account = account, Plan = "Plan-" + account });
                    await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(answer)));
                    context.Response.Close();
                    continue;
                }
                var typed = context.Request.QueryString["t"];
                Searches.Enqueue(typed);
                await Task.Delay(300);
                var symbols = new[] { "BRK-B|Berkshire Hathaway|NYSE", "BRKR|Bruker|NASDAQ", "BA|Boeing|NYSE" }.Where(symbol => symbol.StartsWith(typed));
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(new { symbols, search_time = 0.1 })));
                context.Response.Close();
            }
        });
        foreach (var name in new[] { "SymbolLookupServer", "FeeAndCommissionServer", "TokenSeverForFeeAndCommission" })
            EndPointManager.Instance.Initialize(new HttpEndpointConfiguration { Name = name, QueryEndPoint = http, QueryTimeout = Wait });

        // As DependencyServicesHelper finds them; each one initializes against the endpoints above, or stays unused.
        var providers = Assembly.Load("Client.Providers").GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(typeof(IProvider)))
            .Select(type => (IProvider)Activator.CreateInstance(type)).ToList();
        providers.ForEach(GlobalProvider.Instance.AddProvider);
        Peers.Add(() => providers.ForEach(provider => GlobalProvider.Instance.RemoveProvider(provider.ProviderID)));
        foreach (var provider in providers)
            try { provider.Initialize(EndPointManager.Instance); } catch (Exception) { }
        SeedStaticData();
    }

    public void Dispose()
    {
        Peers.Dispose();
    }


    // The query servers answer from the query they are sent: one row for each account it is restricted to (not one
    // it excludes), and one for each order it names.
    private ResponseDTO DtoReply(QueryRequestDTO request)
    {
        Queries.Enqueue(request);
        var keys = Regex.Matches(request.Query ?? "", @"(?<!NOT\()Account IN \(([^)]*)\)|QOrderID = (\d+)", RegexOptions.IgnoreCase)
            .SelectMany(match => (match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).Split(','))
            .Select(key => key.Trim(' ', '\'')).Where(key => key != "").ToList();
        DataItem rows = request.Cache switch
        {
            "Orders" => DataItem.Create(keys.Select(key => new OrderDTO { ID = $"o-{key}", Account = key, Symbol = "IBM", BoothID = Booth }).ToList()),
            "Executions" => DataItem.Create(keys.Select(key => new ExecutionDTO { ID = $"e-{key}", Account = key, Symbol = "IBM" }).ToList()),
            "AuditTrail" => DataItem.Create(keys.Select(key => new Communication.DTOs.AuditTrailDTO { ID = $"a-{key}", Symbol = "IBM" }).ToList()),
            "PositionTrails" => DataItem.Create(keys.Select(key => new PositionTrailDTO { ID = $"t-{key}", Account = key, Symbol = "IBM" }).ToList()),
            "Locates" => DataItem.Create(keys.Select(key => new LocateDetailsDTO { ID = $"l-{key}", Account = key, Symbol = "ORCL" }).ToList()),
            "LocateSummary" => DataItem.Create(keys.Select(key => new LocateSummaryDTO { ID = $"s-{key}", Account = key, BoothID = Booth, Symbol = "ORCL" }).ToList()),
            "Positions" => DataItem.Create(keys.Select(key => new PositionDTO { ID = $"{Booth}-ORCL-{key}", Account = key, BoothID = Booth, Symbol = "ORCL" }).ToList()),
            _ => null
        };
        return new ResponseDTO { QueryKey = request.QueryKey, SeekInfo = 1, Status = Status.Success, Data = new Communication.DTOs.Data { EventType = EventType.CompleteData, EventData = rows } };
    }

    // A level-1 quote for the symbol subscribed (after a server's latency, so the provider has subscribed).
    private static ExpandoObject MktReply(Dictionary<uint, string> request)
    {
        Thread.Sleep(50);
        return Row(("Symbol", request.First().Value + "|"), ("Bid", 1.5), ("Ask", 1.75), ("Last", 1.6), ("Close", 1.4));
    }

    private static ExpandoObject Row(params (string Key, object Value)[] fields)
    {
        var row = new ExpandoObject();
        foreach (var (key, value) in fields)
            row.AddOrUpdate(key, value);
        return row;
    }

    // What the login (user, booth, accepted agreements) and the static-data load leave in StaticData for this trader;
    // all of it is taken out again when the servers stop.
    private void SeedStaticData()
    {
        var data = StaticData.Instance;
        var (booth, user, agreements) = (data.BoothID, data.OriginatingUserDesc, data.MarketDataAggrementsAccepted);
        LogIn(Booth, "trader12");
        data.MarketDataAggrementsAccepted = new List<string> { "P12" };
        Peers.Add(() =>
        {
            data.MarketDataAggrementsAccepted = agreements;
            LogIn(booth, user);
        });
        // The Bootstrapper builds the query table once the user and booth are known.
        lock (QueryGenerator.Instance)
            if (QueryGenerator.Instance.queryDatas.Count == 0)
                QueryGenerator.Instance.LoadData();
        Fill("cmbSides", Row(("Value", "1"), ("Name", "Buy"), ("ShortDesc", "B")), Row(("Value", "2"), ("Name", "Sell"), ("ShortDesc", "S")),
            Row(("Value", "5"), ("Name", "Short"), ("ShortDesc", "SS")));
        Fill("cmbAccounts", Row(("Value", Account), ("Name", "Account 12"), ("Booth", Booth)));
        Fill("cmbOrderTypes", Row(("Value", "1"), ("Name", "Mkt")), Row(("Value", "2"), ("Name", "Lmt")));
        Fill("cmbOptionOrderTypes", Row(("Value", "2"), ("Name", "Lmt")));
        Fill("cmbTIF", Row(("Value", "0"), ("Name", "Day")));
        Fill("cmbOptionTIF", Row(("Value", "0"), ("Name", "Day")));
        Fill("cmbPutCall", Row(("Value", "0"), ("Name", "Put")), Row(("Value", "1"), ("Name", "Call")));
        Fill("cmbCustomerOrFirm", Row(("Value", "0"), ("Name", "Customer")));
        Fill("cmbDestinations", Row(("Value", Route), ("Name", "Route 12")), Row(("Value", ComplexRoute), ("Name", "Complex 12")));
        Fill("cmbBoothList", Row(("Value", Booth), ("BoothID", Booth), ("VtID", VtID)));
        foreach (var field in new[] { "cmbEquityDestinationsAccountRelationWith", "cmbOptionsDestinationsAccountRelationWith", "cmbComplexDestinationsAccountRelationWith" })
        {
            var byAccount = (Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>>)Field(field);
            byAccount[Account] = new(x => x.GetValue<string>("Account") + "_" + x.GetValue<string>("RecordID")) { Row(("Account", Account), ("RecordID", Route), ("Name", "Route 12")) };
            // The account also has a route for complex orders only.
            if (field.StartsWith("cmbComplex")) byAccount[Account].Add(Row(("Account", Account), ("RecordID", ComplexRoute), ("Name", "Complex 12")));
            Peers.Add(() => byAccount.Remove(Account));
        }
    }

    // As the login dialog sets them; the account restriction of the queries is worked out again for the new trader.
    private static void LogIn(string booth, string user)
    {
        typeof(StaticData).GetProperty(nameof(StaticData.BoothID))!.SetValue(StaticData.Instance, booth);
        typeof(StaticData).GetProperty(nameof(StaticData.OriginatingUserDesc))!.SetValue(StaticData.Instance, user);
        QueryGenerator.Instance.GlobalQueryCondition = QueryGenerator.Instance.GlobalQueryPredicate = null;
    }

    private static object Field(string name) => typeof(StaticData).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(StaticData.Instance);

    private void Fill(string field, params ExpandoObject[] rows)
    {
        var collection = (ObservableKeyedCollection<string, ExpandoObject>)Field(field);
        foreach (var row in rows.Where(row => !collection.Contains(row.GetValue<string>(field == "cmbBoothList" ? "BoothID" : "Value"))))
        {
            collection.Add(row);
            Peers.Add(() => collection.Remove(row));
        }
    }
}

// The message boxes the managers and view models show, answered as the trader would, and the window they close.
public sealed class Trader : ICustomMessageBoxService, ICurrentWindowService
{
    public readonly List<string> Shown = new();
    public MessageResult Answer = MessageResult.Yes;
    public bool Closed;

    public void Close() => Closed = true;

    public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon)
    {
        Shown.Add(messageBoxText);
        return Answer;
    }

    public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) =>
        ShowMessage(messageBoxText, caption, button, icon);
}
