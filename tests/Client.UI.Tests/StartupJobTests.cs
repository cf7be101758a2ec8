using System.Collections.Concurrent;
using System.Diagnostics;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.ProtocolChannel;
using Client.Global.Extensions;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.Providers.ServiceProviders;
using Client.Providers.Utilities;
using Client.Tests;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using DevExpress.Mvvm;
using ReportExporter.Model;
using static Client.Tests.Peers;

namespace Client.UI.Tests;

// The servers of a trading day on 127.0.0.1: the config server, which names all the others (logon, the JSON
// static-data stream, the DTO query and locate streams, a market-data server that is down and the booth's order
// server), and the client joined to them as the start does it: the Bootstrapper's config endpoint, the login through
// EnvironmentManager, then all endpoints.
public sealed class TradingDay : IDisposable
{
    public readonly Peers Peers = new();
    public readonly ConcurrentQueue<LogonRequestDTO> Logons = new();
    public readonly ConcurrentQueue<ExpandoObject> JsonQueries = new();
    public readonly ConcurrentQueue<QueryRequestDTO> DtoQueries = new();
    public readonly BlockingCollection<ExpandoObject> Orders = new();
    public readonly LogonRequestDTO Logon = new() { QueryKey = Guid.NewGuid().ToString(), RequestType = "SoftLogin", UserName = Session.User, BoothID = Session.Booth };
    public readonly string LoginError;
    private readonly TcpListener orderServer = new(IPAddress.Loopback, 0);

    public TradingDay()
    {
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        Session.Start();
        orderServer.Start();
        _ = Task.Run(ServeOrders);
        var logon = Peers.Serve<LogonRequestDTO, LogonResponseDTO>(ProtoBufChannel.Instance, request =>
        {
            Logons.Enqueue(request);
            return new LogonResponseDTO { QueryKey = request.QueryKey, Status = Status.OK, JWTToken = "jwt-" + request.UserName };
        });
        var json = Peers.ServeStream(JsonChannel.Instance, new Handler<ExpandoObject, ExpandoObject>(JsonReply));
        var dto = Peers.ServeStream(ProtoBufChannel.Instance, new Handler<QueryRequestDTO, ResponseDTO>(DtoReply));
        var environment = new EnvironmentConfigDTO
        {
            EnvironmentName = "Test",
            ProtocolChannel = new() { Channel("ProtoBufChannel"), Channel("JsonChannel"), Channel("FlexBufferChannel"), Channel("OEChannel", $"<EncodingName>ASCII</EncodingName><ProtocolMetaFileName>OEProtocolMetaData.xml</ProtocolMetaFileName>") },
            Endpoints = new()
            {
                new() { Name = "Logon", Type = "Logon", QueryIP = logon },
                new() { Name = "StaticDataEndPoint", Type = "StaticDataEndPoint", QueryIP = json.query, StreamIP = json.stream, QueyTimeoutStr = "00:00:05" },
                new() { Name = "QueryEndPointDTO", Type = "QueryEndPointDTO", QueryIP = dto.query, StreamIP = dto.stream, QueyTimeoutStr = "00:00:05" },
                new() { Name = "LocateEndPointDTO", Type = "LocateEndPointDTO", QueryIP = dto.query, StreamIP = dto.stream, QueyTimeoutStr = "00:00:05" },
                // The level-1 market-data server is down today.
                new() { Name = "MktEndPoint", Type = "MktEndPoint", QueryIP = Address(FreePort()), StreamIP = Address(FreePort()), ProtocolChannelName = "FlexBufferChannel" },
                new() { Name = "B1VT", Type = "OrderExec", QueryIP = Address(((IPEndPoint)orderServer.LocalEndpoint).Port), QueyTimeoutStr = "00:00:05" },
                // Another booth's order server, down today.
                new() { Name = "B2VT", Type = "OrderExec", QueryIP = Address(FreePort()), QueyTimeoutStr = "00:00:05" },
                new() { Name = "ProfileServer", Type = "http", QueryIP = "http://127.0.0.1:5080" }
            }
        };
        ConnectConfigServer(Peers, Peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, request => new ResponseDTO
        {
            QueryKey = request.QueryKey, Status = Status.Success,
            Data = new Communication.DTOs.Data { EventType = EventType.CompleteData, EventData = DataItem.Create(new List<EnvironmentConfigDTO> { environment }) }
        }));

