/*
 * Defines the message shapes that the client exchanges in protocol buffer format through
 * protobuf-net. They cover configuration records for channels, endpoints and environments, trading
 * records such as executions, locates and quotes, and reference data for firms, give-ups, logins
 * and schedules. The classes hold data only, with no logic, validation or shared state, so keeping
 * related fields consistent is up to the code that fills them. On the wire each property is
 * identified only by the integer in its ProtoMember attribute, never by its name. Those numbers,
 * and the ProtoInclude link between the two locate types, are the compatibility contract that both
 * sides of a connection must share.
 */
using ProtoBuf;
namespace Client.Communication.DTOs
{

/// <summary>
/// ProtoContract marks the class for protobuf-net serialization. A property without a ProtoMember
/// attribute is not written, so a new property needs a tag that is unique within its class before
/// it can travel.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class ProtocolChannelConfigurationDTO
{
	/// <summary>
	/// Tags only need to be unique within one class, which is why number 1 appears again in every
	/// other contract. Changing a tag or a property's type breaks reading of data written with the
	/// old layout, while renaming the property changes nothing on the wire.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Name { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Type { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string ProtocolChannelData { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ProtocolChannelID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string ConfigurationCode { get; set; }
} 

/// <summary>
/// A null string property is left out of the encoded message, and an absent field reads back as
/// null. A receiver therefore cannot tell "not sent" from "sent as null", though an empty string is
/// written and read back as empty.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class EndPointConfigurationDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Name { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Type { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string EndPoint_Data { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string EndPointID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string ConfigurationCode { get; set; }
	/// <summary>
	/// Nullable int lets absence survive the round trip: a null ThreadLimit is not written and
	/// reads back as null. By contrast, a plain int such as precedence at tag 20 cannot tell an
	/// unset value from zero.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(6)]
	public System.Nullable<int> ThreadLimit { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public System.Nullable<int> ZmqHighWatermark { get; set; }
	/// <summary>
	/// The Str-suffixed members carry their values as text, and this type does no parsing of them
	/// into times or selectors. Names stand as declared, since only tag 8 identifies this field on
	/// the wire.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string QueyTimeoutStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string HeartbeatIntervalStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string HeartbeatTimeoutStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public string EndPointTypeName { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public string RequestsKeySelectorStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public string ReplyKeySelectorStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(14)]
	public string ReplySeekInfoSelectorStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(15)]
	public string ReplyResponseSelectorStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(16)]
	public string RequestsTypeSelectorStr { get; set; }
	[ProtoBuf.ProtoMemberAttribute(17)]
	public string QueryIP { get; set; }
	[ProtoBuf.ProtoMemberAttribute(18)]
	public string StreamIP { get; set; }
	[ProtoBuf.ProtoMemberAttribute(19)]
	public string ProtocolChannelName { get; set; }
	/// <summary>
	/// Tag 20 is the highest in this contract, so a new member can take 21 or any other number not
	/// already used above.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(20)]
	public int precedence { get; set; }
} 

/// <summary>
/// Version bounds are plain strings, so this type applies no ordering or range check between
/// MinVersion and MaxVersion.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class EnvironmentsDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Name { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string MinVersion { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string MaxVersion { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ConfigurationCode { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string EnvironmentID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public string ID { get; set; }
} 

/// <summary>
/// Quantities here are decimal, which protobuf-net writes in its own decimal layout rather than as
/// a standard protocol buffer scalar. A peer outside .NET must decode that layout to read these
/// fields.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class ESCROWReconciliationDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string ID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Correspondent { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string Office { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string AccountNumber { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string AccountType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public string CompleteAccount { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public string Side { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string OptionSymbolDescription { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string ClOrderID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string UnderlyingSymbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public string BuyOrSell { get; set; }
	/// <summary>
	/// BreakEquityQuantity is stored exactly as given. This type never derives it from the expected
	/// and pledged quantities above.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(12)]
	public decimal TradeContractQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public decimal ExecutedTradeQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(14)]
	public decimal ExecutedAveragePrice { get; set; }
	[ProtoBuf.ProtoMemberAttribute(15)]
	public decimal ExpectedESCROWEquityQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(16)]
	public decimal OCCPledgeEquityQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(17)]
	public decimal BreakEquityQuantity { get; set; }
} 

