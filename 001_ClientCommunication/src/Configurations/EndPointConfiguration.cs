using System.ComponentModel;
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Xml.Serialization;
using Client.Communication.DTOs;
using NLog;

namespace Client.Communication.Configurations;

using TRequest = System.Dynamic.ExpandoObject;
using TResponse = System.Dynamic.ExpandoObject;

/// <summary>
///     Standard XML format for Velocity End Point Configurations. We add a precedence member for the new ordering
///     mechanism and a list of backup sockets.
/// </summary>
[XmlInclude(typeof(QueryEndPointConfiguration))]
[XmlInclude(typeof(RequestPullEndPointConfiguration<string, TRequest, TResponse>))]
[XmlInclude(typeof(RequestPullEndPointConfiguration<string, LogonRequestDTO, ResponseDTO>))]
[XmlInclude(typeof(RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>))]
[XmlInclude(typeof(StaticDataEndPointConfiguration<string, TRequest>))]
[XmlInclude(typeof(StreamableQueryEndPointConfiguration<string, TRequest, TResponse, TResponse, long>))]
[XmlInclude(typeof(StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, TRequest, TResponse, long>))]
[XmlInclude(typeof(StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Client.Communication.DTOs.Data, ResponseDTO, long>))]
[XmlInclude(typeof(StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>, IEnumerable<KeyValuePair<uint, object>>, long>))]
[XmlInclude(typeof(RequestBatchResponseEndPointConfiguration<string, Dictionary<uint, string>, TResponse>))]
[XmlInclude(typeof(StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, List<KeyValuePair<uint, object>>, List<KeyValuePair<uint, object>>, long>))]
public class EndPointConfiguration
{
    /// <summary>
    /// The logger is per instance and has no XML setter, so it is not written to the configuration
    /// file.
    /// </summary>
    private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
    /// <summary>
    /// Initialised so a missing element gives an empty list rather than null. Each backup is itself
    /// a full EndPointConfiguration.
    /// </summary>
    public List<EndPointConfiguration> backUpEndpoints { get; set; } = new();

    [XmlIgnore]
    public Type EndPointType { get; set; }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string EndPointTypeName
    {
        // Throws on write if EndPointType is null.
        get => EndPointType.FullName;
        set
        {
            // Type.GetType returns null for a name it cannot resolve. The log call on the next
            // line then logs the configured name and EndPointType stays null.
            EndPointType = Type.GetType(value);
            _logger.Info("{Class} : {Method}, Set EndPoint: {EndPointName}.", nameof(EndPointConfiguration), nameof(EndPointConfiguration), EndPointType?.FullName ?? value);
        }
    }

    public string Name { get; set; }

    /// <summary>
    /// Precedence used to order endpoints; this class never reads it itself.
    /// </summary>
    public int precedence { get; set; }
}

public class HttpEndpointConfiguration: EndPointConfiguration
{
    public string QueryEndPoint { get; set; }
    public TimeSpan QueryTimeout { get; set; }
}

/// <summary>
///     Standard end point configuration for query end points
/// </summary>
public class QueryEndPointConfiguration : EndPointConfiguration
{
    private Interfaces.IProtocolChannel protocolChannel;

    /// <summary>
    ///     Query EndPoint for messages
    /// </summary>
    public string QueryEndPoint { get; set; }

    /// <summary>
    ///     Query timeout
    /// </summary>
    [XmlIgnore]
    public TimeSpan QueyTimeout { get; set; }