        LoginError = EnvironmentManager.Instance.GetEnvironmentAndLoadLogon(Logon);
        EnvironmentManager.Instance.LoadAllEndPoints();
        foreach (var provider in new IProvider[] { new EtbHtbProvider(), new OrderAuditTrailDTO(), new OrderExecutionServiceProvider() })
        {
            provider.Initialize(EndPointManager.Instance);
            GlobalProvider.Instance.AddProvider(provider);
            Peers.Add(() => GlobalProvider.Instance.RemoveProvider(provider.ProviderID));
        }
        Peers.Add(Session.Seed("CmbBoothList", new { BoothID = Session.Booth, VtID = "B1VT" }));
    }

    // As the Bootstrapper builds the "Config" endpoint and provider from the ConfigServer setting.
    public static void ConnectConfigServer(Peers peers, string address)
    {
        var endPoint = new QueryEndPoint<string, LogonRequestDTO, ResponseDTO>(new QueryEndPointConfiguration { QueryEndPoint = address, QueyTimeout = TimeSpan.FromSeconds(5), ProtocolChannel = ProtoBufChannel.Instance });
        endPoint.Run();
        EndPointManager.Instance.AddEndPoint("Config", endPoint);
        var provider = new ConfigServiceProvider();
        provider.Initialize(EndPointManager.Instance);
        GlobalProvider.Instance.AddProvider(provider);
        peers.Add(() => EndPointManager.Instance.RemoveEndPoint("Config"));
    }

    public void Dispose()
    {
        orderServer.Stop();
        foreach (var name in new[] { "Logon", "StaticDataEndPoint", "QueryEndPointDTO", "LocateEndPointDTO", "MktEndPoint", "B1VT", "B2VT" })
            EndPointManager.Instance.RemoveEndPoint(name);
        Peers.Dispose();
    }

    // A protocol channel as the config server describes it: the channel's configuration as XML.
    public static ProtocolChannelConfigurationDTO Channel(string type, string extra = "") => new()
    {
        Name = type, Type = type,
        ProtocolChannelData = $"<ProtocolChannelConfiguration xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"{(extra == "" ? "" : " xsi:type=\"OEChannelConfiguration\"")}>" +
            $"<ProtocolTypeName>Client.Communication.ProtocolChannel.{type}</ProtocolTypeName><Name>{type}</Name>{extra}</ProtocolChannelConfiguration>"
    };

    // The static data stream answers the ETB/HTB list of the booths the query names.
    private ExpandoObject JsonReply(ExpandoObject request)
    {
        JsonQueries.Enqueue(request);
        var rows = request.GetValue<string>("Cache") == "EasyToBorrow" && request.GetValue<string>("Query").Contains("'B1'")
            ? new object[] { new { ID = "B1_IBM", BoothID = "B1", Symbol = "IBM" }, new { ID = "B1_MSFT", BoothID = "B1", Symbol = "MSFT" } }
            : Array.Empty<object>();
        return new { QueryKey = request.GetValue<string>("QueryKey"), SeekInfo = 1, Data = new { EventType = 1, EventData = rows } }.ToExpando();
    }

    // The query stream answers an audit trail with one row named after the query.
    private ResponseDTO DtoReply(QueryRequestDTO request)
    {
        DtoQueries.Enqueue(request);
        return new ResponseDTO
        {
            QueryKey = request.QueryKey, SeekInfo = 1, Status = Status.Success,
            Data = new Communication.DTOs.Data { EventType = EventType.CompleteData, EventData = DataItem.Create(new List<AuditTrailDTO> { new() { ID = request.QueryKey + "-1", Symbol = "IBM", SideDesc = "Buy" } }) }
        };
    }

    // The booth's order server answers the clock message with its time (tag 60) and its offset in minutes (10327).
    private async Task ServeOrders()
    {
        while (true)
        {
            TcpClient client;
            try { client = await orderServer.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            using (client)
            {
                var buffer = new byte[1024];
                var read = await client.GetStream().ReadAsync(buffer);
                // The message follows its four-byte length.
                var order = ProtocolChannelManager.Instance.GetChannel("OEChannel").Deserialize<ExpandoObject>(buffer[4..read]);
                Orders.Add(order);
                if (order.GetValue<int>("MsgType") == 10008)
                    await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("35=10008|60=20250102-15:30:00.000|10327=-300"));
            }
        }
    }
}

