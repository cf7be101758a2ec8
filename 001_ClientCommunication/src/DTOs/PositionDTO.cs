/*
 * Describes one position as a protobuf-net message: identifiers, execution and order totals for
 * the position and the day, realized and unrealized PnL, and option contract fields. Whole-share
 * totals are long, while their fractional and complete counterparts are decimal, and nothing here
 * keeps them consistent.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class PositionDTO
{
	[ProtoMember(1)] public string Currency { get; set; }

	[ProtoMember(2)] public string ExchangeName { get; set; }

	[ProtoMember(3)] public string ExchangeID { get; set; }

	[ProtoMember(4)] public string Symbol { get; set; }

	[ProtoMember(5)] public string Rule80A { get; set; }

	/// <summary>
	/// PositionOperation and PositionSide are bare ints with no enum here, and an omitted value
	/// reads as 0.
	/// </summary>
	[ProtoMember(6)] public int PositionOperation { get; set; }

	[ProtoMember(7)] public int PositionSide { get; set; }

	[ProtoMember(8)] public string PositionString { get; set; }

	/// <summary>
	/// ParentOrdPrice and StrikePrice are double, while AvgPrice and the other prices and amounts
	/// are decimal, so arithmetic across them needs a cast.
	/// </summary>
	[ProtoMember(9)] public double ParentOrdPrice { get; set; }

	[ProtoMember(10)] public long ParentOrdQty { get; set; }

	[ProtoMember(11)] public decimal AvgPrice { get; set; }

	[ProtoMember(12)] public string ClientID { get; set; }

	[ProtoMember(13)] public decimal TotDollarOfTrade { get; set; }

	/// <summary>
	/// ExecQty, TotalBuyOrderQty and TotalSellOrderQty are long. The QtyFrac fields and the
	/// Complete fields at tags 30 to 35 are separate decimal fields, set independently.
	/// </summary>
	[ProtoMember(14)] public long ExecQty { get; set; }

	[ProtoMember(15)] public decimal RealizedPnL { get; set; }

	[ProtoMember(16)] public decimal UnRealizedPnL { get; set; }

	[ProtoMember(17)] public long OpenQty { get; set; }

	[ProtoMember(18)] public long TotalBuyOrderQty { get; set; }

	[ProtoMember(19)] public long TotalSellOrderQty { get; set; }

	[ProtoMember(20)] public decimal BuyAvgPx { get; set; }

	[ProtoMember(21)] public decimal SellAvgPx { get; set; }

	[ProtoMember(22)] public string ID { get; set; }

	[ProtoMember(23)] public string BoothID { get; set; }

	[ProtoMember(24)] public string Account { get; set; }

	[ProtoMember(25)] public string SymbolSfx { get; set; }

	[ProtoMember(26)] public string SymbolWithoutSfx { get; set; }

	[ProtoMember(27)] public long SeekInfo { get; set; }

	[ProtoMember(28)] public string Comment { get; set; }

	[ProtoMember(29)] public string OriginatingUserDesc { get; set; }

	[ProtoMember(30)] public decimal TotalBuyOrderQtyFrac { get; set; }

	[ProtoMember(31)] public decimal TotalSellOrderQtyFrac { get; set; }

	[ProtoMember(32)] public decimal ExecQtyFrac { get; set; }

	[ProtoMember(33)] public decimal CompleteExecQty { get; set; }

	[ProtoMember(34)] public decimal CompleteTotalBuyOrderQty { get; set; }

	[ProtoMember(35)] public decimal CompleteTotalSellOrderQty { get; set; }

	[ProtoMember(36)] public decimal CompleteDaySellShortOrderQty { get; set; }

	[ProtoMember(37)] public decimal CompleteDaySellLongOrderQty { get; set; }

	[ProtoMember(38)] public decimal CompleteDayBuyOrderQty { get; set; }

	/// <summary>
	/// Each Day amount and average price is sent as given. For example, a DayBuyOrderAmount of 1000
	/// with a CompleteDayBuyOrderQty of 10 does not set DayBuyOrderAvgPrice to 100 here.
	/// </summary>
	[ProtoMember(39)] public decimal DaySellShortOrderAmount { get; set; }

	[ProtoMember(40)] public decimal DaySellLongOrderAmount { get; set; }

	[ProtoMember(41)] public decimal DayBuyOrderAmount { get; set; }

	[ProtoMember(42)] public decimal DaySellShortOrderAvgPrice { get; set; }

	[ProtoMember(43)] public decimal DaySellLongOrderAvgPrice { get; set; }

	[ProtoMember(44)] public decimal DayBuyOrderAvgPrice { get; set; }

	[ProtoMember(45)] public string OptionDesc { get; set; }

	/// <summary>
	/// Tag 46 is unassigned, so OptionDesc at 45 is followed by this field at 47.
	/// </summary>
	[ProtoMember(47)] public string OptionsFields { get; set; }

	[ProtoMember(48)] public string OptionSymbol { get; set; }

	[ProtoMember(49)] public bool IsOptionTrade { get; set; }

	[ProtoMember(50)] public string MaturityMonthYear { get; set; }

	[ProtoMember(51)] public int MaturityDay { get; set; }

	[ProtoMember(52)] public int PutOrCall { get; set; }

	[ProtoMember(53)] public double StrikePrice { get; set; }

	/// <summary>
	/// Begin and End are plain ints that read as 0 when absent.
	/// </summary>
	[ProtoMember(54)] public int Begin { get; set; }

	[ProtoMember(55)] public int End { get; set; }

	[ProtoMember(56)] public string MaturityMonthYearDesc { get; set; }
}
