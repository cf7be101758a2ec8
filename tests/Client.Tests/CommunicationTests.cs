/*
 * Tests each client endpoint type against a server-side endpoint that Peers starts on a free
 * loopback port. The cases covered are a plain query with timeout and backup failover, a
 * request-pull endpoint built by hand or through the managers, a subscriber that delivers a
 * snapshot and then streamed updates, a batch endpoint, and the XML round trip of a channel
 * configuration. Every endpoint a test starts is queued on the class's Peers, which disposes them
 * in reverse order when xUnit disposes the test instance, the servers last. Subscriber and
 * ConfigEndPoint fill the configuration fields the tests share. ConfigReply and PositionsReply
 * shape what the fake servers send back.
 */
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Reactive.Linq;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using Client.Communication.ProtocolChannel;
using static Client.Tests.Peers;

namespace Client.Tests;

// The endpoints the jobs rest on, each against a peer on 127.0.0.1; where 001 has the server side, it is the peer.
[Collection("NetMQ")]
public partial class CommunicationTests : IDisposable
{
    /// <summary>
    /// Assembly-qualified name of RequestPullEndPoint with string keys, LogonRequestDTO requests
    /// and LogonResponseDTO responses. The logon test passes it as EndPointTypeName, so it must
    /// keep naming that generic with these three type arguments or the managers cannot build the
    /// endpoint.
    /// </summary>
    private const string LogonTypeName = "Client.Communication.EndPoints.RequestPullEndPoint`3[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Client.Communication.DTOs.LogonRequestDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.LogonResponseDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null]]";
    /// <summary>
    /// How long a test waits for a pulled or streamed message before it fails; the chart batch
    /// endpoints also use it as their query timeout.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Owns every server and endpoint a test starts; its Dispose runs their cleanup in reverse
    /// order, with the servers last.
    /// </summary>
    private readonly Peers peers = new();

    /// <summary>
    /// xUnit creates a fresh instance for each test and disposes it afterwards, so one test's
    /// sockets are gone before the next test of the NetMQ collection starts.
    /// </summary>
    public void Dispose() => peers.Dispose();

    /// <summary>
    /// Completes a subscriber configuration with the peer's query and stream addresses, a 2-second
    /// query timeout and a 1-second heartbeat, then runs the endpoint and queues its Dispose on
    /// owner, or on this test's Peers when owner is null.
    /// </summary>
    private SubscriberEndPoint<string, TRequest, TResponse, TReply, long> Subscriber<TRequest, TResponse, TReply>(
        StreamableQueryEndPointConfiguration<string, TRequest, TResponse, TReply, long> configuration, IProtocolChannel channel, (string query, string stream) peer, Peers owner = null)
    {
        configuration.QueryEndPoint = peer.query;
        configuration.StreamEndpoint = peer.stream;
        configuration.Name = "sub" + peer.query;
        configuration.ProtocolChannel = channel;
        configuration.QueyTimeout = TimeSpan.FromSeconds(2);
        configuration.HeartbeatInterval = TimeSpan.FromSeconds(1);
        var client = new SubscriberEndPoint<string, TRequest, TResponse, TReply, long>(configuration);
        // Run comes before the Dispose is queued, so an endpoint whose Run throws is never queued.
        client.Run();
        (owner ?? peers).Add(client.Dispose);
        return client;
    }

    /// <summary>
    /// Fake config server answer: it echoes the request's QueryKey so the client can match the
    /// reply, and it sends one EnvironmentConfigDTO named after the user. For example, user
    /// "trader" gets "trader-env".
    /// </summary>
    private static ResponseDTO ConfigReply(LogonRequestDTO request) => new()
    {
        QueryKey = request.QueryKey,
        Status = Status.Success,
        Data = new Data { EventData = DataItem.Create(new List<EnvironmentConfigDTO> { new() { EnvironmentName = request.UserName + "-env" } }) }
    };

    /// <summary>
    /// A ProtoBuf config query endpoint with the given address and timeout; only the failover test
    /// sets a precedence, giving its backup 1.
    /// </summary>
    private static QueryEndPointConfiguration ConfigEndPoint(string address, double timeoutSeconds, int precedence = 0) => new()
    {
        QueryEndPoint = address, QueyTimeout = TimeSpan.FromSeconds(timeoutSeconds), precedence = precedence, ProtocolChannel = ProtoBufChannel.Instance
    };

