using System.Dynamic;
using System.Linq.Dynamic.Core.CustomTypeProviders;
using System.Net;
using System.Net.Sockets;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;
using NetMQ;

namespace Client.Tests;

// Releases the NetMQ context once every test of the collection has run, so the test host can exit.
public sealed class NetMQCleanup : IDisposable
{
    public void Dispose() => NetMQConfig.Cleanup(false);
}

// The tests that open NetMQ sockets run one class at a time and share one cleanup.
[CollectionDefinition("NetMQ")]
public class NetMQCollection : ICollectionFixture<NetMQCleanup>
{
}

// As the Bootstrapper sets it, so the JSON selectors may name ExpandoObject.
public sealed class ExpandoTypeProvider() : DefaultDynamicLinqCustomTypeProvider(true)
{
    public override HashSet<Type> GetCustomTypes() => new() { typeof(ExpandoObject) };
}

// Answers each request with a reply computed from it. Push sends one more message to the requester (only from
// within the answer, on the server's thread); Publish streams an update under a key.
public sealed class Handler<TRequest, TResponse>(Func<TRequest, TResponse> answer) : IPublishRequestHanlder<TRequest, TResponse>
{
    private byte[] identity;

    public event delOnUpdate<TResponse> OnUpdate;

    public QueryServiceEndPoint<string, TRequest, TResponse> Server { get; set; }

    public void Publish(TResponse update, string key) => OnUpdate?.Invoke(update, key, EventType.Updated);

    public void Push(TResponse message) => Server.SendMessageToClient(message, identity);

    public TResponse ProcessMessage(TRequest request, byte[] identity)
    {
        this.identity = identity;
        return answer(request);
    }
}

// Servers on 127.0.0.1 played by 001's own server-side endpoints; everything added is disposed in reverse order, the servers last.
public sealed class Peers : IDisposable
{
    private readonly List<Action> cleanup = new(), servers = new();

    public void Add(Action dispose) => cleanup.Add(dispose);

    // Polls until the condition holds or the time is up, then asserts it.
    public static void Eventually(Func<bool> condition, int seconds = 5)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(seconds)) Thread.Sleep(20);
        Assert.True(condition());
    }

    // The servers stop last, once their clients have had a moment to go: a NetMQ router that closes while a client's
    // handshake is under way leaves a heartbeat timer behind, which later crashes its I/O thread.
    public void Dispose()
    {
        Enumerable.Reverse(cleanup).ToList().ForEach(dispose => dispose());
        if (cleanup.Count > 0 && servers.Count > 0) Thread.Sleep(200);
        Enumerable.Reverse(servers).ToList().ForEach(dispose => dispose());
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string Address(int port) => $"tcp://127.0.0.1:{port}";

    // Builds the endpoint as EndPointManager builds it from the config, and removes it again before its server stops.
    public void Initialize(EndPointConfiguration configuration)
    {
        EndPointManager.Instance.Initialize(configuration);
        Add(() => EndPointManager.Instance.RemoveEndPoint(configuration.Name));
    }

    // A subscriber endpoint as the config templates describe it; the selectors are the request key, the reply key (null
    // keeps the template's), the seek info, the response and the request type.
    public static StreamableQueryEndPointConfiguration<string, TRequest, TResponse, TReply, long> Stream<TRequest, TResponse, TReply>(
        string name, string channel, (string query, string stream) peer, string[] selectors)
    {
        var configuration = new StreamableQueryEndPointConfiguration<string, TRequest, TResponse, TReply, long>
        {
            EndPointType = typeof(SubscriberEndPoint<string, TRequest, TResponse, TReply, long>), Name = name, QueryEndPoint = peer.query, StreamEndpoint = peer.stream,
            ProtocolChannelName = channel, QueyTimeout = TimeSpan.FromSeconds(2), HeartbeatInterval = TimeSpan.FromSeconds(1),
            RequestsKeySelectorStr = selectors[0], ReplySeekInfoSelectorStr = selectors[2], ReplyResponseSelectorStr = selectors[3], RequestsTypeSelectorStr = selectors[4]
        };
        if (selectors[1] != null) configuration.ReplyKeySelectorStr = selectors[1];
        return configuration;
    }

    public string Serve<TRequest, TResponse>(IProtocolChannel channel, Func<TRequest, TResponse> answer) => Serve(channel, new Handler<TRequest, TResponse>(answer));

    public string Serve<TRequest, TResponse>(IProtocolChannel channel, Handler<TRequest, TResponse> handler)
    {
        var port = FreePort();
        var server = new QueryServiceEndPoint<string, TRequest, TResponse>(
            new QueryEndPointConfiguration<string, TRequest, TResponse> { QueryEndpoint = Address(port), Name = $"peer{port}", ProtocolChannel = channel },
            handler, new NetMqClientDisconnectEventWrapper());
        handler.Server = server;
        servers.Add(server.Dispose);
        return Address(port);
    }

    public (string query, string stream) ServeStream<TRequest, TResponse>(IProtocolChannel channel, Handler<TRequest, TResponse> handler)
    {
        int queryPort = FreePort(), streamPort = FreePort();
        var server = new StreamableQueryServiceEndPoint<string, TRequest, TResponse>(
            new QueryEndPointConfiguration<string, TRequest, TResponse>
            {
                QueryEndpoint = Address(queryPort), SubscriptionEndpoint = Address(streamPort), Name = $"peer{queryPort}",
                ProtocolChannel = channel, HeartbeatInterval = TimeSpan.FromSeconds(1)
            }, handler, null);
        handler.Server = server;
        servers.Add(server.Dispose);
        return (Address(queryPort), Address(streamPort));
    }
}
