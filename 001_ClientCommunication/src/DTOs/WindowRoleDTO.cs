/*
 * Protobuf-net message of seventeen boolean flags, each serialized under its own fixed field
 * number from 1 to 17.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class WindowRoleDTO
{
    /// <summary>
    /// The field numbers identify the flags on the wire, so an existing number must keep its
    /// meaning. A new flag takes the next free number.
    /// </summary>
    [ProtoMember(1)]
    public bool IsTicketAllowed { get; set; }

    [ProtoMember(2)]
    public bool IsBlottersAllowed { get; set; }

    [ProtoMember(3)]
    public bool IsLevelIIAllowed { get; set; }

    [ProtoMember(4)]
    public bool IsMarketWatchAllowed { get; set; }

    [ProtoMember(5)]
    public bool IsExchangeAgreementAllowed { get; set; }

    [ProtoMember(6)]
    public bool IsPositionAllowed { get; set; }

    [ProtoMember(7)]
    public bool IsPositionAuditTrailAllowed { get; set; }

    [ProtoMember(8)]
    public bool IsChartsAllowed { get; set; }

    [ProtoMember(9)]
    public bool IsLocateAllowed { get; set; }

    [ProtoMember(10)]
    public bool IsChatAllowed { get; set; }

    [ProtoMember(11)]
    public bool IsMarketTickerAllowed { get; set; }

    [ProtoMember(12)]
    public bool IsClockAllowed { get; set; }

    [ProtoMember(13)]
    public bool IsAdminWindowAllowed { get; set; }

    [ProtoMember(14)]
    public bool IsThemeAllowed { get; set; }

    /// <summary>
    /// A message that lacks any of these fields leaves that flag at false after reading.
    /// </summary>
    [ProtoMember(15)] public bool IsTimeSeriesAllowed { get; set; }

    [ProtoMember(16)] public bool IsBuyingPowerAllowed { get; set; }

    [ProtoMember(17)] public bool IsUnknownAccountBlottersAllowed { get; set; }
}
