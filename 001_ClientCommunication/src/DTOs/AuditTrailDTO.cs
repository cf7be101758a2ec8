/*
 * Carries one audit-trail row over the wire with protobuf-net. Each property is bound to a fixed
 * field number, and both serialization and deserialization go only by those numbers, not by the
 * property names. The class holds no logic, and values pass through unchanged. Pairs such as
 * Quantity and CompleteQty, or AvgPx and CompleteAvgPx, are independent fields that nothing here
 * keeps in step.
 */
using System;
using ProtoBuf;

namespace Client.Communication.DTOs;

/// <summary>
/// Wire form of an audit-trail row; AutoMapper maps it onto the bindable AuditTrail, whose settable
/// members it mirrors name for name, numbered in their order there.
/// </summary>
[ProtoContract]
public class AuditTrailDTO
{
    /// <summary>
    /// The field numbers are the wire contract. Renaming a property keeps old messages readable,
    /// but renumbering or reusing a number makes the two sides read values into the wrong members.
    /// A new member takes the next unused number, 93.
    /// </summary>
    [ProtoMember(1)]
    public long VersionMin { get; set; }

    [ProtoMember(2)]
    public long VersionMaj { get; set; }

    [ProtoMember(3)]
    public long MajVersionid { get; set; }

    [ProtoMember(4)]
    public long Quantity { get; set; }

    [ProtoMember(5)]
    public long ExecutedQuantity { get; set; }

    [ProtoMember(6)]
    public long LeavesQuantity { get; set; }

    /// <summary>
    /// A null string is not written and comes back null. An empty string is written with zero
    /// length and comes back empty, so the two stay different values after a round trip.
    /// </summary>
    [ProtoMember(7)]
    public string OrderID { get; set; }

    [ProtoMember(8)]
    public long QOrderID { get; set; }

    [ProtoMember(9)]
    public double Price { get; set; }

    [ProtoMember(10)]
    public string Symbol { get; set; }

    [ProtoMember(11)]
    public string SideDesc { get; set; }

    [ProtoMember(12)]
    public string Account { get; set; }

    [ProtoMember(13)]
    public string ID { get; set; }

    [ProtoMember(14)]
    public string Status { get; set; }

    [ProtoMember(15)]
    public long Workable { get; set; }

    /// <summary>
    /// From field 16 on, the key of each value present takes two bytes instead of one, since only
    /// numbers 1 to 15 fit in a single key byte.
    /// </summary>
    [ProtoMember(16)]
    public string Time { get; set; }

    [ProtoMember(17)]
    public string Text { get; set; }

    [ProtoMember(18)]
    public double PercentExecuted { get; set; }

    [ProtoMember(19)]
    public string Side { get; set; }

    [ProtoMember(20)]
    public long OrderQty { get; set; }

    [ProtoMember(21)]
    public string Destination { get; set; }

    [ProtoMember(22)]
    public string DestinationDesc { get; set; }

    [ProtoMember(23)]
    public string CommType { get; set; }

    [ProtoMember(24)]
    public string OriginatingUserDesc { get; set; }

    [ProtoMember(25)]
    public string OrdType { get; set; }

    [ProtoMember(26)]
    public double StopPx { get; set; }

    [ProtoMember(27)]
    public string TimeInForce { get; set; }

    /// <summary>
    /// DateTime members go out in protobuf-net's own DateTime layout rather than a protobuf
    /// standard timestamp, so a peer in another language must decode that layout.
    /// </summary>
    [ProtoMember(28)]
    public DateTime TransactTime { get; set; }

    [ProtoMember(29)]
    public string ClientID { get; set; }

    [ProtoMember(30)]
    public long SeekInfo { get; set; }

    [ProtoMember(31)]
    public string OatsInst { get; set; }

    [ProtoMember(32)]
    public string OrdertypeInst { get; set; }

    [ProtoMember(33)]
    public string HandlInst { get; set; }

    /// <summary>
    /// A false bool, like a zero number, is left out of the message by default and reads back as
    /// false, so absence and false cannot be told apart.
    /// </summary>
    [ProtoMember(34)]
    public bool IsAccepted { get; set; }

    [ProtoMember(35)]
    public string ClOrdID { get; set; }

    [ProtoMember(36)]
    public string SettlmntTyp { get; set; }

    [ProtoMember(37)]
    public string ExecInst { get; set; }

    [ProtoMember(38)]
    public double Commission { get; set; }

    [ProtoMember(39)]
    public string TargetLocationID { get; set; }