/// <summary>
/// Shares its tag layout with GiveUpDTO (Name 1, Value 2, SeekInfo 3, ID 4), so bytes written from
/// one decode field for field into the other.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class ExecInstDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Name { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Value { get; set; }
	/// <summary>
	/// Because SeekInfo is a plain long, protobuf-net's default handling omits a zero value. A zero
	/// therefore reads back exactly as if the field had never been set.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(3)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ID { get; set; }
} 

/// <summary>
/// The widest contract, with tags running from 1 to 90 and gaps at 16, 44 and 88. A gap costs
/// nothing on the wire. A new member may use a skipped number, but any decoder that knows that
/// number will fill the member with whatever bytes arrive under it.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class ExecutionDTO
{
	/// <summary>
	/// Several quantity ideas appear more than once in different forms, such as LeavesQuantity here
	/// and LeavesQty at tag 39, plus the Fractional and Complete variants further down. Each is an
	/// independent field, and the type keeps no relation among them.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(1)]
	public long Quantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public long ExecutedQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public long LeavesQuantity { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string OrderID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public long QOrderID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public double Price { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public string Symbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string Side { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string Account { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string ID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public string Status { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public long Workable { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public string Time { get; set; }
	[ProtoBuf.ProtoMemberAttribute(14)]
	public string Text { get; set; }
	/// <summary>
	/// PercentExecuted is stored rather than computed from ExecutedQuantity and Quantity. If a
	/// sender fills only some of these fields, the values can disagree.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(15)]
	public decimal PercentExecuted { get; set; }
	/// <summary>
	/// TransactTime, like TradeDate at tag 45, is a DateTime, which protobuf-net writes using its
	/// own date-time layout rather than a plain protocol buffer scalar.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(17)]
	public System.DateTime TransactTime { get; set; }
	[ProtoBuf.ProtoMemberAttribute(18)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(19)]
	public string OrdStatus { get; set; }
	[ProtoBuf.ProtoMemberAttribute(20)]
	public string TargetLocationID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(21)]
	public string OriginatingUserDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(22)]
	public string ClientID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(23)]
	public string ExecBroker { get; set; }
	[ProtoBuf.ProtoMemberAttribute(24)]
	public string TimeInForce { get; set; }
	[ProtoBuf.ProtoMemberAttribute(25)]
	public string Rule80A { get; set; }
	[ProtoBuf.ProtoMemberAttribute(26)]
	public string OrdType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(27)]
	public long OrderQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(28)]
	public long ParentOrderid { get; set; }
	[ProtoBuf.ProtoMemberAttribute(29)]
	public string Destination { get; set; }
	[ProtoBuf.ProtoMemberAttribute(30)]
	public string DestinationDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(31)]
	public string SettlmntTyp { get; set; }
	[ProtoBuf.ProtoMemberAttribute(32)]
	public string OrigClOrdID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(33)]
	public string ExecRefID { get; set; }
	/// <summary>
	/// Price types are mixed in this contract. Price and StrikePrice are double, while LastPx,
	/// AvgPx and the Complete prices are decimal, so copying between them converts the type and may
	/// round the value.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(34)]
	public decimal LastPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(35)]
	public string ExecID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(36)]
	public string ExecType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(37)]
	public string ExecTransType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(38)]
	public string ExecTransTypeDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(39)]
	public long LeavesQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(40)]
	public long LastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(41)]
	public long CumQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(42)]
	public decimal AvgPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(43)]
	public long ChangedShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(45)]
	public System.DateTime TradeDate { get; set; }
	[ProtoBuf.ProtoMemberAttribute(46)]
	public string ExternalClordid { get; set; }
	[ProtoBuf.ProtoMemberAttribute(47)]
	public string ExternalExecid { get; set; }
	[ProtoBuf.ProtoMemberAttribute(48)]
	public string PositionKey { get; set; }
	[ProtoBuf.ProtoMemberAttribute(49)]
	public string BoothID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(50)]
	public string SymbolSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(51)]
	public string SymbolWithoutSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(52)]
	public long ExecSeq { get; set; }
	[ProtoBuf.ProtoMemberAttribute(53)]
	public string SideDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(54)]
	public long FractionalQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(55)]
	public decimal DollarValue { get; set; }
	[ProtoBuf.ProtoMemberAttribute(56)]
	public string LinkCustomerIDs { get; set; }
	[ProtoBuf.ProtoMemberAttribute(57)]
	public string BlockedOrderID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(58)]
	public string BlockedExecID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(59)]
	public long FractionalLeavesQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(60)]
	public long FractionalCumQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(61)]
	public long FractionalLastShares { get; set; }
	/// <summary>
	/// IsBlockFill defaults to false, and a false value reads back the same whether it was sent or
	/// omitted.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(62)]
	public bool IsBlockFill { get; set; }
	[ProtoBuf.ProtoMemberAttribute(63)]
	public decimal ExecutionTradeFee { get; set; }
	[ProtoBuf.ProtoMemberAttribute(64)]
	public decimal ExecutionCommission { get; set; }
	[ProtoBuf.ProtoMemberAttribute(65)]
	public string MaturityMonthYear { get; set; }
	[ProtoBuf.ProtoMemberAttribute(66)]
	public int MaturityDay { get; set; }
	[ProtoBuf.ProtoMemberAttribute(67)]
	public int PutOrCall { get; set; }
	[ProtoBuf.ProtoMemberAttribute(68)]
	public double StrikePrice { get; set; }
	[ProtoBuf.ProtoMemberAttribute(69)]
	public int CoveredOrUncovered { get; set; }
	[ProtoBuf.ProtoMemberAttribute(70)]
	public int CustomerOrFirm { get; set; }
	/// <summary>
	/// OptAttribute is a char, which protobuf-net carries as its numeric code rather than as a
	/// string.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(71)]
	public char OptAttribute { get; set; }
	[ProtoBuf.ProtoMemberAttribute(72)]
	public int OpenClose { get; set; }
	[ProtoBuf.ProtoMemberAttribute(73)]
	public string Selvatro { get; set; }
	[ProtoBuf.ProtoMemberAttribute(74)]
	public string OptionDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(75)]
	public string OptionsFields { get; set; }
	[ProtoBuf.ProtoMemberAttribute(76)]
	public string OptionsSymbolList { get; set; }
	[ProtoBuf.ProtoMemberAttribute(77)]
	public string OptionsSymbolSiries { get; set; }
	[ProtoBuf.ProtoMemberAttribute(78)]
	public string OptionSymbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(79)]
	public string CustomerOrFirmDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(80)]
	public string CoveredOrUncoveredDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(81)]
	public bool IsOptionTrade { get; set; }
	/// <summary>
	/// The Complete quantities are decimal and sit alongside the long whole-share and Fractional
	/// counts. This type does no arithmetic linking a Complete value to its whole and Fractional
	/// counterparts.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(82)]
	public decimal CompleteQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(83)]
	public decimal CompleteLeaveQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(84)]
	public decimal CompleteCumQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(85)]
	public decimal CompleteLastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(86)]
	public decimal CompleteAvgPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(87)]
	public decimal CompleteLastPx { get; set; }
	/// <summary>
	/// MaturityMonthYearDesc lives beside MaturityMonthYear at tag 65, and nothing here keeps the
	/// two in step.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(89)]
	public string MaturityMonthYearDesc { get; set; }
	/// <summary>
	/// ClOrdID at tag 90 is separate from OrigClOrdID at 32 and ExternalClordid at 46, so each must
	/// be set on its own.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(90)]
	public string ClOrdID { get; set; }
} 

