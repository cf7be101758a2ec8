using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Global.GlobalLog;
using NLog;

namespace Client.Communication;

/// <summary>
/// Registry of the running endpoints by name. Initialize builds an endpoint from its
/// configuration's EndPointType (its constructor takes that configuration), runs it and registers
/// it under the configuration's Name. HTTP endpoints are only kept as configurations.
/// </summary>
public class EndPointManager : IEndPointManager
{
    public enum HttpCommunications
    {
        WebServer
    }

    private static readonly Lazy<EndPointManager> instance = new(() => new EndPointManager());
    private readonly ConcurrentDictionary<string, ICommunicationEndPoint> endPoints = new();
    private readonly ConcurrentDictionary<string, HttpEndpointConfiguration> httpEndPoints = new();
    private readonly ILogger _logger = LogManager.GetLogger(LogEnum.ClientCommLogger);

    public static EndPointManager Instance => instance.Value;

    private EndPointManager()
    {
    }

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public ICommunicationEndPoint GetEndPoint(string endPointName)
    {
        return endPoints.TryGetValue(endPointName, out var endPoint) ? endPoint : null;
    }

    public EndPointConfiguration GetHttpEndPoint(string endPointName)
    {
        return httpEndPoints.TryGetValue(endPointName, out var configuration) ? configuration : null;
    }

    /// <summary>
    /// A second endpoint under the same name replaces the first.
    /// </summary>
    public void AddEndPoint(string endPointName, ICommunicationEndPoint endPoint)
    {
        endPoints[endPointName] = endPoint;
        _logger.Info("{Class} : {Method}, EndPoint [{Name}] added.", nameof(EndPointManager), nameof(AddEndPoint), endPointName);
    }

    /// <summary>
    /// Unregisters the endpoint and disposes it, which closes its sockets.
    /// </summary>
    public void RemoveEndPoint(string endPointName)
    {
        if (endPoints.TryRemove(endPointName, out var endPoint))
        {
            endPoint.Dispose();
            _logger.Info("{Class} : {Method}, EndPoint [{Name}] removed.", nameof(EndPointManager), nameof(RemoveEndPoint), endPointName);
        }
    }

    /// <summary>
    /// Channels of the list that the channel manager does not hold yet are built first, because
    /// endpoints look up their channel when they are constructed.
    /// </summary>
    public void Initialize(EndPointConfiguration configuration, List<ProtocolChannelConfiguration> protocolChannels = null)
    {
        protocolChannels?.Where(channel => ProtocolChannelManager.Instance.GetChannel(channel.Name) == null).ToList()
            .ForEach(ProtocolChannelManager.Instance.Initialize);

        var endPoint = (ICommunicationEndPoint)Activator.CreateInstance(configuration.EndPointType, configuration);
        endPoint.Run();
        AddEndPoint(configuration.Name, endPoint);
    }

    public void Initialize(HttpEndpointConfiguration configuration)
    {
        httpEndPoints[configuration.Name] = configuration;
        _logger.Info("{Class} : {Method}, Http EndPoint [{Name}] added.", nameof(EndPointManager), nameof(Initialize), configuration.Name);
    }
}