    [ProtoMember(40)]
    public string AccountTypeDesc { get; set; }

    [ProtoMember(41)]
    public string SettlementTypeDesc { get; set; }

    [ProtoMember(42)]
    public string CommisionTypeDesc { get; set; }

    [ProtoMember(43)]
    public string StatusDesc { get; set; }

    [ProtoMember(44)]
    public double AvgPx { get; set; }

    [ProtoMember(45)]
    public long CumQty { get; set; }

    [ProtoMember(46)]
    public long WorkableQty { get; set; }

    [ProtoMember(47)]
    public long LeavesQty { get; set; }

    [ProtoMember(48)]
    public string OrderRouteStatus { get; set; }

    [ProtoMember(49)]
    public string BoothID { get; set; }

    [ProtoMember(50)]
    public string PositionKey { get; set; }

    [ProtoMember(51)]
    public string SymbolSfx { get; set; }

    [ProtoMember(52)]
    public string ComplianceId { get; set; }

    [ProtoMember(53)]
    public string ExternalClordId { get; set; }

    [ProtoMember(54)]
    public long ParentOrderid { get; set; }

    [ProtoMember(55)]
    public string OrigClOrdID { get; set; }

    [ProtoMember(56)]
    public string ExecRefID { get; set; }

    /// <summary>
    /// Decimal members use protobuf-net's decimal layout and keep full decimal precision, while the
    /// double members such as Price and StopPx carry binary floating-point values.
    /// </summary>
    [ProtoMember(57)]
    public decimal LastPx { get; set; }

    [ProtoMember(58)]
    public string ExecID { get; set; }

    [ProtoMember(59)]
    public string ExecType { get; set; }

    [ProtoMember(60)]
    public string ExecTransType { get; set; }

    [ProtoMember(61)]
    public string ExecTransTypeDesc { get; set; }

    [ProtoMember(62)]
    public long LastShares { get; set; }

    [ProtoMember(63)]
    public decimal CompleteLastShares { get; set; }

    [ProtoMember(64)]
    public long ChangedShares { get; set; }

    [ProtoMember(65)]
    public DateTime TradeDate { get; set; }

    [ProtoMember(66)]
    public string ExternalExecid { get; set; }

    [ProtoMember(67)]
    public string MsgType { get; set; }

    [ProtoMember(68)]
    public string PropExecType { get; set; }

    [ProtoMember(69)]
    public long MaxFloor { get; set; }

    [ProtoMember(70)]
    public decimal CompleteQty { get; set; }

    [ProtoMember(71)]
    public decimal CompleteLeaveQty { get; set; }

    [ProtoMember(72)]
    public decimal CompleteCumQty { get; set; }

    [ProtoMember(73)]
    public decimal CompleteAvgPx { get; set; }

    [ProtoMember(74)]
    public string MaturityMonthYear { get; set; }

    [ProtoMember(75)]
    public string MaturityMonthYearDesc { get; set; }

    [ProtoMember(76)]
    public int PutOrCall { get; set; }

    [ProtoMember(77)]
    public double StrikePrice { get; set; }

    /// <summary>
    /// CoveredOrUncovered and CustomerOrFirm are plain ints with no enum type. Their text forms
    /// travel separately as members 84 and 83 and are not derived from them here.
    /// </summary>
    [ProtoMember(78)]
    public int CoveredOrUncovered { get; set; }

    [ProtoMember(79)]
    public int CustomerOrFirm { get; set; }

    [ProtoMember(80)]
    public int MaturityDay { get; set; }

    [ProtoMember(81)]
    public string Selvatro { get; set; }

    [ProtoMember(82)]
    public string OptionDesc { get; set; }

    [ProtoMember(83)]
    public string CustomerOrFirmDesc { get; set; }

    [ProtoMember(84)]
    public string CoveredOrUncoveredDesc { get; set; }

    [ProtoMember(85)]
    public int OpenClose { get; set; }

    [ProtoMember(86)]
    public string OptionSymbol { get; set; }

    [ProtoMember(87)]
    public DateTime ExpireTime { get; set; }

    [ProtoMember(88)]
    public bool IsOptionTrade { get; set; }

    [ProtoMember(89)]
    public bool IsComplexTrade { get; set; }

    [ProtoMember(90)]
    public string LegRefID { get; set; }

    [ProtoMember(91)]
    public int LegRatio { get; set; }

    [ProtoMember(92)]
    public string DebitCredit { get; set; }
}
