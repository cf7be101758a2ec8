/*
 * Holds one order as a flat set of bindable properties, each backed by its own private field and
 * set through DevExpress BindableBase.SetValue, which takes the property name from the caller.
 * Renaming a property therefore also renames its change notification and the name any by-name
 * mapping matches. Many values appear more than once: as a code and a text (Status and
 * StatusDesc), or as a count in more than one form (Quantity and OrderQty, long whole counts and
 * decimal Complete counts). Every one of these is set on its own, and none is derived from
 * another. Only IsFractional and IsEvenComplex are computed, reading CompleteQty, IsComplexTrade,
 * Side and Price on each call, and no PropertyChanged is raised for them when those inputs change.
 */
using DevExpress.Mvvm;

namespace Client.LibBO.Transactional;

/// <summary>
/// Bindable order row with the members of the order message, so the message maps onto it by name.
/// Each setter raises PropertyChanged only when the value differs.
/// </summary>
public class Order : BindableBase
{
    /// <summary>
    /// A long, like the other whole-unit counts here; only the decimal CompleteQty,
    /// CompleteLeaveQty, CompleteCumQty and CompleteAvgPx can hold a part below one, and
    /// CompleteQty is the one IsFractional reads.
    /// </summary>
    private long _Quantity;
    public long Quantity { get => _Quantity; set => SetValue(ref _Quantity, value); }

    private long _MaxFloor;
    public long MaxFloor { get => _MaxFloor; set => SetValue(ref _MaxFloor, value); }

    /// <summary>
    /// Stored apart from CumQty and PercentExecuted; setting it changes neither, so a view bound to
    /// those keeps showing their last assigned values.
    /// </summary>
    private long _ExecutedQuantity;
    public long ExecutedQuantity { get => _ExecutedQuantity; set => SetValue(ref _ExecutedQuantity, value); }

    private long _LeavesQuantity;
    public long LeavesQuantity { get => _LeavesQuantity; set => SetValue(ref _LeavesQuantity, value); }

    /// <summary>
    /// A string, unlike the long QOrderID and ParentOrderid; the three are set separately and
    /// nothing here checks that they agree.
    /// </summary>
    private string _OrderID;
    public string OrderID { get => _OrderID; set => SetValue(ref _OrderID, value); }

    private long _QOrderID;
    public long QOrderID { get => _QOrderID; set => SetValue(ref _QOrderID, value); }

    /// <summary>
    /// A double, while StopPx, AvgPx and the fee and commission members are decimal, so moving a
    /// value between them needs an explicit cast, and a double-to-decimal cast throws
    /// OverflowException for NaN, infinity or values beyond decimal's range. IsEvenComplex compares
    /// this with 0 exactly, so a computed 1e-12 does not count as zero.
    /// </summary>
    private double _Price;
    public double Price { get => _Price; set => SetValue(ref _Price, value); }

    private string _Symbol;
    public string Symbol { get => _Symbol; set => SetValue(ref _Symbol, value); }

    private string _SideDesc;
    public string SideDesc { get => _SideDesc; set => SetValue(ref _SideDesc, value); }

    private string _Account;
    public string Account { get => _Account; set => SetValue(ref _Account, value); }

    private string _ID;
    public string ID { get => _ID; set => SetValue(ref _ID, value); }

    /// <summary>
    /// Numeric code; StatusDesc is a separate string that is not refreshed when this changes, so
    /// both must be assigned to keep a row consistent.
    /// </summary>
    private int _Status;
    public int Status { get => _Status; set => SetValue(ref _Status, value); }

    private long _Workable;
    public long Workable { get => _Workable; set => SetValue(ref _Workable, value); }

    /// <summary>
    /// A string, separate from the DateTime TransactTime and ExpireTime; no parsing or formatting
    /// links them.
    /// </summary>
    private string _Time;
    public string Time { get => _Time; set => SetValue(ref _Time, value); }

    private string _Text;
    public string Text { get => _Text; set => SetValue(ref _Text, value); }

    /// <summary>
    /// Not computed here: with ExecutedQuantity 25 and Quantity 100 it keeps whatever was last
    /// assigned until it is set.
    /// </summary>
    private decimal _PercentExecuted;
    public decimal PercentExecuted { get => _PercentExecuted; set => SetValue(ref _PercentExecuted, value); }

    /// <summary>
    /// IsEvenComplex compares this ordinally with "5", so null, "05" or "5 " with a trailing space
    /// all make that property false; SideDesc is not filled from it.
    /// </summary>
    private string _Side;
    public string Side { get => _Side; set => SetValue(ref _Side, value); }

    /// <summary>
    /// Separate storage from Quantity, just as LeavesQty is from LeavesQuantity and WorkableQty
    /// from Workable; each pair is set on its own and the two may differ.
    /// </summary>
    private long _OrderQty;
    public long OrderQty { get => _OrderQty; set => SetValue(ref _OrderQty, value); }

