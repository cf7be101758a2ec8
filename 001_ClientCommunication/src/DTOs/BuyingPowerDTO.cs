/*
 * Carries buying power figures for a booth, account or client as a protobuf-net message. The
 * available amount, cash and margin are held as decimals.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class BuyingPowerDTO
{
    [ProtoMember(1)] public string? Currency { get; set; }
    /// <summary>
    /// ID is the only non-nullable string here; every other string may be absent.
    /// </summary>
    [ProtoMember(2)] public string ID { get; set; } = null!;
    [ProtoMember(3)] public string? BoothID { get; set; }
    [ProtoMember(4)] public string? Account { get; set; }
    [ProtoMember(5)] public string? ClientID { get; set; }
    [ProtoMember(6)] public long SeekInfo { get; set; }
    [ProtoMember(7)] public decimal AvailableBP { get; set; }
    [ProtoMember(8)] public decimal Cash { get; set; }
    [ProtoMember(9)] public decimal Margin { get; set; }
    [ProtoMember(10)] public string? OriginatingUserDesc { get; set; }
}
