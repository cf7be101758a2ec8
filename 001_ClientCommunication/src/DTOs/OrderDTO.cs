/*
 * Describes one order as a wide protobuf-net message with quantities, prices, routing and
 * descriptive text, fractional and options fields, and complex-trade legs. Several quantities
 * appear more than once, under different tags and types. The class keeps none of them in step, so
 * whoever fills it must set each copy it relies on.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class OrderDTO
{
	/// <summary>
	/// protobuf-net creates an instance through a parameterless constructor before it fills the
	/// properties. Removing this one while adding other constructors would break deserialization.
	/// </summary>
	public OrderDTO()
	{
	}

    #region Properties
    /// <summary>
    /// Quantity, OrderQty, FractionalQty and CompleteQty are separate fields (long, long, long and
    /// decimal), and no setter copies values between them.
    /// </summary>
    [ProtoMember(1)]
	public long Quantity { get; set; }
	
	[ProtoMember(2)]
	public long MaxFloor { get; set; }
	
	/// <summary>
	/// ExecutedQuantity, LeavesQuantity and Workable have similar-named fields at tags 46, 48 and
	/// 47 (CumQty, LeavesQty and WorkableQty). Each is read and written on its own.
	/// </summary>
	[ProtoMember(3)]
	public long ExecutedQuantity { get; set; }
	
	[ProtoMember(4)]
	public long LeavesQuantity { get; set; }
	
	[ProtoMember(5)]
	public string OrderID { get; set; }
	
	[ProtoMember(6)]
	public long QOrderID { get; set; }
	
	/// <summary>
	/// Price and StrikePrice are double, while StopPx, AvgPx, Commission and DollarValue are
	/// decimal, so convert one side before comparing them.
	/// </summary>
	[ProtoMember(7)]
	public double Price { get; set; }
	
	[ProtoMember(8)]
	public string Symbol { get; set; }
	
	[ProtoMember(9)]
	public string SideDesc { get; set; }
	
	[ProtoMember(10)]
	public string Account { get; set; }
	
	[ProtoMember(11)]
	public string ID { get; set; }
	
	/// <summary>
	/// A bare int. StatusDesc at tag 44 is separate text and is not derived from it.
	/// </summary>
	[ProtoMember(12)]
	public int Status { get; set; }
	
	[ProtoMember(13)]
	public long Workable { get; set; }
	
	[ProtoMember(14)]
	public string Time { get; set; }
	
	[ProtoMember(15)]
	public string Text { get; set; }
	
	[ProtoMember(16)]
	public decimal PercentExecuted { get; set; }
	
	[ProtoMember(17)]
	public string Side { get; set; }
	
	[ProtoMember(18)]
	public long OrderQty { get; set; }
	
	[ProtoMember(19)]
	public string Destination { get; set; }
	
	[ProtoMember(20)]
	public string DestinationDesc { get; set; }
	
	[ProtoMember(21)]
	public string CommType { get; set; }
	
	[ProtoMember(22)]
	public string OriginatingUserDesc { get; set; }
	
	[ProtoMember(23)]
	public string OrdType { get; set; }
	
	[ProtoMember(24)]
	public decimal StopPx { get; set; }
	
	[ProtoMember(25)]
	public string TimeInForce { get; set; }

	[ProtoMember(26)]
	public string Rule80A { get; set; }

	/// <summary>
	/// TransactTime and ExpireTime are DateTime.MinValue when not sent, because nothing here
	/// initializes them.
	/// </summary>
	[ProtoMember(27)]
	public DateTime TransactTime { get; set; }

	[ProtoMember(28)]
	public string ClientID { get; set; }

	[ProtoMember(29)]
	public long SeekInfo { get; set; }

	[ProtoMember(30)]
	public string OatsInst { get; set; }

	[ProtoMember(31)]
	public string OrdertypeInst { get; set; }

	[ProtoMember(32)]
	public string HandlInst { get; set; }
	
	[ProtoMember(33)]
	public bool IsAccepted { get; set; }
	
	[ProtoMember(34)]
	public string ClOrdID { get; set; }
	
	[ProtoMember(35)]
	public string SettlmntTyp { get; set; }
	
	[ProtoMember(36)]
	public string ExecInst { get; set; }

	[ProtoMember(37)]
	public decimal Commission { get; set; }

	[ProtoMember(38)]
	public string TargetLocationID { get; set; }

	[ProtoMember(39)]
	public string TIFDesc { get; set; }

	[ProtoMember(40)]
	public string AccountTypeDesc { get; set; }
	
	[ProtoMember(41)]
	public string SettlementTypeDesc { get; set; }
	
	[ProtoMember(42)]
	public string CommisionTypeDesc { get; set; }
	
	[ProtoMember(43)]
	public string OrderTypeDesc { get; set; }
	
	[ProtoMember(44)]
	public string StatusDesc { get; set; }
	
	[ProtoMember(45)]
	public decimal AvgPx { get; set; }
	
	[ProtoMember(46)]
	public long CumQty { get; set; }
	
	[ProtoMember(47)]
	public long WorkableQty { get; set; }
	
	[ProtoMember(48)]
	public long LeavesQty { get; set; }
	
	[ProtoMember(49)]
	public string OrderRouteStatus { get; set; }
	
	[ProtoMember(50)]
	public string BoothID { get; set; }
	
	[ProtoMember(51)]
	public string PositionKey { get; set; }
	
	[ProtoMember(52)]
	public string SymbolSfx { get; set; }
	
	[ProtoMember(53)]
	public string SymbolWithoutSfx { get; set; }
	
	[ProtoMember(54)]
	public string ComplianceId { get; set; }
	
	[ProtoMember(55)]
	public string ExternalClordid { get; set; }

	[ProtoMember(56)]
	public long FractionalQty { get; set; }
	
	[ProtoMember(57)]
	public decimal DollarValue { get; set; }

	[ProtoMember(58)]
	public string LinkCustomerIDs { get; set; }
	
	[ProtoMember(59)]
	public string BlockedOrderID { get; set; }
	
	[ProtoMember(60)]
	public long FractionalLeavesQty { get; set; }

	[ProtoMember(61)]
	public long FractionalCumQty { get; set; }

	[ProtoMember(62)]
	public decimal FractionalAvgPx { get; set; }

	[ProtoMember(63)]
	public string MarketData { get; set; }
	
	[ProtoMember(64)]
	public decimal OrderTradeFee { get; set; }

	[ProtoMember(65)]
	public decimal OrderCommission { get; set; }
	
	[ProtoMember(66)]
	public string MaturityMonthYear { get; set; }

	[ProtoMember(67)]
	public int MaturityDay { get; set; }

	[ProtoMember(68)]
	public int PutOrCall { get; set; }
	
	[ProtoMember(69)]
	public double StrikePrice { get; set; }

	[ProtoMember(70)]
	public int CoveredOrUncovered { get; set; }

	[ProtoMember(71)]
	public int CustomerOrFirm { get; set; }

	/// <summary>
	/// OptAttribute and BoothIdent are char, so when absent they read as the character with code
	/// zero.
	/// </summary>
	[ProtoMember(72)]
	public char OptAttribute { get; set; }

	[ProtoMember(73)]
	public int OpenClose { get; set; }
	
	[ProtoMember(74)]
	public string Selvatro { get; set; }
	
	[ProtoMember(75)]
	public string OptionDesc { get; set; }

	[ProtoMember(76)]
	public string OptionsFields { get; set; }
	
	/// <summary>
	/// Tag 77 is unassigned and numbering resumes at 78. Numbers need not be contiguous, but each
	/// must stay unique within the class, or protobuf-net rejects the type.
	/// </summary>
	[ProtoMember(78)]
	public string ComplexLegInfo { get; set; }

	[ProtoMember(79)]
	public string ComplexOrderFields { get; set; }

	/// <summary>
	/// Comes back null, not empty, when the sender has no legs, because an empty list writes
	/// nothing and the property has no initializer.
	/// </summary>
	[ProtoMember(80)]
	public List<ComplexLegDTO> ComplexLegs { get; set; }

	/// <summary>
	/// IsComplexTrade and IsOptionTrade are independent flags. Nothing ties them to whether
	/// ComplexLegs or the option fields are set.
	/// </summary>
	[ProtoMember(81)]
	public bool IsComplexTrade { get; set; }
	
	[ProtoMember(82)]
	public string OptionsSymbolList { get; set; }

	[ProtoMember(83)]
	public string OptionsSymbolSiries { get; set; }
	
	[ProtoMember(84)]
	public string OptionSymbol { get; set; }

	[ProtoMember(85)]
	public string ExecBroker { get; set; }

	[ProtoMember(86)]
	public string CustomerOrFirmDesc { get; set; }

	[ProtoMember(87)]
	public string CoveredOrUncoveredDesc { get; set; }

	[ProtoMember(88)]
	public bool IsOptionTrade { get; set; }

	[ProtoMember(89)]
	public string OrderExtraFields { get; set; }

	/// <summary>
	/// These decimal Complete quantities sit beside the long counts above and are not computed from
	/// them.
	/// </summary>
	[ProtoMember(90)]
	public decimal CompleteQty { get; set; }

	[ProtoMember(91)]
	public decimal CompleteLeaveQty { get; set; }

	[ProtoMember(92)]
	public decimal CompleteCumQty { get; set; }

	[ProtoMember(93)]
	public decimal CompleteAvgPx { get; set; }
	
	[ProtoMember(94)]
	public DateTime ExpireTime { get; set; }
	
	[ProtoMember(95)]
	public string MaturityMonthYearDesc { get; set; }
	
	[ProtoMember(96)]
	public string OrigClOrdID { get; set; }

	/// <summary>
	/// A long, like QOrderID, unlike the string OrderID and ClOrdID.
	/// </summary>
	[ProtoMember(97)]
	public long ParentOrderid { get; set; }
	
	[ProtoMember(98)]
	public char BoothIdent { get; set; }
	
	#endregion
}