    private string _Destination;
    public string Destination { get => _Destination; set => SetValue(ref _Destination, value); }

    private string _DestinationDesc;
    public string DestinationDesc { get => _DestinationDesc; set => SetValue(ref _DestinationDesc, value); }

    private string _CommType;
    public string CommType { get => _CommType; set => SetValue(ref _CommType, value); }

    private string _OriginatingUserDesc;
    public string OriginatingUserDesc { get => _OriginatingUserDesc; set => SetValue(ref _OriginatingUserDesc, value); }

    private string _OrdType;
    public string OrdType { get => _OrdType; set => SetValue(ref _OrdType, value); }

    private decimal _StopPx;
    public decimal StopPx { get => _StopPx; set => SetValue(ref _StopPx, value); }

    private string _TimeInForce;
    public string TimeInForce { get => _TimeInForce; set => SetValue(ref _TimeInForce, value); }

    private string _Rule80A;
    public string Rule80A { get => _Rule80A; set => SetValue(ref _Rule80A, value); }

    /// <summary>
    /// Holds DateTime.MinValue until assigned, not null, so an unset time can only be told apart by
    /// that value.
    /// </summary>
    private DateTime _TransactTime;
    public DateTime TransactTime { get => _TransactTime; set => SetValue(ref _TransactTime, value); }

    private string _ClientID;
    public string ClientID { get => _ClientID; set => SetValue(ref _ClientID, value); }

    private long _SeekInfo;
    public long SeekInfo { get => _SeekInfo; set => SetValue(ref _SeekInfo, value); }

    private string _OatsInst;
    public string OatsInst { get => _OatsInst; set => SetValue(ref _OatsInst, value); }

    private string _OrdertypeInst;
    public string OrdertypeInst { get => _OrdertypeInst; set => SetValue(ref _OrdertypeInst, value); }

    private string _HandlInst;
    public string HandlInst { get => _HandlInst; set => SetValue(ref _HandlInst, value); }

    /// <summary>
    /// False until set; SetValue sees no change when false is assigned to a new order and raises no
    /// PropertyChanged, which holds for any default value assigned to a fresh instance.
    /// </summary>
    private bool _IsAccepted;
    public bool IsAccepted { get => _IsAccepted; set => SetValue(ref _IsAccepted, value); }

    private string _ClOrdID;
    public string ClOrdID { get => _ClOrdID; set => SetValue(ref _ClOrdID, value); }

    private string _SettlmntTyp;
    public string SettlmntTyp { get => _SettlmntTyp; set => SetValue(ref _SettlmntTyp, value); }

    private string _ExecInst;
    public string ExecInst { get => _ExecInst; set => SetValue(ref _ExecInst, value); }

    private decimal _Commission;
    public decimal Commission { get => _Commission; set => SetValue(ref _Commission, value); }

    private string _TargetLocationID;
    public string TargetLocationID { get => _TargetLocationID; set => SetValue(ref _TargetLocationID, value); }

    private string _TIFDesc;
    public string TIFDesc { get => _TIFDesc; set => SetValue(ref _TIFDesc, value); }

    private string _AccountTypeDesc;
    public string AccountTypeDesc { get => _AccountTypeDesc; set => SetValue(ref _AccountTypeDesc, value); }

    private string _SettlementTypeDesc;
    public string SettlementTypeDesc { get => _SettlementTypeDesc; set => SetValue(ref _SettlementTypeDesc, value); }

    private string _CommisionTypeDesc;
    public string CommisionTypeDesc { get => _CommisionTypeDesc; set => SetValue(ref _CommisionTypeDesc, value); }

    private string _OrderTypeDesc;
    public string OrderTypeDesc { get => _OrderTypeDesc; set => SetValue(ref _OrderTypeDesc, value); }

    private string _StatusDesc;
    public string StatusDesc { get => _StatusDesc; set => SetValue(ref _StatusDesc, value); }

    private decimal _AvgPx;
    public decimal AvgPx { get => _AvgPx; set => SetValue(ref _AvgPx, value); }

    private long _CumQty;
    public long CumQty { get => _CumQty; set => SetValue(ref _CumQty, value); }

    private long _WorkableQty;
    public long WorkableQty { get => _WorkableQty; set => SetValue(ref _WorkableQty, value); }

    private long _LeavesQty;
    public long LeavesQty { get => _LeavesQty; set => SetValue(ref _LeavesQty, value); }

    private string _OrderRouteStatus;
    public string OrderRouteStatus { get => _OrderRouteStatus; set => SetValue(ref _OrderRouteStatus, value); }

    private string _BoothID;
    public string BoothID { get => _BoothID; set => SetValue(ref _BoothID, value); }

