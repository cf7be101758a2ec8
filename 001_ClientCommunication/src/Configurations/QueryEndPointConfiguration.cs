using System.ComponentModel;
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Xml.Serialization;

namespace Client.Communication.Configurations;

/// <summary>
///     Xml serializable configuration for <see cref="Client.Communication.EndPoints.QueryEndPoint" /> and
///     <see cref="Client.Communication.EndPoints.QueryEndPoint" /> parent
/// </summary>
public class QueryEndpointConfigurationParent
{
    
    /// <summary>
    ///     Query EndPoint for messages
    /// </summary>
    public string QueryEndpoint { get; set; }

    /// <summary>
    ///     End point name used for debug messages.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     This is the EndPoint to Create.
    /// </summary>
    [XmlIgnore]
    public Type EndPointType { get; set; }

    /// <summary>
    /// Throws if EndPointType is null. An unresolved name sets it to null without any error.
    /// </summary>
    [XmlElement("EndPointTypeName")]
    public string EndPointTypeName
    {
        get => EndPointType.FullName;
        set => EndPointType = Type.GetType(value);
    }


    /// <summary>
    ///     Protocol Type to use, these can be registered with the ProtocolChannelManager. For instance ProtoBuf or Json.
    ///     Protocol must support the type being sent.
    /// </summary>
    [XmlElement("ProtocolChannelType")]
    public string ProtocolChannelTypeName
    {
        // The getter returns the channel instance's runtime type name, not the value that was set;
        // it throws if no channel resolved.
        get => ProtocolChannel.GetType().FullName;
        set
        {
            // Reflects a static "Instance" property on the named type. An unknown type, a missing
            // property or an instance that is not an IProtocolChannel all quietly leave
            // ProtocolChannel null or unchanged.
            var type = Type.GetType(value);
            if (type != null)
            {
                var p = type.GetProperty("Instance");
                if (p != null)
                {
                    var val = p.GetValue(null);
                    ProtocolChannel = val as Interfaces.IProtocolChannel;
                }
            }
        }
    }

    [XmlIgnore]
    public Type ProtocolType { get; private set; }

    /// <summary>
    ///     Hidden property for serialization of the protocol channel
    /// </summary>
    public string ProtocolChannelProperty { get; set; }

    /// <summary>
    ///     Protocol channel for messages over this end point. Shortcut to
    ///     ProtocolChannelManager.Instance.GetChannel(ProtocolChannelType)
    /// </summary>
    [XmlIgnore]
    public Interfaces.IProtocolChannel ProtocolChannel { get; set; }

    /// <summary>
    ///     ZeroMQ high water mark
    /// </summary>
    [XmlElement("ZmqHighWatermark")]
    public int ZmqHighWatermark { get; set; }
}

/// <summary>
///     Standard end point configuration for query end points
/// </summary>
public class QueryEndPointConfiguration<TKey, TRequest, TResponse> :QueryEndpointConfigurationParent 
{
    private string _QueryKeyIdentifierStr;
    /// <summary>
    ///     Subscription end point. When not set use ClientCommUtility.GetOtherEndPoint(QueryEndPoint) instead.
    /// </summary>
    public string SubscriptionEndpoint { get; set; }

    /// <summary>
    ///     Identifier used for both request key and reply identifier
    /// </summary>
    public string QueryKeyIdentifier
    {
        get => _QueryKeyIdentifierStr;
        set
        {
            // A single expression text is compiled against both TResponse and TRequest, so it must
            // be valid for both types. If either parse fails, neither selector string is stored.
            ResponseKeySelector = DynamicExpressionParser.ParseLambda<TResponse, TKey>(ParsingConfig.Default, true, value).Compile();
            RequestsKeySelector = DynamicExpressionParser.ParseLambda<TRequest, TKey>(ParsingConfig.Default, true, value).Compile();
            _QueryKeyIdentifierStr = value;
        }
    }

    /// <summary>
    ///     Query timeout
    /// </summary>
    public long QueryTimeoutInSeconds
    {
        // TotalSeconds gives the full count of whole seconds, so the value round-trips.
        get => (long)QueyTimeout.TotalSeconds;
        set => QueyTimeout = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    ///     Min time between any message received from the service
    /// </summary>
    public int HeartbeatIntervalInSeconds
    {
        // Full count of whole seconds.
        get => (int)HeartbeatInterval.TotalSeconds;
        set => HeartbeatInterval = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    ///     HeartbeatTimeoutInSeconds
    /// </summary>
    public int HeartbeatTimeoutInSeconds
    {
        // Full count of whole seconds.
        get => (int)HeartbeatTimeout.TotalSeconds;
        set => HeartbeatTimeout = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    ///     Is the service Request the Reply Sequence a repeating continuous processe. If this is set the service connection
    ///     will attempt to restore continuous stream after a dropped connection
    /// </summary>
    public bool IsStreamable { get; set; }

    [XmlIgnore] public TimeSpan QueyTimeout { get; set; }

    [XmlIgnore]public TimeSpan HeartbeatInterval { get; set; }

    /// <summary>
    ///     HeartbeatTimeoutInSeconds
    /// </summary>
    [XmlIgnore]
    public TimeSpan HeartbeatTimeout { get; set; }

    /// <summary>
    ///     function used to generate the request's key
    /// </summary>
    [XmlIgnore]
    public Func<TRequest, TKey> RequestsKeySelector { get; set; }

    /// <summary>
    ///     function used to generate the request's key
    /// </summary>
    [XmlIgnore]
    public Func<TResponse, TKey> ResponseKeySelector { get; set; }
}

/// <summary>
///     Standard end point configuration for single request and reply.
/// </summary>
public class RequestPullEndPointConfiguration<TKey, TRequest, TResponse> : QueryEndPointConfiguration
{
    private string _RequestsKeySelector;

    /// <summary>
    /// Name kept as spelled because the XML element name is taken from the property name.
    /// </summary>
    private string _ResponcesKeySelector;

    /// <summary>
    ///     Min time between any message received from the service
    /// </summary>
    [XmlIgnore]
    public TimeSpan HeartbeatInterval { get; set; }

    /// <summary>
    ///     String form of the message hearbeat interval
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string HeartbeatIntervalStr
    {
        get => HeartbeatInterval.ToString();
        set => HeartbeatInterval = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    ///     HeartbeatTimeoutInSeconds
    /// </summary>
    [XmlIgnore]
    public TimeSpan HeartbeatTimeout { get; set; }

    /// <summary>
    ///     String form of the <see cref="HeartbeatTimeout" />
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string HeartbeatTimeoutStr
    {
        get => HeartbeatTimeout.ToString();
        set => HeartbeatTimeout = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
    }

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
        get => _RequestsKeySelector;
        set
        {
            RequestsKeySelector = DynamicExpressionParser.ParseLambda<TRequest, TKey>(ParsingConfig.Default, true, value)
                .Compile();
            _RequestsKeySelector = value;
        }
    }

    /// <summary>
    ///     function used to generate the response's key
    /// </summary>
    [XmlIgnore]
    public Func<TResponse, TKey> ResponcesKeySelector { get; set; }

    /// <summary>
    ///     function used to generate the response's key
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ResponcesKeySelectorStr
    {
        get => _ResponcesKeySelector;
        set
        {
            ResponcesKeySelector = DynamicExpressionParser.ParseLambda<TResponse, TKey>(ParsingConfig.Default, true, value)
                .Compile();
            _ResponcesKeySelector = value;
        }
    }
}