// The jobs of the start and of the windows that talk to the day's servers.
[Collection("NetMQ")]
public class StartupJobTests(TradingDay day) : IClassFixture<TradingDay>
{

    // Logging in: the config server's answer builds the logon endpoint, and the logon reaches the server it names.
    [Fact]
    public void The_login_goes_to_the_logon_server_the_config_server_names()
    {
        Assert.Equal("", day.LoginError);

        var reply = (LogonResponseDTO)Helper.SendDatatoServiceProvider("Logon", day.Logon);

        Assert.Equal((Status.OK, "jwt-u1"), (reply.Status, reply.JWTToken));
        Assert.Contains(day.Logons, logon => logon.QueryKey == day.Logon.QueryKey && logon.BoothID == Session.Booth);
    }

    // Loading the trading day: after the login every endpoint of the config is built (an http one with the default
    // time-out), and the booths' easy- and hard-to-borrow list streams into StaticData.
    [Fact]
    public void The_trading_day_loads_the_etb_htb_list_of_the_traders_booths()
    {
        StaticData.Instance.BoothList = new() { Session.Booth };

        StaticData.Instance.LoadEtbHtbSymbolData();

        Eventually(() => StaticData.Instance.ETBHTBSymbolList.Count == 2, 10);
        Assert.Equal("MSFT", StaticData.Instance.ETBHTBSymbolList["B1_MSFT"].GetValue<string>("Symbol"));
        Assert.Contains(day.JsonQueries, query => query.GetValue<string>("Query") == "SELECT * FROM \"EasyToBorrow\".EasyToBorrow WHERE  ( BoothID IN ( 'B1') )");
        var profileServer = (HttpEndpointConfiguration)EndPointManager.Instance.GetHttpEndPoint("ProfileServer");
        Assert.Equal(("http://127.0.0.1:5080", TimeSpan.FromSeconds(30)), (profileServer.QueryEndPoint, profileServer.QueryTimeout));
    }

