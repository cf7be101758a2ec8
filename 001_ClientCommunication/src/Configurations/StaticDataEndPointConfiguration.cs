using System.ComponentModel;
using System.Linq.Dynamic.Core;
using System.Xml.Serialization;
using Client.Communication.ProtocolChannel;

namespace Client.Communication.Configurations;

/// <summary>
/// A plain settings holder with no XML type registration in this file; ProtocolChannel is not
/// serialized and must be assigned in code.
/// </summary>
public class OrderExecServiceEndPointConfiguration
{
    [XmlIgnore] public Interfaces.IProtocolChannel ProtocolChannel { get; set; }

    public int Port { get; set; }

    /// <summary>
    /// A plain integer with no unit conversion here, unlike the TimeSpan heartbeats elsewhere.
    /// </summary>
    public int HeartbeatInterval { get; set; }

    public string ProtocolChannelType { get; set; }

    public string ProtocolChannelProperty { get; set; }

    public string Name { get; set; }

    public string IP { get; set; }

    public bool IsRisk { get; set; }

    public string RiskBranch { get; set; }
}

public class StaticDataEndPointConfiguration<TKey, TRequest> : EndPointConfiguration
{
    private Interfaces.IProtocolChannel protocolChannel;

    /// <summary>
    ///     Source data file
    /// </summary>
    public string SourceFileName { get; set; }

    /// <summary>
    ///     function used to generate the request's key
    /// </summary>
    [XmlIgnore]
    public Func<TRequest, TKey> RequestsKeySelector { get; set; }

    /// <summary>
    ///     function used to generate the request's key
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string RequestsKeySelectorStr
    {
        // Always writes an empty string, so saving and reloading this configuration will try to
        // parse "" and lose the selector.
        get => "";
        set =>
            RequestsKeySelector = DynamicExpressionParser.ParseLambda<TRequest, TKey>(ParsingConfig.Default, true, value)
                .Compile();
    }

    /// <summary>
    ///     Protocol channel for messages over this end point. Shortcut to
    ///     ProtocolChannelManager.Instance.GetChannel(ProtocolChannelType)
    /// </summary>
    [XmlIgnore]
    public Interfaces.IProtocolChannel ProtocolChannel
    {
        get
        {
            // Resolved lazily from the channel manager and cached, as in
            // QueryEndPointConfiguration.
            if (protocolChannel == null) protocolChannel = ProtocolChannelManager.Instance.GetChannel(ProtocolChannelName);
            return protocolChannel;
        }
        set => protocolChannel = value;
    }

    /// <summary>
    ///     Hidden property for serialization of the protocol channel
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ProtocolChannelName { get; set; }
}
