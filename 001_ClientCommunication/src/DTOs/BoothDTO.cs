/*
 * Carries a booth record as a protobuf-net message: its name and firm, the default order settings
 * it supplies, reporting identifiers, and two flags.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class BoothDTO
{
    /// <summary>
    /// BoothID and ID start as null even though they are declared non-nullable. They stay null when
    /// a received message lacks them, so readers cannot rely on the annotation.
    /// </summary>
    [ProtoMember(1)] public string BoothID { get; set; } = null!;
    [ProtoMember(2)] public string? BoothName { get; set; }
    [ProtoMember(3)] public string? FirmID { get; set; }
    [ProtoMember(4)] public bool IsBoxvsShort { get; set; }
    [ProtoMember(5)] public string? DefaultTIF { get; set; }
    [ProtoMember(6)] public string? DefaultOrderType { get; set; }
    [ProtoMember(7)] public string? DefaultDestination { get; set; }
    [ProtoMember(8)] public string? DefaultAccount { get; set; }
    [ProtoMember(9)] public string? DefaultCommType { get; set; }
    [ProtoMember(10)] public long SeekInfo { get; set; }
    [ProtoMember(11)] public string? OATSExchPartID { get; set; }
    [ProtoMember(12)] public string? CATExPrtID { get; set; }
    [ProtoMember(13)] public string? VtID { get; set; }
    [ProtoMember(14)] public string ID { get; set; } = null!;
    [ProtoMember(15)] public bool IsRiskEnabled { get; set; }
}