    /// <summary>
    ///     Query timeout as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string QueyTimeoutStr
    {
        get => QueyTimeout.ToString();
        // Invariant culture means "00:00:30" is 30 seconds on any machine locale; a malformed
        // string throws FormatException during load.
        set => QueyTimeout = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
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
            // The channel is looked up once, by name, on first access and then cached. A later
            // change to ProtocolChannelName has no effect unless ProtocolChannel is reset to null.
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

    /// <summary>
    ///     (Obsolete) Only used by a few end points. One shared thread pool per end point
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ThreadLimit { get; set; }
}

/// <summary>
///     Standard end point configuration for streaming end points.
/// </summary>
public class
    StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> :
        QueryEndPointConfiguration
{
    private string _ReplyKeySelectorStr;
    private string _ReplyResponseSelector;
    private string _ReplySeekInfoSelector;
    private string _RequestsKeySelector;
    private string _RequestsTypeSelector;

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
        // Uses the TimeSpan text form, so "00:00:05" is five seconds; a plain "5" parses as five
        // days.
        set => HeartbeatInterval = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    ///     (Obsolete) ZeroMQ high water mark.
    /// </summary>
    public int ZmqHighWatermark { get; set; }

    /// <summary>
    ///     (Obsolete) The stream endpoint when not the same as Query Endpoint.
    /// </summary>
    public string StreamEndpoint { get; set; }

    /// <summary>
    ///     function used to generate the request's key
    /// </summary>
    [XmlIgnore]
    public Func<TRequest, TKey> RequestsKeySelector { get; set; }

    /// <summary>
    ///     (<see cref="RequestsKeySelector" />) as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string RequestsKeySelectorStr
    {
        get => _RequestsKeySelector;
        set
        {
            // The expression is parsed and compiled when the XML value is set, so a bad expression
            // fails the whole load. The `true` argument makes the lambda parameter implicit, so
            // members are written bare, for example "Id". The string is stored only after
            // compilation succeeds.
            RequestsKeySelector = DynamicExpressionParser.ParseLambda<TRequest, TKey>(ParsingConfig.Default, true, value)
                .Compile();
            _RequestsKeySelector = value;
        }
    }

    /// <summary>
    ///     function used to generate the reply key
    /// </summary>
    [XmlIgnore]
    public Func<TReply, TKey> ReplyKeySelector { get; set; }

    /// <summary>
    ///     (<see cref="ReplyKeySelector" />) as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ReplyKeySelectorStr
    {
        get => _ReplyKeySelectorStr;
        set
        {
            ReplyKeySelector = DynamicExpressionParser.ParseLambda<TReply, TKey>(ParsingConfig.Default, true, value)
                .Compile();
            _ReplyKeySelectorStr = value;
        }
    }

    /// <summary>
    ///     function used to generate the seek information from the reply.
    ///     This info is used by the service to resume the data stream from this point onwards.
    /// </summary>
    [XmlIgnore]
    public Func<TReply, TSeekInfo> ReplySeekInfoSelector { get; set; }

    /// <summary>
    ///     (<see cref="ReplySeekInfoSelector" />) as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ReplySeekInfoSelectorStr
    {
        get => _ReplySeekInfoSelector;
        set
        {
            // The seek value is a TSeekInfo, which is long in every registered variant.
            ReplySeekInfoSelector =
                DynamicExpressionParser.ParseLambda<TReply, TSeekInfo>(ParsingConfig.Default, true, value).Compile();
            _ReplySeekInfoSelector = value;
        }
    }

    /// <summary>
    ///     function used to convert the reply to it's response form.
    /// </summary>
    [XmlIgnore]
    public Func<TReply, TResponse> ReplyResponseSelector { get; set; }

    /// <summary>
    ///     <see cref="ReplyResponseSelector" /> as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ReplyResponseSelectorStr
    {
        get => _ReplyResponseSelector;
        set
        {
            ReplyResponseSelector =
                DynamicExpressionParser.ParseLambda<TReply, TResponse>(ParsingConfig.Default, true, value).Compile();
            _ReplyResponseSelector = value;
        }
    }

    /// <summary>
    ///     Used to selected the type of the request for messages that may contain different content.
    /// </summary>
    [XmlIgnore]
    public Func<TRequest, int> RequestsTypeSelector { get; set; }

    /// <summary>
    ///     <see cref="RequestsTypeSelector" /> as string
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string RequestsTypeSelectorStr
    {
        get => _RequestsTypeSelector;
        set
        {
            RequestsTypeSelector =
                DynamicExpressionParser.ParseLambda<TRequest, int>(ParsingConfig.Default, true, value).Compile();
            _RequestsTypeSelector = value;
        }
    }
}
