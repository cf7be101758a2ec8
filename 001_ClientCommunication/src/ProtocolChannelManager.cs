using System.Collections.Concurrent;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Global.GlobalLog;
using NLog;

namespace Client.Communication;

/// <summary>
/// Registry of the protocol channels by configured name. A channel type with a constructor taking
/// its configuration gets its own instance; the others share their static Instance.
/// </summary>
public class ProtocolChannelManager
{
    private static readonly Lazy<ProtocolChannelManager> instance = new(() => new ProtocolChannelManager());
    private readonly ConcurrentDictionary<string, IProtocolChannel> channels = new();
    private readonly ILogger _logger = LogManager.GetLogger(LogEnum.ClientCommLogger);

    public static ProtocolChannelManager Instance => instance.Value;

    private ProtocolChannelManager()
    {
    }

    /// <summary>
    /// Returns null for a name that was never initialized.
    /// </summary>
    public IProtocolChannel GetChannel(string name)
    {
        return name != null && channels.TryGetValue(name, out var channel) ? channel : null;
    }

    public void Initialize(ProtocolChannelConfiguration configuration)
    {
        var type = configuration.ProtocolType;
        var channel = type.GetConstructor(new[] { configuration.GetType() }) != null
            ? (IProtocolChannel)Activator.CreateInstance(type, configuration)
            : (IProtocolChannel)type.GetProperty("Instance").GetValue(null);
        channel.ChannelName = configuration.Name;
        channels[configuration.Name] = channel;
        _logger.Info("{Class} : {Method}, Channel [{Name}] of type {Type} initialized.", nameof(ProtocolChannelManager), nameof(Initialize), configuration.Name, type.FullName);
    }

    public void ClearChannels()
    {
        channels.Clear();
    }
}
