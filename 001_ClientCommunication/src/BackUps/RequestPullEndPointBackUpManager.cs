/*
 * Applies the same ordered-backup switch as the batch manager to a request/pull socket, but Start
 * passes no state subject. As a result, the base class logs connects and disconnects for this
 * socket but publishes no state for it. ChangeActiveEndPoint disconnects, takes the configuration
 * whose precedence is one above the current one, or else the default, and reconnects with its
 * heartbeat settings.
 */
using System;
using System.Linq;
using Client.Communication.Configurations;
using NLog;
using NetMQ;

namespace Client.Communication.BackUps;

/// <summary>
/// Watches a request/pull socket like the batch manager, but is given no state subject: the
/// endpoint itself moves to the backup when a reply is missed.
/// </summary>
public class RequestPullEndPointBackUpManager<TKey, TRequest, TResponse> : EndPointBackUpManager
{
    /// <summary>
    /// The caller's configuration object; a switch rewrites its precedence and QueryEndPoint in
    /// place.
    /// </summary>
    private readonly RequestPullEndPointConfiguration<TKey, TRequest, TResponse> _activeEndPoint;
    private readonly RequestPullEndPointConfiguration<TKey, TRequest, TResponse> _defaultEndPoint;
    private readonly NetMQSocket _socket;
    private readonly NetMQPoller _poller;

    protected override string ActiveEndPointName { get; set; }

    protected override string ActiveEndPoint { get; set; }

    private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

    public RequestPullEndPointBackUpManager(NetMQSocket socket, NetMQPoller poller, RequestPullEndPointConfiguration<TKey, TRequest, TResponse> activeEndPoint, RequestPullEndPointConfiguration<TKey, TRequest, TResponse> defaultEndPoint)
    {
        _socket = socket;
        _poller = poller;
        _defaultEndPoint = defaultEndPoint;
        _activeEndPoint = activeEndPoint;
        _logger.Info("{Class} : RequestPullEndPointBackUpManager created for [{ActiveEndpoint}]", nameof(RequestPullEndPointBackUpManager<TKey, TRequest, TResponse>), activeEndPoint.QueryEndPoint);
    }

    public void Start()
    {
        ActiveEndPoint = _activeEndPoint.QueryEndPoint;
        ActiveEndPointName = _activeEndPoint.Name;
        // The subject parameter is left at null, so the base class sends no state updates.
        StartWorking(_socket, _poller);
        _logger.Info("{Class} : {Method} RequestPullEndPointBackUpManager stared for [{ActiveEndpoint}]", nameof(RequestPullEndPointBackUpManager<TKey, TRequest, TResponse>), nameof(Start), _activeEndPoint.QueryEndPoint);
    }

    protected override void ChangeActiveEndPoint()
    {
        try
        {
            // Any exception is swallowed so the reconnect below still runs.
            _socket.Disconnect(_activeEndPoint.QueryEndPoint);
        }
        catch (Exception)
        {
        }

        try
        {
            // Example: precedence 1 with backups at 1, 2 and 3 picks 2; the next call picks 3, and
            // the call after that falls to the default. A null default with no match leaves the
            // socket disconnected.
            if ((_activeEndPoint.backUpEndpoints.FirstOrDefault(x => x.precedence == _activeEndPoint.precedence + 1) ?? _defaultEndPoint) is RequestPullEndPointConfiguration<TKey, TRequest, TResponse> endpoint)
            {
                // Stored back so the following search starts from the new precedence.
                _activeEndPoint.precedence = endpoint.precedence;
                _activeEndPoint.QueryEndPoint = endpoint.QueryEndPoint;
                ActiveEndPoint = _activeEndPoint.QueryEndPoint;
                ActiveEndPointName = _activeEndPoint.Name;
                // Set before Connect so the new connection uses these heartbeat values.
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