    // The main bar's lights, subscribed as MainbarWindowViewModel.SubscribeConnectionState does (the view model has
    // WPF-typed properties, so it can't be built here), follow their end points: the level-1 market-data one, whose
    // server is down, the locate one, whose server is up, and the logged-in booth's order end point, not another
    // booth's, once a message reaches it.
    [Fact]
    public void The_main_bars_lights_follow_their_end_points()
    {
        var (trading, quotes, locates) = (-1, 0, 0);
        var orderEndPointName = StaticData.Instance.CmbBoothList.TryGetValue(StaticData.Instance.BoothID, out var booth) ? booth.GetValueOrDefault("VtID", "") : "";
        using var tradingLight = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerTrdCommunicator, orderEndPointName).EndPointStateObservable.Subscribe(x => trading = (int)x);
        using var quoteLight = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerChnCommunicator).EndPointStateObservable.Subscribe(x => quotes = (int)x);
        using var locateLight = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerLocateCommunicator).EndPointStateObservable.Subscribe(x => locates = (int)x);

        ActionManager.Instance.PerformAction(new CommandInfo { Command = "GetServerTime", Args = new object[1] });
        Assert.True(day.Orders.TryTake(out _, TimeSpan.FromSeconds(5)));

        Eventually(() => trading == (int)EndPointState.Connected && quotes == (int)EndPointState.Reconnecting && locates == (int)EndPointState.Connected, 10);
    }

    private sealed class SaveDialog(string file) : ISaveFileDialogService
    {
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public bool ShowDialog() => true;
        public string GetFullFileName() => file;
    }

    private sealed class Notifications : INotificationService
    {
    }

    private sealed class Messages : ICustomMessageBoxService
    {
        public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon) => MessageResult.OK;
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) => defaultResult;
    }

    private QueryRequestDTO ExportAuditTrail(string file, params object[] windowKey)
    {
        var progress = new ReportProgressBarModel();
        ActionManager.Instance.PerformAction(new CommandInfo
        {
            Command = "ExportCompleteAuditTrail",
            Args = new object[] { ExportType.XLSX, new SaveDialog(file), new Messages(), new Notifications(), progress }.Concat(windowKey).ToArray()
        });
        Assert.True(progress.ShowProgressbar);
        Eventually(() => !progress.ShowProgressbar && File.Exists(file), 10);
        File.Delete(file);
        return day.DtoQueries.Last(query => query.RequestType == (int)Client.UI.Data.RequestType.OneTime);
    }

    // Exporting the complete audit trail: the booth's, oldest version first, is written to the chosen file; from the
    // option records it is the complex trail.
    [Fact]
    public void The_complete_audit_trail_of_the_booth_is_exported_oldest_version_first()
    {
        var file = Path.Combine(Path.GetTempPath(), $"trail-{Guid.NewGuid()}.xlsx");

        var equity = ExportAuditTrail(file);
        var complex = ExportAuditTrail(file, "OptionRecords");

        Assert.Equal(("EquityOrderAuditTrail_B1", "SELECT * FROM \"AuditTrail\".AUDITTRAIL WHERE IsOptionTrade=FALSE Order By VersionMaj ASC"), (equity.QueryKey, equity.Query));
        Assert.Equal(("ComplexAuditTrail_B1", "SELECT * FROM \"AuditTrail\".AUDITTRAIL WHERE (IsOptionTrade=TRUE OR IsComplexTrade=TRUE) Order By VersionMaj ASC"), (complex.QueryKey, complex.Query));
    }

    // The server clock: the clock message goes to the booth's order server, and its time, moved by its offset and
    // half the round trip, comes back.
    [Fact]
    public void The_server_clock_shows_the_order_servers_time_moved_by_its_offset()
    {
        var command = new CommandInfo { Command = "GetServerTime", Args = new object[1] };

        var roundTrip = Stopwatch.StartNew();
        ActionManager.Instance.PerformAction(command);
        roundTrip.Stop();

        Assert.True(day.Orders.TryTake(out var message, TimeSpan.FromSeconds(5)));
        Assert.Equal((10008, "B1"), (message.GetValue<int>("MsgType"), message.GetValue<string>("BoothID")));
        var time = Assert.IsType<DateTime>(command.Args[0]);
        Assert.InRange(time - new DateTime(2025, 1, 2, 10, 30, 0), TimeSpan.Zero, roundTrip.Elapsed / 2);
    }
}

// The config server's answers a login stops at, each with the text the login dialog shows.
[Collection("NetMQ")]
public class ConfigServerAnswerTests
{
    private readonly List<string> logonServers = new();

    private ResponseDTO Answer(LogonRequestDTO request)
    {
        var reply = new ResponseDTO { QueryKey = request.QueryKey, Status = Status.Success };
        List<EnvironmentConfigDTO> environments = request.UserName switch
        {
            "backedup" => new() { new() { ProtocolChannel = new() { TradingDay.Channel("ProtoBufChannel") }, Endpoints = logonServers.Select((server, precedence) => new EndPointConfigurationDTO { Name = "Logon", Type = "Logon", QueryIP = server, precedence = precedence }).ToList() } },
            "empty" => new(),
            "unset" => new() { new() { EnvironmentName = "Test" } },
            "nologon" => new() { new() { ProtocolChannel = new() { new() { Name = "ProtoBufChannel" } }, Endpoints = new() { new() { Name = "QueryEndPointDTO", Type = "QueryEndPointDTO" } } } },
            _ => null
        };
        if (environments == null)
            (reply.Status, reply.Reason) = request.UserName == "refused" ? (Status.Failure, "Unknown user") : (Status.ServerError, null);
        else
            reply.Data = new Communication.DTOs.Data { EventType = EventType.CompleteData, EventData = DataItem.Create(environments) };
        return reply;
    }

    [Fact]
    public void A_login_stops_at_a_refused_empty_or_incomplete_configuration()
    {
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        using var peers = new Peers();
        TradingDay.ConnectConfigServer(peers, peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, Answer));
        var environment = new EnvironmentManager();
        string LogIn(string user) => environment.GetEnvironmentAndLoadLogon(new LogonRequestDTO { QueryKey = Guid.NewGuid().ToString(), UserName = user });

