/*
 * Describes an order destination as a protobuf-net message: its name and value, OATS and CAT
 * reporting fields, session comp IDs, and flags for which order kinds it accepts.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class DestinationDetailsDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Value { get; set; } = null!;

    [ProtoMember(3)] public long SeekInfo { get; set; }

    [ProtoMember(4)] public string? OATSMPID { get; set; }

    [ProtoMember(5)] public string? OATSInst { get; set; }

    [ProtoMember(6)] public string? OATSDestType { get; set; }

    [ProtoMember(7)] public string? CATDest { get; set; }

    [ProtoMember(8)] public string? CATDestP { get; set; }

    [ProtoMember(9)] public string? CATSessionID { get; set; }

    [ProtoMember(10)] public string? SenderCompID { get; set; }

    [ProtoMember(11)] public string? TargetCompID { get; set; }

    /// <summary>
    /// The four Is flags are independent booleans, so a destination can accept several kinds or
    /// none. A flag that is never set reads false.
    /// </summary>
    [ProtoMember(12)] public bool IsOptionsDestination { get; set; }

    [ProtoMember(13)] public bool IsEquityDestination { get; set; }

    [ProtoMember(14)] public bool IsComplexDestination { get; set; }

    [ProtoMember(15)] public bool IsFractionalDestination { get; set; }

    [ProtoMember(16)] public string ID { get; set; } = null!;
}
