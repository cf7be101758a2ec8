/*
 * Moves a single request socket through an ordered list of backup configurations, falling back to
 * a default configuration when the list runs out. Start records the current address and name, then
 * hands the socket and poller to the base class with a BehaviorSubject seeded as Connected, so
 * timer ticks can read the live state. On a switch, ChangeActiveEndPoint disconnects, chooses the
 * next configuration and reconnects with that configuration's heartbeat settings.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Client.Communication.Configurations;
using NLog;
using NetMQ;

namespace Client.Communication.BackUps;

public class RequestBatchResponseEndPointBackUpManager<TKey, TRequest, TResponse> : EndPointBackUpManager
{
    /// <summary>
    /// The caller's configuration object itself; a switch overwrites its precedence and
    /// QueryEndPoint, so every holder of it sees the new target.
    /// </summary>
    private readonly RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> _activeEndPoint;
    private readonly RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> _defaultEndPoint;
    private readonly NetMQSocket _socket;
    private readonly NetMQPoller _poller;

    protected override string ActiveEndPointName { get; set; }

    protected override string ActiveEndPoint { get; set; }

    private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

    public RequestBatchResponseEndPointBackUpManager(NetMQSocket socket, NetMQPoller poller, RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> activeEndPoint, RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> defaultEndPoint)
    {
        _socket = socket;
        _poller = poller;
        _defaultEndPoint = defaultEndPoint;
        _activeEndPoint = activeEndPoint;
        _logger.Info("{Class} : RequestBatchResponseEndPointBackUpManager created for [{ActiveEndPoint}]", nameof(RequestBatchResponseEndPointBackUpManager<TKey, TRequest, TResponse>), _activeEndPoint.QueryEndPoint);
    }

    public void Start()
    {
        ActiveEndPoint = _activeEndPoint.QueryEndPoint;
        ActiveEndPointName = _activeEndPoint.Name;
        // The subject lets the timer read the current state and drive failover. Run has already
        // connected the socket, so the state starts as Connected; a close then moves it on.
        StartWorking(_socket, _poller, new BehaviorSubject<EndPointState>(EndPointState.Connected));
        _logger.Info("{Class} : {Method} RequestBatchResponseEndPointBackUpManager created for [{ActiveEndPoint}]", nameof(RequestBatchResponseEndPointBackUpManager<TKey, TRequest, TResponse>), nameof(Start), _activeEndPoint.QueryEndPoint);
    }

    protected override void ChangeActiveEndPoint()
    {
        try
        {
            // Any exception is swallowed so a failed disconnect does not stop the reconnect below.
            _socket.Disconnect(_activeEndPoint.QueryEndPoint);
        }
        catch (Exception)
        {
        }

        try
        {
            // Example: active precedence 0 with backups at 1 and 2 picks 1, then 2 on the next
            // call; the third call finds no 3 and takes the default. If no backup matches and the
            // default is null, the type test fails and the socket stays disconnected.
            if ((_activeEndPoint.backUpEndpoints.FirstOrDefault(x => x.precedence == _activeEndPoint.precedence + 1) ?? _defaultEndPoint) is RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> endpoint)
            {
                // Written back so the next call searches from the new precedence.
                _activeEndPoint.precedence = endpoint.precedence;
                _activeEndPoint.QueryEndPoint = endpoint.QueryEndPoint;
                ActiveEndPoint = _activeEndPoint.QueryEndPoint;
                ActiveEndPointName = _activeEndPoint.Name;
                // Heartbeat options are set before Connect so the new connection uses the chosen
                // configuration's values.
                _socket.Options.HeartbeatInterval = endpoint.HeartbeatInterval;
                _socket.Options.HeartbeatTimeout = endpoint.HeartbeatTimeout;
                _socket.Connect(_activeEndPoint.QueryEndPoint);
            }
        }
        catch (Exception)
        {
        }
    }
}