/// <summary>
/// A smaller record whose members reuse many ExecutionDTO names but under different tags; for
/// example, tag 1 is QOrderID here but Quantity there. The two types are not wire compatible, so
/// bytes from one decode into the wrong members of the other.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class ExecutionInfoDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public long QOrderID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Side { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string ID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ExecutionID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string BoothID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public string SymbolSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public string SymbolWithoutSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string Symbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string Account { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string ClientID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public decimal LastPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public long LastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public string SideDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(14)]
	public long FractionalLastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(15)]
	public decimal CompleteLastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(16)]
	public decimal RemainingLastShares { get; set; }
	[ProtoBuf.ProtoMemberAttribute(17)]
	public string PositionKey { get; set; }
	/// <summary>
	/// SequenceNumber is an int, so it holds values only up to 2,147,483,647, unlike the long
	/// ExecSeq in ExecutionDTO.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(18)]
	public int SequenceNumber { get; set; }
	[ProtoBuf.ProtoMemberAttribute(19)]
	public bool IsOptionTrade { get; set; }
	[ProtoBuf.ProtoMemberAttribute(20)]
	public string OptionDesc { get; set; }
	[ProtoBuf.ProtoMemberAttribute(21)]
	public string MaturityMonthYear { get; set; }
	[ProtoBuf.ProtoMemberAttribute(22)]
	public int MaturityDay { get; set; }
	[ProtoBuf.ProtoMemberAttribute(23)]
	public int PutOrCall { get; set; }
	[ProtoBuf.ProtoMemberAttribute(24)]
	public double StrikePrice { get; set; }
	[ProtoBuf.ProtoMemberAttribute(25)]
	public string OptionSymbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(26)]
	public int OpenClose { get; set; }
	[ProtoBuf.ProtoMemberAttribute(27)]
	public string MaturityMonthYearDesc { get; set; }
} 

