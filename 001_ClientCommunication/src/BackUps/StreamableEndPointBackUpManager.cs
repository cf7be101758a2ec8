/*
 * Fails a streaming endpoint over to the next backup configuration; the endpoint is made of a
 * subscriber socket and a snapshot socket. The base class monitors only the subscriber socket and
 * reports state through a subject supplied by the caller. Timer-driven switching therefore happens
 * only when that subject is a BehaviorSubject. ChangeActiveEndPoint disconnects both sockets and
 * copies the chosen stream and query addresses into the active configuration. It then reapplies
 * watermark and heartbeat options to the subscriber and connects the snapshot socket before the
 * subscriber.
 */
using System;
using System.Linq;
using Client.Communication.Configurations;
using NLog;
using NetMQ;
using SubjectBase = System.Reactive.Subjects.SubjectBase<Client.Communication.EndPointState>;

namespace Client.Communication.BackUps;

public class StreamableEndPointBackUpManager<TKey, TRequest, TResponse, TReply, TSeekInfo> : EndPointBackUpManager
{
    private readonly StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> _activeEndPoint;
    private readonly StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> _defaultEndPoint;
    private readonly NetMQSocket _subscriberSocket;
    private readonly NetMQSocket _snapShotSocket;
    private readonly NetMQPoller _poller;
    /// <summary>
    /// Supplied by the caller and passed to the base class unchanged, so the caller also observes
    /// the connection state.
    /// </summary>
    private readonly SubjectBase _subject;

    protected override string ActiveEndPointName { get; set; }

    protected override string ActiveEndPoint { get; set; }

    private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

    public StreamableEndPointBackUpManager(NetMQSocket subscriberSocket, NetMQSocket snapShotSocket,
        NetMQPoller poller,
        StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> activeEndPoint, StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> defaultEndPoint, SubjectBase subject)
    {
        _subscriberSocket = subscriberSocket;
        _snapShotSocket = snapShotSocket;
        _poller = poller;
        _subject = subject;
        _defaultEndPoint = defaultEndPoint;
        _activeEndPoint = activeEndPoint;
        _logger.Info("{Class} : StreamableEndPointBackUpManager created for [{ActiveEndpoint}]", nameof(StreamableEndPointBackUpManager<TKey, TRequest, TResponse, TReply, TSeekInfo>), activeEndPoint.QueryEndPoint);
    }

    public void Start()
    {
        // The stream address is used because the monitor watches the subscriber socket, not the
        // snapshot socket.
        ActiveEndPoint = _activeEndPoint.StreamEndpoint;
        ActiveEndPointName = _activeEndPoint.Name;
        StartWorking(_subscriberSocket, _poller, _subject);
        _logger.Info("{Class} : {Method} StreamableEndPointBackUpManager created for [{ActiveEndpoint}]", nameof(StreamableEndPointBackUpManager<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Start), _activeEndPoint.QueryEndPoint);
    }

    protected override void ChangeActiveEndPoint()
    {
        try
        {
            // Each disconnect has its own try, so a failed snapshot disconnect does not
            // prevent the subscriber disconnect.
            _snapShotSocket.Disconnect(_activeEndPoint.QueryEndPoint);
        }
        catch (Exception)
        {
        }

        try
        {
            _subscriberSocket.Disconnect(_activeEndPoint.StreamEndpoint);
        }
        catch (Exception)
        {
        }

        try
        {
            // Example: precedence 0 with backups at 1 and 2 moves to 1, then 2, then the default.
            // If nothing matches and the default is null, neither socket reconnects.
            if ((_activeEndPoint.backUpEndpoints.FirstOrDefault(x => x.precedence == _activeEndPoint.precedence + 1) ?? _defaultEndPoint) is StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> endpoint)
            {
                _activeEndPoint.precedence = endpoint.precedence;
                // Both addresses are copied so the stream and snapshot sockets move to the same
                // configuration together.
                _activeEndPoint.StreamEndpoint = endpoint.StreamEndpoint;
                _activeEndPoint.QueryEndPoint = endpoint.QueryEndPoint;
                ActiveEndPoint = _activeEndPoint.StreamEndpoint;
                ActiveEndPointName = _activeEndPoint.Name;
                // Watermark and heartbeat options are set before the Connect calls below so the
                // new connections use them.
                _subscriberSocket.Options.ReceiveHighWatermark = endpoint.ZmqHighWatermark;
                _subscriberSocket.Options.SendHighWatermark = endpoint.ZmqHighWatermark;
                _subscriberSocket.Options.HeartbeatInterval = endpoint.HeartbeatInterval;
                // Timeout is derived as three heartbeat intervals: a 2 s interval gives a 6 s
                // timeout.
                _subscriberSocket.Options.HeartbeatTimeout = TimeSpan.FromMilliseconds(endpoint.HeartbeatInterval.TotalMilliseconds * 3);
                _snapShotSocket.Connect(_activeEndPoint.QueryEndPoint);
                _subscriberSocket.Connect(_activeEndPoint.StreamEndpoint);
            }
        }
        catch (Exception)
        {
        }
    }
}
