/*
 * Watches a NetMQ socket with a monitor and a retry timer, both driven by the caller's poller, and
 * has a derived class move the socket to another endpoint while the link stays down. A derived
 * class calls StartWorking with its socket, poller and an optional state subject. Monitor events
 * then push Connected, Reconnecting or Disconnected into that subject. A Closed event starts the
 * timer, and each tick that finds the subject's latest value not Connected calls
 * ChangeActiveEndPoint. A Connected event, or a tick that finds Connected, stops the timer.
 */
using System;
using System.Reactive.Subjects;
using NLog;
using NetMQ;
using NetMQ.Monitoring;

namespace Client.Communication.BackUps;

public abstract class EndPointBackUpManager : IDisposable
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

    private NetMQMonitor _netMqMonitor;

    /// <summary>
    /// Null when no subject is given; every publish below is null-conditional, so null only means
    /// no state is reported.
    /// </summary>
    private SubjectBase<EndPointState> _activeEndPointStateBehavior;

    /// <summary>
    /// Invoked from a timer tick; the derived classes shown also refresh ActiveEndPoint and
    /// ActiveEndPointName here, so later log lines name the new target.
    /// </summary>
    protected abstract void ChangeActiveEndPoint();

    /// <summary>
    /// Set before StartWorking, since it becomes part of the monitor's inproc address and of each
    /// log line.
    /// </summary>
    protected abstract string ActiveEndPointName { get; set; }

    protected abstract string ActiveEndPoint { get; set; }

    /// <summary>
    /// Read only when StartWorking builds the timer, so a later change leaves the tick interval as
    /// it was.
    /// </summary>
    protected virtual TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(5);

    private NetMQTimer _reconnectTimer;

    protected virtual void StartWorking(NetMQSocket socket, NetMQPoller poller, SubjectBase<EndPointState> subject = null)
    {
        _reconnectTimer = new NetMQTimer(RetryDelay);
        _reconnectTimer.Elapsed += ReconnectTimerOnElapsed;
        poller.Add(_reconnectTimer);
        _activeEndPointStateBehavior = subject;
        // A fresh Guid keeps each monitor's inproc address distinct, even when two managers share
        // an endpoint name.
        _netMqMonitor = new NetMQMonitor(socket, $"inproc://{ActiveEndPointName}_{Guid.NewGuid()}.inproc", (SocketEvents)4095);
        _netMqMonitor.Connected += NetMQMonitor_Connected;
        _netMqMonitor.ConnectRetried += NetMQMonitor_ConnectRetried;
        _netMqMonitor.Closed += NetMQMonitor_Closed;
        _netMqMonitor.Disconnected += NetMQMonitor_DisConnected;
        _netMqMonitor.Listening += NetMqMonitorOnListening;
        _netMqMonitor.AcceptFailed += NetMqMonitorOnAcceptFailed;
        _netMqMonitor.Disconnected += NetMqMonitorOnClientDisconnected;
        _netMqMonitor.AttachToPoller(poller);
        _logger.Info("{Class} : {Method} End Point Backup Manager started working for [{Name}]  [{Endpoint}]",
            nameof(EndPointBackUpManager), nameof(StartWorking), ActiveEndPointName, ActiveEndPoint);
    }

    private void ReconnectTimerOnElapsed(object sender, NetMQTimerEventArgs e)
    {
        // Only a BehaviorSubject exposes its latest value; any other subject, or none, makes the
        // tick a no-op.
        if (_activeEndPointStateBehavior is BehaviorSubject<EndPointState> behaviorSubject)
        {
            // Already connected, so the timer stops instead of switching away from a working
            // endpoint.
            if (behaviorSubject.Value == EndPointState.Connected)
            {
                _reconnectTimer.Enable = false;
                return;
            }

            // The timer stays enabled, giving one switch per RetryDelay until the link connects;
            // with the default 5 s, a link down for 12 s after a Close is switched at about 5 s
            // and 10 s.
            ChangeActiveEndPoint();
        }
    }

    private void NetMqMonitorOnClientDisconnected(object sender, NetMQMonitorSocketEventArgs e)
    {
    }

    private void NetMqMonitorOnAcceptFailed(object sender, NetMQMonitorErrorEventArgs e)
    {
    }

    private void NetMqMonitorOnListening(object sender, NetMQMonitorSocketEventArgs e)
    {
    }

    /// <summary>
    /// Reports Disconnected but leaves the timer alone; only a Closed event starts the retry
    /// countdown.
    /// </summary>
    private void NetMQMonitor_DisConnected(object sender, NetMQMonitorSocketEventArgs e)
    {
        _logger.Info("{Class} : {Method} End Point Backup Manager disconnected for [{Name}] [{Endpoint}]",
            nameof(EndPointBackUpManager), nameof(NetMQMonitor_DisConnected), ActiveEndPointName, ActiveEndPoint);
        _activeEndPointStateBehavior?.OnNext(EndPointState.Disconnected);
    }

    private void NetMQMonitor_Closed(object sender, NetMQMonitorSocketEventArgs e)
    {
        _activeEndPointStateBehavior?.OnNext(EndPointState.Disconnected);

        // Skipping the reset while the timer is already running keeps repeated Closed events from
        // pushing the next tick further out.
        if (!_reconnectTimer.Enable)
        {
            _reconnectTimer.EnableAndReset();
        }
    }

    private void NetMQMonitor_ConnectRetried(object sender, NetMQMonitorIntervalEventArgs e)
    {
        _activeEndPointStateBehavior?.OnNext(EndPointState.Reconnecting);
    }

    private void NetMQMonitor_Connected(object sender, NetMQMonitorSocketEventArgs e)
    {
        _logger.Info("{Class} : {Method} End Point Backup Manager connected for [{Name}] [{Endpoint}]",
            nameof(EndPointBackUpManager), nameof(NetMQMonitor_Connected), ActiveEndPointName, ActiveEndPoint);
        _activeEndPointStateBehavior?.OnNext(EndPointState.Connected);
        // Stops any countdown so a recovered link is not switched away on the next tick.
        _reconnectTimer.Enable = false;
    }

    /// <summary>
    /// Detaches each handler StartWorking attached and disables the timer before the monitor is
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        _logger.Info("{Class} : {Method} End Point Backup Manager disposed for [{Name}] [{Endpoint}]", nameof(EndPointBackUpManager), nameof(Dispose), ActiveEndPointName, ActiveEndPoint);
        _netMqMonitor.Connected -= NetMQMonitor_Connected;
        _netMqMonitor.ConnectRetried -= NetMQMonitor_ConnectRetried;
        _netMqMonitor.Closed -= NetMQMonitor_Closed;
        _netMqMonitor.Disconnected -= NetMQMonitor_DisConnected;
        _netMqMonitor.Listening -= NetMqMonitorOnListening;
        _netMqMonitor.AcceptFailed -= NetMqMonitorOnAcceptFailed;
        _netMqMonitor.Disconnected -= NetMqMonitorOnClientDisconnected;
        _reconnectTimer.Enable = false;
        _netMqMonitor?.Dispose();
    }
}