/// <summary>
/// Holds the firm's details. FirmRelationWithDTO below carries the same FirmID paired with a
/// RecordID, but without the name or risk flag.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class FirmDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string FirmID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string FirmName { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string VtID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string IMID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public string ID { get; set; }
	/// <summary>
	/// IsRiskEnabled defaults to false when it is omitted from a message.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(7)]
	public bool IsRiskEnabled { get; set; }
} 

[ProtoBuf.ProtoContractAttribute()]
public class FirmRelationWithDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string FirmID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string RecordID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ID { get; set; }
} 

[ProtoBuf.ProtoContractAttribute()]
public class GiveUpDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Name { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string Value { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ID { get; set; }
} 

/// <summary>
/// Keeps the give-up Name and Value at tags 1 and 2 as GiveUpName and GiveUpValue, but inserts
/// RecordID at tag 3, which pushes SeekInfo and ID to 4 and 5. Unlike ExecInstDTO, this type does
/// not decode field for field into GiveUpDTO.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class GiveUpRelationWithDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string GiveUpName { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string GiveUpValue { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string RecordID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string ID { get; set; }
} 

/// <summary>
/// Ask, bid and last sizes are int, while Volume and Volume30d are long. Size at tag 10 is a
/// separate string, and TradeTime is text rather than a DateTime.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class L1QuoteDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Symbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public double Ask { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public int AskSize { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public double Bid { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public int BidSize { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public double Last { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public int LastSize { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string TradeTime { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string TradeExchange { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string Size { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public double Change { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public double Open { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public double Close { get; set; }
	[ProtoBuf.ProtoMemberAttribute(14)]
	public double High { get; set; }
	[ProtoBuf.ProtoMemberAttribute(15)]
	public double Low { get; set; }
	[ProtoBuf.ProtoMemberAttribute(16)]
	public long Volume { get; set; }
	[ProtoBuf.ProtoMemberAttribute(17)]
	public long Volume30d { get; set; }
	[ProtoBuf.ProtoMemberAttribute(18)]
	public long SeekInfo { get; set; }
} 