    private string _PositionKey;
    public string PositionKey { get => _PositionKey; set => SetValue(ref _PositionKey, value); }

    private string _SymbolSfx;
    public string SymbolSfx { get => _SymbolSfx; set => SetValue(ref _SymbolSfx, value); }

    private string _SymbolWithoutSfx;
    public string SymbolWithoutSfx { get => _SymbolWithoutSfx; set => SetValue(ref _SymbolWithoutSfx, value); }

    private string _ComplianceId;
    public string ComplianceId { get => _ComplianceId; set => SetValue(ref _ComplianceId, value); }

    private string _ExternalClordid;
    public string ExternalClordid { get => _ExternalClordid; set => SetValue(ref _ExternalClordid, value); }

    /// <summary>
    /// FractionalQty, FractionalLeavesQty and FractionalCumQty are long and hold whole numbers
    /// only, while FractionalAvgPx is decimal; none of them is derived from Quantity or CompleteQty
    /// here.
    /// </summary>
    private long _FractionalQty;
    public long FractionalQty { get => _FractionalQty; set => SetValue(ref _FractionalQty, value); }

    private decimal _DollarValue;
    public decimal DollarValue { get => _DollarValue; set => SetValue(ref _DollarValue, value); }

    private string _LinkCustomerIDs;
    public string LinkCustomerIDs { get => _LinkCustomerIDs; set => SetValue(ref _LinkCustomerIDs, value); }

    private string _BlockedOrderID;
    public string BlockedOrderID { get => _BlockedOrderID; set => SetValue(ref _BlockedOrderID, value); }

    private long _FractionalLeavesQty;
    public long FractionalLeavesQty { get => _FractionalLeavesQty; set => SetValue(ref _FractionalLeavesQty, value); }

    private long _FractionalCumQty;
    public long FractionalCumQty { get => _FractionalCumQty; set => SetValue(ref _FractionalCumQty, value); }

    private decimal _FractionalAvgPx;
    public decimal FractionalAvgPx { get => _FractionalAvgPx; set => SetValue(ref _FractionalAvgPx, value); }

    private string _MarketData;
    public string MarketData { get => _MarketData; set => SetValue(ref _MarketData, value); }

    /// <summary>
    /// Stored beside Commission; the two are not summed or compared with it here.
    /// </summary>
    private decimal _OrderTradeFee;
    public decimal OrderTradeFee { get => _OrderTradeFee; set => SetValue(ref _OrderTradeFee, value); }

    private decimal _OrderCommission;
    public decimal OrderCommission { get => _OrderCommission; set => SetValue(ref _OrderCommission, value); }

    private string _MaturityMonthYear;
    public string MaturityMonthYear { get => _MaturityMonthYear; set => SetValue(ref _MaturityMonthYear, value); }

    private int _MaturityDay;
    public int MaturityDay { get => _MaturityDay; set => SetValue(ref _MaturityDay, value); }

    private int _PutOrCall;
    public int PutOrCall { get => _PutOrCall; set => SetValue(ref _PutOrCall, value); }

    private double _StrikePrice;
    public double StrikePrice { get => _StrikePrice; set => SetValue(ref _StrikePrice, value); }

    /// <summary>
    /// CoveredOrUncovered and CustomerOrFirm are held as int rather than as an enum, so any int is
    /// accepted; CoveredOrUncoveredDesc and CustomerOrFirmDesc are separate strings not filled from
    /// them here.
    /// </summary>
    private int _CoveredOrUncovered;
    public int CoveredOrUncovered { get => _CoveredOrUncovered; set => SetValue(ref _CoveredOrUncovered, value); }

    private int _CustomerOrFirm;
    public int CustomerOrFirm { get => _CustomerOrFirm; set => SetValue(ref _CustomerOrFirm, value); }

    /// <summary>
    /// A char, so its unset value is '\0' rather than null or a space.
    /// </summary>
    private char _OptAttribute;
    public char OptAttribute { get => _OptAttribute; set => SetValue(ref _OptAttribute, value); }

    private int _OpenClose;
    public int OpenClose { get => _OpenClose; set => SetValue(ref _OpenClose, value); }

    private string _Selvatro;
    public string Selvatro { get => _Selvatro; set => SetValue(ref _Selvatro, value); }

    private string _OptionDesc;
    public string OptionDesc { get => _OptionDesc; set => SetValue(ref _OptionDesc, value); }

    private string _OptionsFields;
    public string OptionsFields { get => _OptionsFields; set => SetValue(ref _OptionsFields, value); }

    private string _ComplexLegInfo;
    public string ComplexLegInfo { get => _ComplexLegInfo; set => SetValue(ref _ComplexLegInfo, value); }