        Assert.Equal("Unknown user", LogIn("refused"));
        Assert.Equal("Some Unknown Error", LogIn("failed"));
        Assert.Equal("No Endpoints are configured on config server", LogIn("empty"));
        Assert.Equal("Unable to get Endpoints from server\rUnable to get Protocol Channels from server\r", LogIn("unset"));
        Assert.Equal("Unable to get Endpoints from server", LogIn("nologon"));
        Assert.Equal(TimeSpan.FromMinutes(1), environment.GetQueryServerTimeout());
    }

    // Two booths' order servers of one type, both built from the type's defaults, keep their own settings: an order to
    // the first, which is down and has no backup, does not go on to the second's backup.
    [Fact]
    public void An_order_to_a_booths_order_server_does_not_go_to_another_booths_backup()
    {
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        using var peers = new Peers();
        var backup = new TcpListener(IPAddress.Loopback, 0);
        backup.Start();
        peers.Add(backup.Stop);
        var environment = new EnvironmentConfigDTO
        {
            ProtocolChannel = new() { TradingDay.Channel("ProtoBufChannel"), TradingDay.Channel("OEChannel", "<EncodingName>ASCII</EncodingName><ProtocolMetaFileName>OEProtocolMetaData.xml</ProtocolMetaFileName>") },
            Endpoints = new()
            {
                new() { Name = "Logon", Type = "Logon", QueryIP = Address(FreePort()) },
                new() { Name = "B1VT", Type = "OrderExec", QueryIP = Address(FreePort()) },
                new() { Name = "B2VT", Type = "OrderExec", QueryIP = Address(FreePort()) },
                new() { Name = "B2VT", Type = "OrderExec", QueryIP = Address(((IPEndPoint)backup.LocalEndpoint).Port), QueyTimeoutStr = "00:00:01", precedence = 1 }
            }
        };
        TradingDay.ConnectConfigServer(peers, peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, request => new ResponseDTO
        {
            QueryKey = request.QueryKey, Status = Status.Success,
            Data = new Communication.DTOs.Data { EventType = EventType.CompleteData, EventData = DataItem.Create(new List<EnvironmentConfigDTO> { environment }) }
        }));
        var manager = new EnvironmentManager();
        Assert.Equal("", manager.GetEnvironmentAndLoadLogon(new LogonRequestDTO { QueryKey = Guid.NewGuid().ToString() }));
        manager.LoadAllEndPoints();
        peers.Add(() => Array.ForEach(new[] { "Logon", "B1VT", "B2VT" }, EndPointManager.Instance.RemoveEndPoint));

        EndPointManager.Instance.GetEndPoint("B1VT").Send(new { MsgType = 10008, BoothID = "B1" }.ToExpando());

        Assert.False(backup.Pending());
    }

    // A logon server's backup (same type, next precedence) is used only after it: the login goes to the primary.
    [Fact]
    public void The_login_goes_to_the_primary_logon_server_and_not_to_its_backup()
    {
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        using var peers = new Peers();
        var reached = new ConcurrentQueue<string>();
        foreach (var server in new[] { "primary", "backup" })
            logonServers.Add(peers.Serve<LogonRequestDTO, LogonResponseDTO>(ProtoBufChannel.Instance, request =>
            {
                reached.Enqueue(server);
                return new LogonResponseDTO { QueryKey = request.QueryKey, Status = Status.OK };
            }));
        TradingDay.ConnectConfigServer(peers, peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, Answer));
        var logon = new LogonRequestDTO { QueryKey = Guid.NewGuid().ToString(), UserName = "backedup" };

        Assert.Equal("", new EnvironmentManager().GetEnvironmentAndLoadLogon(logon));
        Assert.Equal(Status.OK, ((LogonResponseDTO)Helper.SendDatatoServiceProvider("Logon", logon)).Status);
        Assert.Equal(new[] { "primary" }, reached);
        peers.Add(() => EndPointManager.Instance.RemoveEndPoint("Logon"));
    }
}
