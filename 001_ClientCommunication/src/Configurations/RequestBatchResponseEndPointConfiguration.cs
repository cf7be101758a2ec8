using System.ComponentModel;
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Xml.Serialization;

namespace Client.Communication.Configurations;

/// <summary>
///     A single request with a response as a batch of replies
/// </summary>
public class RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> : QueryEndPointConfiguration
{
    private string _BatchEndPredicate;

    private string _RequestsKeySelector;

    private string _ReplyKeySelector;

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
    ///     (Obsolete) ZeroMQ high water mark.
    /// </summary>
    public int ZmqHighWatermark { get; set; }

    /// <summary>
    ///     Function used to test when the batched reply is complete.
    /// </summary>
    [XmlIgnore]
    public Func<TResponse, bool> BatchEndPredicate { get; set; }

    /// <summary>
    ///     String form of <see cref="BatchEndPredicate" />
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string BatchEndPredicateStr
    {
        get => _BatchEndPredicate;
        set
        {
            // Compiled at load; the predicate is tested on each reply, and a true result marks the
            // last reply of the batch.
            BatchEndPredicate = DynamicExpressionParser.ParseLambda<TResponse, bool>(ParsingConfig.Default, true, value).Compile();
            _BatchEndPredicate = value;
        }
    }

    /// <summary>
    ///     Function used to generate the request's key
    /// </summary>
    [XmlIgnore]
    public Func<TRequest, TKey> RequestsKeySelector { get; set; }

    /// <summary>
    ///     String form of the <see cref="RequestsKeySelector" />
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
    public Func<TResponse, TKey> ReplyKeySelector { get; set; }

    /// <summary>
    ///     String form of <see cref="ReplyKeySelector" />
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ReplyKeySelectorStr
    {
        get => _ReplyKeySelector;
        set
        {
            ReplyKeySelector = DynamicExpressionParser.ParseLambda<TResponse, TKey>(ParsingConfig.Default, true, value).Compile();
            _ReplyKeySelector = value;
        }
    }
}