/// <summary>
/// Its tags 1 to 13 do not clash with the base class's tags 1 to 16, because protobuf-net writes
/// the derived members inside a nested message under the base's tag 500.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class LocateDetailsDTO : LocateSummaryDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string OrdType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string QuoteReqID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string OrdStatus { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public long OrderQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public double OfferPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public long OfferSize { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public long CumQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public decimal AvgPx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string StatusDesc { get; set; }
	/// <summary>
	/// OrdRejReason is an int defaulting to zero, so an absent reason and a reason of zero read the
	/// same.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(10)]
	public int OrdRejReason { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public string TransactionStatus { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public string TimeInForce { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public string Text { get; set; }
} 

/// <summary>
/// ProtoInclude with tag 500 registers LocateDetailsDTO as a subtype, so 500 must stay unused by
/// this class's own members. Deserializing as LocateSummaryDTO yields a LocateDetailsDTO instance
/// when that nested part is present, and changing 500 breaks reading of details encoded earlier.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
[ProtoBuf.ProtoIncludeAttribute(500, typeof(LocateDetailsDTO))]
public class LocateSummaryDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public long SeekInfo { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string ID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string SymbolWithoutSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string Symbol { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string SymbolSfx { get; set; }
	[ProtoBuf.ProtoMemberAttribute(6)]
	public System.DateTime TransactTime { get; set; }
	[ProtoBuf.ProtoMemberAttribute(7)]
	public string ClientID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string Account { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public string LocateClientID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string Trader { get; set; }
	[ProtoBuf.ProtoMemberAttribute(11)]
	public string LocateType { get; set; }
	[ProtoBuf.ProtoMemberAttribute(12)]
	public string BoothID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(13)]
	public string OriginatingUserDesc { get; set; }
	/// <summary>
	/// EtbQty, TotalLocatedQty and LocateQtyConsumed are separate counts, and no remaining quantity
	/// is derived from them here.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(14)]
	public long EtbQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(15)]
	public long TotalLocatedQty { get; set; }
	[ProtoBuf.ProtoMemberAttribute(16)]
	public long LocateQtyConsumed { get; set; }
} 

/// <summary>
/// ComputerIdentifier, ClientIdentifier and Version are free text, and this type compares or checks
/// none of them.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class LoggedInUsersDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string User { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string BoothID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(3)]
	public string ComputerIdentifier { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ClientIdentifier { get; set; }
	[ProtoBuf.ProtoMemberAttribute(5)]
	public string Text { get; set; }
	/// <summary>
	/// LastLogin is a TimeSpan rather than a DateTime, with the calendar day held separately in
	/// Date at tag 9. protobuf-net encodes both with its own layouts.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(6)]
	public System.TimeSpan LastLogin { get; set; }
	/// <summary>
	/// IsActive reads back as false when it is omitted, the same as an explicit false.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(7)]
	public bool IsActive { get; set; }
	[ProtoBuf.ProtoMemberAttribute(8)]
	public string ID { get; set; }
	[ProtoBuf.ProtoMemberAttribute(9)]
	public System.DateTime Date { get; set; }
	[ProtoBuf.ProtoMemberAttribute(10)]
	public string Version { get; set; }
} 

/// <summary>
/// Pairs a user and booth with a logout time; ID at tag 4 is the only identifier carried.
/// </summary>
[ProtoBuf.ProtoContractAttribute()]
public class LogInOutScheduleDTO
{
	[ProtoBuf.ProtoMemberAttribute(1)]
	public string Username { get; set; }
	[ProtoBuf.ProtoMemberAttribute(2)]
	public string BoothID { get; set; }
	/// <summary>
	/// LogOutTime is a TimeSpan, and nothing here limits it to a single day. Negative values or
	/// values of 24 hours or more are carried exactly as given.
	/// </summary>
	[ProtoBuf.ProtoMemberAttribute(3)]
	public System.TimeSpan LogOutTime { get; set; }
	[ProtoBuf.ProtoMemberAttribute(4)]
	public string ID { get; set; }
} 
}
