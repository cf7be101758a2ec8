/*
 * Describes one endpoint's configuration as a protobuf-net message. It holds names and type, query
 * and stream addresses, thread and ZMQ high-watermark limits, a precedence value, and selector
 * settings stored as strings.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class EndPointsDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Type { get; set; } = null!;

    [ProtoMember(3)] public string? ProtocolChannelName { get; set; }

    [ProtoMember(4)] public string? EndPointID { get; set; }

    [ProtoMember(5)] public string? QueryIP { get; set; }

    [ProtoMember(6)] public string? StreamIP { get; set; }

    [ProtoMember(7)] public string? ConfigurationCode { get; set; }

    [ProtoMember(8)] public string? EndPoint_Data { get; set; }

    [ProtoMember(9)] public int ThreadLimit { get; set; }

    [ProtoMember(10)] public int ZmqHighWatermark { get; set; }

    /// <summary>
    /// The timeout and the selector fields numbered 13 to 17 travel as text. Any parsing into typed
    /// values happens where they are read, not here.
    /// </summary>
    [ProtoMember(11)] public string? QueyTimeoutStr { get; set; }

    [ProtoMember(12)] public string? EndPointTypeName { get; set; }

    [ProtoMember(13)] public string? RequestsKeySelectorStr { get; set; }

    [ProtoMember(14)] public string? ReplyKeySelectorStr { get; set; }

    [ProtoMember(15)] public string? ReplySeekInfoSelectorStr { get; set; }

    [ProtoMember(16)] public string? ReplyResponseSelectorStr { get; set; }

    [ProtoMember(17)] public string? RequestsTypeSelectorStr { get; set; }

    [ProtoMember(18)] public string ID { get; set; } = null!;

    [ProtoMember(19)] public int precedence { get; set; }
}