    [Fact]
    public async Task Config_query_returns_the_environment_for_the_login()
    {
        // Serve starts a ProtoBuf server on a free port that answers with ConfigReply, and its
        // returned address becomes the endpoint's query address with a 5-second timeout.
        var config = new QueryEndPoint<string, LogonRequestDTO, ResponseDTO>(ConfigEndPoint(peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, ConfigReply), 5));
        config.Run();

        var reply = await config.Send(new LogonRequestDTO { QueryKey = "k1", UserName = "trader" });

        Assert.Equal("k1", reply.QueryKey);
        // EventData.Value holds the list the server packed with DataItem.Create; its first entry
        // carries the name built from the user.
        Assert.Equal("trader-env", ((IList<EnvironmentConfigDTO>)reply.Data.EventData.Value)[0].EnvironmentName);
    }

    [Fact]
    public async Task Config_query_times_out_to_null_then_moves_to_the_backup_when_the_primary_is_down()
    {
        // A port that was free a moment ago and has nothing listening, so the first Send has no
        // server to answer it.
        var dead = Address(FreePort());
        // A 0.3-second timeout keeps the failed attempt short.
        var configuration = ConfigEndPoint(dead, 0.3);
        // Run is never called on this endpoint, yet the test expects Send alone to reach a server.
        var config = new QueryEndPoint<string, LogonRequestDTO, ResponseDTO>(configuration);
        var request = new LogonRequestDTO { QueryKey = "k2", UserName = "trader" };

        // With no backups configured, the timed-out query yields null rather than throwing.
        Assert.Null(await config.Send(request));

        var backup = peers.Serve<LogonRequestDTO, ResponseDTO>(ProtoBufChannel.Instance, ConfigReply);
        // The backup is added to the same configuration object the endpoint holds, after the first
        // failure.
        configuration.backUpEndpoints.Add(ConfigEndPoint(backup, 5, precedence: 1));

        Assert.Equal("k2", (await config.Send(request)).QueryKey);
        // The switch is expected to show up as the endpoint rewriting QueryEndPoint in its
        // configuration to the backup's address.
        Assert.Equal(backup, configuration.QueryEndPoint);
    }

    [Fact]
    public async Task Logon_endpoint_built_by_the_managers_answers_the_request()
    {
        // Answers OK with a token built from the user name; for example, user "u1" gets "jwt-u1".
        var logonServer = peers.Serve<LogonRequestDTO, LogonResponseDTO>(ProtoBufChannel.Instance,
            request => new LogonResponseDTO { QueryKey = request.QueryKey, Status = Status.OK, JWTToken = "jwt-" + request.UserName });
        // Registers the ProtoBuf channel under the name that the endpoint configuration below
        // refers to through ProtocolChannelName.
        ProtocolChannelManager.Instance.Initialize(new ProtocolChannelConfiguration { ProtocolTypeName = "Client.Communication.ProtocolChannel.ProtoBufChannel", Name = "ProtoBufChannel" });
        // The manager gets only strings: a type name, timeouts as "hh:mm:ss" and Dynamic LINQ key
        // selectors over "it". It builds the endpoint from these.
        EndPointManager.Instance.Initialize(new RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>
        {
            EndPointTypeName = LogonTypeName, Name = "Logon", QueryEndPoint = logonServer, QueyTimeoutStr = "00:00:05", ProtocolChannelName = "ProtoBufChannel",
            HeartbeatIntervalStr = "00:00:20", HeartbeatTimeoutStr = "00:00:40", RequestsKeySelectorStr = "it.QueryKey", ResponcesKeySelectorStr = "it.QueryKey"
        });
        // The manager keeps the endpoint by name beyond this test, so its removal is queued on
        // Peers, which runs it before the servers stop.
        peers.Add(() => EndPointManager.Instance.RemoveEndPoint("Logon"));
        // The manager hands the endpoint back untyped, and the cast expects the
        // RequestPullEndPoint named by LogonTypeName.
        var logon = (IRequestPullEndPoint<LogonRequestDTO, LogonResponseDTO>)EndPointManager.Instance.GetEndPoint("Logon");

        var reply = await logon.Send(new LogonRequestDTO { QueryKey = "q1", UserName = "u1", RequestType = "SoftLogin" });

        Assert.Equal(Status.OK, reply.Status);
        Assert.Equal("jwt-u1", reply.JWTToken);
    }

    [Fact]
    public async Task Logon_reply_with_another_key_goes_to_pull_and_the_request_times_out()
    {
        // The server always replies with a key that no request used, so no pending Send can match
        // the reply.
        var logonServer = peers.Serve<LogonRequestDTO, LogonResponseDTO>(ProtoBufChannel.Instance,
            request => new LogonResponseDTO { QueryKey = "someone-else", Reason = "kicked" });
        // Both key selectors read QueryKey, and the 0.5-second timeout makes the unmatched Send
        // give up quickly.
        var logon = new RequestPullEndPoint<string, LogonRequestDTO, LogonResponseDTO>(new RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>
        {
            QueryEndPoint = logonServer, QueyTimeout = TimeSpan.FromSeconds(0.5), ProtocolChannel = ProtoBufChannel.Instance,
            HeartbeatInterval = TimeSpan.FromSeconds(1), HeartbeatTimeout = TimeSpan.FromSeconds(3), RequestsKeySelectorStr = "it.QueryKey", ResponcesKeySelectorStr = "it.QueryKey"
        });
        logon.Run();
        peers.Add(logon.Dispose);
        // Pulled messages arrive on another thread; BlockingCollection lets the test wait for one
        // with a timeout.
        var pulled = new BlockingCollection<LogonResponseDTO>();
        // Subscribing before Send gives the unmatched reply a listener when it arrives during
        // Send.
        using var _ = logon.Pull().Subscribe(pulled.Add);

        // The reply's key "someone-else" matches no pending request, so Send times out to null.
        Assert.Null(await logon.Send(new LogonRequestDTO { QueryKey = "q2" }));
        // The same reply is expected on Pull instead.
        Assert.True(pulled.TryTake(out var unsolicited, Wait));
        Assert.Equal("kicked", unsolicited.Reason);
    }

    // The order channel's settings, saved and loaded again as the configuration's XML, keep their encoding.
    [Fact]
    public void An_order_channel_configuration_saved_and_loaded_again_keeps_its_encoding()
    {
        // The serializer is declared for the base ProtocolChannelConfiguration; passing the
        // derived type as an extra type lets it write and read OEChannelConfiguration, which it
        // marks with xsi:type.
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ProtocolChannelConfiguration), new[] { typeof(OEChannelConfiguration) });
        var saved = new StringWriter();
        serializer.Serialize(saved, new OEChannelConfiguration { ProtocolTypeName = "Client.Communication.ProtocolChannel.OEChannel", Name = "OEChannel", EncodingName = "ASCII" });

        // Deserializing through the base serializer yields the derived type again, so the cast
        // holds.
        var loaded = (OEChannelConfiguration)serializer.Deserialize(new StringReader(saved.ToString()));

        // Encoding is expected to be derived from EncodingName after loading; for example, "ASCII"
        // gives Encoding.ASCII.
        Assert.Equal(("ASCII", System.Text.Encoding.ASCII), (loaded.EncodingName, loaded.Encoding));
    }

    /// <summary>
    /// Builds a streamed position message: QueryKey routes it to its request, SeekInfo is what the
    /// seek selector reads, and EventType distinguishes a snapshot from an update. The data is one
    /// PositionDTO with the given ID.
    /// </summary>
    private static ResponseDTO PositionsReply(string queryKey, long seek, EventType eventType, string id) => new()
    {
        QueryKey = queryKey, SeekInfo = seek, Status = Status.Success,
        Data = new Data { EventType = eventType, EventData = DataItem.Create(new List<PositionDTO> { new() { ID = id, Symbol = "AAPL" } }) }
    };

    /// <summary>
    /// Starts a stream server with a Handler and a subscriber on it. By default the handler answers
    /// with a CurrentState snapshot of position "p1" at seek 1 under the request's key. Both are
    /// returned so a test can publish updates through the handler.
    /// </summary>
    private (SubscriberEndPoint<string, QueryRequestDTO, Data, ResponseDTO, long>, Handler<QueryRequestDTO, ResponseDTO>) PositionsEndPoint(Func<QueryRequestDTO, ResponseDTO> answer = null)
    {
        var handler = new Handler<QueryRequestDTO, ResponseDTO>(answer ?? (request => PositionsReply(request.QueryKey, 1, EventType.CurrentState, "p1")));
        var client = Subscriber(PositionsConfiguration(), ProtoBufChannel.Instance, peers.ServeStream(ProtoBufChannel.Instance, handler));
        return (client, handler);
    }

    /// <summary>
    /// Dynamic LINQ selectors over the DTOs. Request and reply keys come from QueryKey, the seek
    /// from SeekInfo, the delivered value from Data, and the request type from RequestType.
    /// </summary>
    private static StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Data, ResponseDTO, long> PositionsConfiguration() => new()
    {
        RequestsKeySelectorStr = "it.QueryKey", ReplyKeySelectorStr = "it.QueryKey", ReplySeekInfoSelectorStr = "it.SeekInfo",
        ReplyResponseSelectorStr = "it.Data", RequestsTypeSelectorStr = "it.RequestType"
    };

    /// <summary>
    /// ID of the first position in a reply's data; an empty list throws.
    /// </summary>
    private static string FirstPosition(Data data) => ((IList<PositionDTO>)data.EventData.Value)[0].ID;

    [Fact]
    public void Position_subscription_delivers_the_snapshot_then_published_updates()
    {
        var (positions, server) = PositionsEndPoint();
        var received = new BlockingCollection<Data>();

        // This test subscribes with RequestType 2 and keeps listening, while the one-shot tests
        // use 1 and await a single result.
        using var _ = positions.Send(new QueryRequestDTO { QueryKey = "u_b_Positions", RequestType = 2 }).Subscribe(received.Add);

        Assert.True(received.TryTake(out var snapshot, Wait));
        Assert.Equal((EventType.CurrentState, "p1"), (snapshot.EventType, FirstPosition(snapshot)));
        // The subscription may reach the publisher after the snapshot, and a reconnect brings a fresh snapshot,
        // so the update is repeated until it arrives.
        Data update = null;
        // Up to 50 tries, each waiting up to 100 ms, about 5 seconds in all. The loop stops once
        // an Updated message is taken, and a repeated snapshot taken in between is overwritten by
        // the next try.
        for (var tries = 0; tries < 50 && update?.EventType != EventType.Updated; tries++)
        {
            // Raises the handler's OnUpdate as EventType.Updated under the subscription's key.
            server.Publish(PositionsReply("u_b_Positions", 2, EventType.Updated, "p2"), "u_b_Positions");
            received.TryTake(out update, 100);
        }
        // If no update arrived, update is null or a snapshot and this assertion fails.
        Assert.Equal("p2", FirstPosition(update));
    }

    [Fact]
    public void A_disposed_position_endpoint_stops_calling_its_query_server()
    {
        // A separate Peers lets the test stop the server and the endpoint partway through, not at
        // class disposal.
        var owner = new Peers();
        var peer = owner.ServeStream(ProtoBufChannel.Instance, new Handler<QueryRequestDTO, ResponseDTO>(request => PositionsReply(request.QueryKey, 1, EventType.CurrentState, "p1")));
        Subscriber(PositionsConfiguration(), ProtoBufChannel.Instance, peer, owner);
        // Gives the endpoint time to connect and exchange heartbeats before everything is torn
        // down.
        Thread.Sleep(500);
        // Disposes the endpoint first and then, after the Peers pause, its server.
        owner.Dispose();

        // Nothing may dial the query port once the endpoint and its server are gone.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, new Uri(peer.query).Port);
        // The port can stay busy briefly after the server closes, so binding is retried for up to
        // five seconds.
        Eventually(() => { try { listener.Start(); return true; } catch (System.Net.Sockets.SocketException) { return false; } });
        // A connection within one second would mean a reconnect attempt outlived disposal.
        try { Assert.False(listener.AcceptTcpClientAsync().Wait(1000)); }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task Order_one_shot_query_returns_the_reply_data()
    {
        // The default answer returns "p1" whatever key is asked, so the positions server also
        // serves this order query.
        var (orders, _) = PositionsEndPoint();

        // With RequestType 1 the test awaits a single result, which is the Data that the response
        // selector took from the reply.
        var data = await orders.Send(new QueryRequestDTO { QueryKey = "u_b_Orders", RequestType = 1 });

        Assert.Equal("p1", FirstPosition(data));
    }

    [Fact]
    public async Task Static_data_json_query_returns_the_rows_of_its_cache_and_null_when_unanswered()
    {
        // The selectors below name ExpandoObject, which Dynamic LINQ parses only when the custom
        // type provider lists it. ParsingConfig.Default is global, so the setting reaches every
        // endpoint in the process.
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        // JSON server that replies only for the "Side" cache; for any other cache it returns null,
        // which the test treats as unanswered.
        var server = peers.Serve<ExpandoObject, ExpandoObject>(JsonChannel.Instance, request =>
        {
            dynamic query = request;
            if (query.Cache != "Side") return null;
            dynamic reply = new ExpandoObject();
            reply.QueryKey = query.QueryKey;
            // SeekInfo 1 and EventType 0 travel as JSON numbers, and the test expects EventType
            // back as the long 0L.
            reply.SeekInfo = 1;
            reply.Data = new { EventType = 0, EventData = new[] { new { ID = "1", Value = "1", Name = "Buy" } } };
            return reply;
        });
        // Each selector goes through object(it) because the messages are ExpandoObjects whose
        // members exist only at run time. The stream address is a free port with no server, so
        // only the query path is exercised.
        var staticData = Subscriber(new StreamableQueryEndPointConfiguration<string, ExpandoObject, ExpandoObject, ExpandoObject, long>
        {
            RequestsKeySelectorStr = "string(object(it).QueryKey)", ReplyKeySelectorStr = "string(object(it).QueryKey)", ReplySeekInfoSelectorStr = "long(object(it).SeekInfo)",
            ReplyResponseSelectorStr = "ExpandoObject(object(it).Data)", RequestsTypeSelectorStr = "int(object(it).RequestType)"
        }, JsonChannel.Instance, (server, Address(FreePort())));
        dynamic side = new ExpandoObject();
        side.QueryKey = "t_B1_Side";
        side.Cache = "Side";
        side.RequestType = 1;

        // The result is the reply's Data, selected as an ExpandoObject and read here dynamically.
        dynamic data = await staticData.Send((ExpandoObject)side);

        Assert.Equal(0L, data.EventType);
        Assert.Equal("Buy", data.EventData[0].Name);
        side.Cache = "Unknown";
        // An unknown cache gets no reply, and Send yields null after the 2-second query timeout
        // that Subscriber sets.
        Assert.Null(await staticData.Send((ExpandoObject)side));
    }

    // The chart server: one tick, then the reply that ends the batch, both sent at once.
    private static Handler<Dictionary<uint, string>, ExpandoObject> ChartServer()
    {
        // Set here as well because a chart test may run before any other test has set the type
        // provider.
        ParsingConfig.Default.CustomTypeProvider = new ExpandoTypeProvider();
        // Declared before it is assigned so that the lambda can call Push on the very handler it
        // belongs to.
        Handler<Dictionary<uint, string>, ExpandoObject> handler = null;
        handler = new(request =>
        {
            // Push sends a tick with CustomStatus 0 to the same requester before the reply, keyed
            // by the request's field 1.
            handler.Push(ProviderServers.Fields(("QueryKey", request[1]), ("CustomStatus", 0L)));
            // CustomStatus 1 satisfies the batch-end predicate, so this reply closes the batch.
            return ProviderServers.Fields(("QueryKey", request[1]), ("CustomStatus", 1L));
        });
        return handler;
    }

    /// <summary>
    /// Batch configuration over FlexBuffer. The request key is the first dictionary value, and the
    /// server echoes field 1 as QueryKey, so a request whose only field 1 is "X;1D" gets messages
    /// keyed "X;1D". A message ends the batch when CustomStatus is 1.
    /// </summary>
    private static RequestBatchResponseEndPointConfiguration<string, Dictionary<uint, string>, ExpandoObject> ChartBatch(string address, int precedence = 0) => new()
    {
        QueryEndPoint = address, precedence = precedence, QueyTimeout = Wait, ProtocolChannel = FlexBufferChannel.Instance, HeartbeatInterval = TimeSpan.FromSeconds(10),
        HeartbeatTimeout = TimeSpan.FromSeconds(20), BatchEndPredicateStr = "long(object(it).CustomStatus) == 1", RequestsKeySelectorStr = "string(it.First().Value)",
        ReplyKeySelectorStr = "string(object(it).QueryKey)"
    };

    [Fact]
    public void Chart_batch_keeps_the_ticks_the_server_sends_before_the_caller_subscribes()
    {
        var tss = new RequestBatchResponseEndPoint<string, Dictionary<uint, string>, ExpandoObject>(ChartBatch(peers.Serve(FlexBufferChannel.Instance, ChartServer())));
        tss.Run();
        peers.Add(tss.Dispose);

        // The server pushes its tick while handling the request, before the caller has subscribed
        // to the returned observable.
        var replies = tss.Send(new Dictionary<uint, string> { { 1, "IBM;1D" } });
        // The pause makes sure the tick has arrived before anyone subscribes, which is the case
        // under test.
        Thread.Sleep(500);

        // ToList gathers the batch until it completes, and Timeout fails the test if that takes
        // more than 5 seconds. Single expects exactly one message, the kept tick.
        Assert.Single(replies.ToList().Timeout(Wait).Wait());
    }

    [Fact]
    public void Chart_batch_moves_to_the_backup_when_its_server_goes_down()
    {
        // One handler serves both servers, so the backup answers exactly as the primary did.
        var handler = ChartServer();
        // The primary gets its own Peers so it can be stopped partway through the test.
        var primary = new Peers();
        var configuration = ChartBatch(primary.Serve(FlexBufferChannel.Instance, handler));
        var backup = peers.Serve(FlexBufferChannel.Instance, handler);
        configuration.backUpEndpoints.Add(ChartBatch(backup, 1));
        var tss = new RequestBatchResponseEndPoint<string, Dictionary<uint, string>, ExpandoObject>(configuration);
        tss.Run();
        peers.Add(tss.Dispose);
        // Lets the endpoint connect to the primary before the primary goes down.
        Thread.Sleep(500);

        primary.Dispose();

        // The switch is expected to show up as QueryEndPoint rewritten to the backup's address,
        // within 15 seconds.
        Eventually(() => configuration.QueryEndPoint == backup, 15);
        Assert.Single(tss.Send(new Dictionary<uint, string> { { 1, "IBM;1D" } }).ToList().Timeout(Wait).Wait());
    }

    [Fact]
    public void Market_data_snapshot_arrives_as_flexbuffer_fields_for_the_l1_provider()
    {
        // Market-data server: it returns the first request value with "|" appended as Symbol,
        // which the reply key selector matches against the request key.
        var handler = new Handler<Dictionary<uint, string>, ExpandoObject>(request =>
        {
            dynamic quote = new ExpandoObject();
            quote.Symbol = request.First().Value + "|";
            quote.Bid = 1.5;
            quote.Ask = 1.75;
            quote.BidSize = 300;
            return quote;
        });
        // The request key is the first value plus "|" and the reply key is Symbol, so the two
        // agree. The seek is the constant 1 and the whole message is delivered. The first field
        // tag maps 0 to 1, 1 to 2, 3 to 4 and anything else to 0; this request uses tag 1, giving
        // type 2.
        var mkt = Subscriber(new StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, ExpandoObject, ExpandoObject, long>
        {
            RequestsKeySelectorStr = "string(it.First().Value) + \"|\"", ReplyKeySelectorStr = "string(object(it).Symbol)", ReplySeekInfoSelectorStr = "1",
            ReplyResponseSelectorStr = "it", RequestsTypeSelectorStr = "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0"
        }, FlexBufferChannel.Instance, peers.ServeStream(FlexBufferChannel.Instance, handler));
        var received = new BlockingCollection<ExpandoObject>();

        using var _ = mkt.Send(new Dictionary<uint, string> { { 1, "AAPL" } }).Subscribe(received.Add);

        Assert.True(received.TryTake(out var quote, Wait));
        var fields = (IDictionary<string, object>)quote;
        // The integer BidSize comes back from FlexBuffer as a long, so 300 is compared as 300L.
        Assert.Equal(("AAPL|", 1.5, 1.75, 300L), ((string)fields["Symbol"], (double)fields["Bid"], (double)fields["Ask"], (long)fields["BidSize"]));
    }
}