    private string _ComplexOrderFields;
    public string ComplexOrderFields { get => _ComplexOrderFields; set => SetValue(ref _ComplexOrderFields, value); }

    /// <summary>
    /// SetValue compares list references, so Add or Remove on the current list raises no
    /// PropertyChanged; only assigning a different list instance notifies. The list is stored by
    /// reference, so the assigning code and this order share it.
    /// </summary>
    private List<ComplexLeg> _ComplexLegs;
    public List<ComplexLeg> ComplexLegs { get => _ComplexLegs; set => SetValue(ref _ComplexLegs, value); }

    /// <summary>
    /// Assigned on its own; IsEvenComplex reads this flag, not whether ComplexLegs holds any legs.
    /// </summary>
    private bool _IsComplexTrade;
    public bool IsComplexTrade { get => _IsComplexTrade; set => SetValue(ref _IsComplexTrade, value); }

    private string _OptionsSymbolList;
    public string OptionsSymbolList { get => _OptionsSymbolList; set => SetValue(ref _OptionsSymbolList, value); }

    private string _OptionsSymbolSiries;
    public string OptionsSymbolSiries { get => _OptionsSymbolSiries; set => SetValue(ref _OptionsSymbolSiries, value); }

    private string _OptionSymbol;
    public string OptionSymbol { get => _OptionSymbol; set => SetValue(ref _OptionSymbol, value); }

    private string _ExecBroker;
    public string ExecBroker { get => _ExecBroker; set => SetValue(ref _ExecBroker, value); }

    private string _CustomerOrFirmDesc;
    public string CustomerOrFirmDesc { get => _CustomerOrFirmDesc; set => SetValue(ref _CustomerOrFirmDesc, value); }

    private string _CoveredOrUncoveredDesc;
    public string CoveredOrUncoveredDesc { get => _CoveredOrUncoveredDesc; set => SetValue(ref _CoveredOrUncoveredDesc, value); }

    /// <summary>
    /// Assigned on its own; it is not inferred from PutOrCall, StrikePrice or OptionSymbol being
    /// filled.
    /// </summary>
    private bool _IsOptionTrade;
    public bool IsOptionTrade { get => _IsOptionTrade; set => SetValue(ref _IsOptionTrade, value); }

    private string _OrderExtraFields;
    public string OrderExtraFields { get => _OrderExtraFields; set => SetValue(ref _OrderExtraFields, value); }

    /// <summary>
    /// IsFractional compares this with its truncation: 10.5 truncates to 10, so it is true; 10 and
    /// 10.00 equal their truncation, so it is false; -2.5 truncates toward zero to -2 and also
    /// counts as fractional. Assigning this raises PropertyChanged for CompleteQty only.
    /// </summary>
    private decimal _CompleteQty;
    public decimal CompleteQty { get => _CompleteQty; set => SetValue(ref _CompleteQty, value); }

    private decimal _CompleteLeaveQty;
    public decimal CompleteLeaveQty { get => _CompleteLeaveQty; set => SetValue(ref _CompleteLeaveQty, value); }

    private decimal _CompleteCumQty;
    public decimal CompleteCumQty { get => _CompleteCumQty; set => SetValue(ref _CompleteCumQty, value); }

    private decimal _CompleteAvgPx;
    public decimal CompleteAvgPx { get => _CompleteAvgPx; set => SetValue(ref _CompleteAvgPx, value); }

    /// <summary>
    /// DateTime.MinValue until assigned, like TransactTime.
    /// </summary>
    private DateTime _ExpireTime;
    public DateTime ExpireTime { get => _ExpireTime; set => SetValue(ref _ExpireTime, value); }

    private string _MaturityMonthYearDesc;
    public string MaturityMonthYearDesc { get => _MaturityMonthYearDesc; set => SetValue(ref _MaturityMonthYearDesc, value); }

    private string _OrigClOrdID;
    public string OrigClOrdID { get => _OrigClOrdID; set => SetValue(ref _OrigClOrdID, value); }

    /// <summary>
    /// 0 until set, which cannot be told apart here from an assigned 0.
    /// </summary>
    private long _ParentOrderid;
    public long ParentOrderid { get => _ParentOrderid; set => SetValue(ref _ParentOrderid, value); }

    /// <summary>
    /// A char with '\0' as its unset value, separate from the string BoothID.
    /// </summary>
    private char _BoothIdent;
    public char BoothIdent { get => _BoothIdent; set => SetValue(ref _BoothIdent, value); }

    /// <summary>
    /// True when the complete quantity has a part below one share.
    /// </summary>
    public bool IsFractional => CompleteQty != decimal.Truncate(CompleteQty);

    /// <summary>
    /// An even package: a complex order with side "5" at price 0.
    /// </summary>
    public bool IsEvenComplex => IsComplexTrade && Side == "5" && Price == 0;
}
