/*
 * Describes one leg of a multi-leg order as a protobuf-net message. It holds the instrument with
 * its expiry and strike, the side and ratio, quantities and prices, and fill status with text
 * descriptions.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class ComplexLegDTO
{
    [ProtoMember(1)] public string LegType { get; set; } = null!;
    [ProtoMember(2)] public string Symbol { get; set; } = null!;

    [ProtoMember(3)] public string UnderlyingSymbol { get; set; } = null!;
    [ProtoMember(4)] public string ExpiryMonthYear { get; set; } = null!;
    /// <summary>
    /// Strike, ratio, quantity and price fields are doubles, unlike the decimals used in the
    /// position and buying power messages, so they can carry binary rounding error.
    /// </summary>
    [ProtoMember(5)] public double StrikePrice { get; set; }
    [ProtoMember(6)] public string? PositionEffect { get; set; }

    [ProtoMember(7)] public int MaturityDay { get; set; }
    /// <summary>
    /// MaturityDate is a DateTime that sits beside the separate MaturityDay and ExpiryMonthYear
    /// fields. Nothing in this class keeps the three consistent.
    /// </summary>
    [ProtoMember(8)] public DateTime MaturityDate { get; set; }
    [ProtoMember(9)] public string LegCFICode { get; set; } = null!;
    [ProtoMember(10)] public string LegSide { get; set; } = null!;
    [ProtoMember(11)] public double LegRatio { get; set; }
    [ProtoMember(12)] public double LegQuantity { get; set; }
    [ProtoMember(13)] public double LegPrice { get; set; }
    [ProtoMember(14)] public double LegAvgPx { get; set; }
    [ProtoMember(15)] public double LegCumQty { get; set; }
    [ProtoMember(16)] public double LegLeavesQty { get; set; }
    [ProtoMember(17)] public int PutOrCall { get; set; }
    [ProtoMember(18)] public int OrdStatus { get; set; }
    [ProtoMember(19)] public string? StatusDesc { get; set; }
    [ProtoMember(20)] public string? SideDesc { get; set; }
    [ProtoMember(21)] public string? SymbolDescription { get; set; }
    [ProtoMember(22)] public string? LegRefID { get; set; }
    [ProtoMember(23)] public string? LegDestination { get; set; }
    [ProtoMember(24)] public int DTCC { get; set; }
}
