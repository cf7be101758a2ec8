/*
 * Holds one position as bindable properties, each backed by a private field and set through
 * BindableBase.SetValue under the property's own name. Clone walks the static properties
 * collection, built from Position's type, and copies every property that has a setter onto a fresh
 * instance. Because of this, a newly added settable property is copied with no change to Clone.
 * Whole-share counts are long, and their Frac and Complete counterparts are decimal; each is set
 * on its own, and none is derived from another here.
 */
using System.ComponentModel;
using DevExpress.Mvvm;

namespace Client.LibBO.Transactional;

/// <summary>
/// Bindable position row with the members of the position message, so the message maps onto it by
/// name; StrikePrice is decimal here because the OSI symbol is built from it. Each setter raises
/// PropertyChanged only when the value differs.
/// </summary>
public class Position : BindableBase, ICloneable
{
    /// <summary>
    /// Filled once by the static initializer from typeof(Position), not from the runtime type, so
    /// Clone of a derived instance yields a plain Position. It is a public, non-readonly static, so
    /// assigning another collection changes what every later Clone copies.
    /// </summary>
    public static PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(Position));

    private string _Currency;
    public string Currency { get => _Currency; set => SetValue(ref _Currency, value); }

    private string _ExchangeName;
    public string ExchangeName { get => _ExchangeName; set => SetValue(ref _ExchangeName, value); }

    private string _ExchangeID;
    public string ExchangeID { get => _ExchangeID; set => SetValue(ref _ExchangeID, value); }

    private string _Symbol;
    public string Symbol { get => _Symbol; set => SetValue(ref _Symbol, value); }

    private string _Rule80A;
    public string Rule80A { get => _Rule80A; set => SetValue(ref _Rule80A, value); }

    /// <summary>
    /// An int, not the PositionOperation enum of the same name; any int is accepted and comparing
    /// with that enum needs a cast.
    /// </summary>
    private int _PositionOperation;
    public int PositionOperation { get => _PositionOperation; set => SetValue(ref _PositionOperation, value); }

    /// <summary>
    /// An int here but a long in PositionTrail, so copying from a trail row needs a narrowing cast.
    /// </summary>
    private int _PositionSide;
    public int PositionSide { get => _PositionSide; set => SetValue(ref _PositionSide, value); }

    private string _PositionString;
    public string PositionString { get => _PositionString; set => SetValue(ref _PositionString, value); }

    /// <summary>
    /// A double, while AvgPrice and the other prices here are decimal; mixing them needs an
    /// explicit cast.
    /// </summary>
    private double _ParentOrdPrice;
    public double ParentOrdPrice { get => _ParentOrdPrice; set => SetValue(ref _ParentOrdPrice, value); }

    private long _ParentOrdQty;
    public long ParentOrdQty { get => _ParentOrdQty; set => SetValue(ref _ParentOrdQty, value); }

    private decimal _AvgPrice;
    public decimal AvgPrice { get => _AvgPrice; set => SetValue(ref _AvgPrice, value); }

    private string _ClientID;
    public string ClientID { get => _ClientID; set => SetValue(ref _ClientID, value); }

    private decimal _TotDollarOfTrade;
    public decimal TotDollarOfTrade { get => _TotDollarOfTrade; set => SetValue(ref _TotDollarOfTrade, value); }

    /// <summary>
    /// ExecQty, ExecQtyFrac and CompleteExecQty are stored separately; setting one leaves the
    /// others at their last assigned values.
    /// </summary>
    private long _ExecQty;
    public long ExecQty { get => _ExecQty; set => SetValue(ref _ExecQty, value); }

    /// <summary>
    /// RealizedPnL and UnRealizedPnL are stored as assigned; neither is recomputed from Close,
    /// AvgPrice or the quantities when those change.
    /// </summary>
    private decimal _RealizedPnL;
    public decimal RealizedPnL { get => _RealizedPnL; set => SetValue(ref _RealizedPnL, value); }

    private decimal _UnRealizedPnL;
    public decimal UnRealizedPnL { get => _UnRealizedPnL; set => SetValue(ref _UnRealizedPnL, value); }

    private long _OpenQty;
    public long OpenQty { get => _OpenQty; set => SetValue(ref _OpenQty, value); }

    private long _TotalBuyOrderQty;
    public long TotalBuyOrderQty { get => _TotalBuyOrderQty; set => SetValue(ref _TotalBuyOrderQty, value); }

    private long _TotalSellOrderQty;
    public long TotalSellOrderQty { get => _TotalSellOrderQty; set => SetValue(ref _TotalSellOrderQty, value); }

    private decimal _BuyAvgPx;
    public decimal BuyAvgPx { get => _BuyAvgPx; set => SetValue(ref _BuyAvgPx, value); }

    private decimal _SellAvgPx;
    public decimal SellAvgPx { get => _SellAvgPx; set => SetValue(ref _SellAvgPx, value); }

    private string _ID;
    public string ID { get => _ID; set => SetValue(ref _ID, value); }

    private string _BoothID;
    public string BoothID { get => _BoothID; set => SetValue(ref _BoothID, value); }

    private string _Account;
    public string Account { get => _Account; set => SetValue(ref _Account, value); }

    private string _SymbolSfx;
    public string SymbolSfx { get => _SymbolSfx; set => SetValue(ref _SymbolSfx, value); }

    private string _SymbolWithoutSfx;
    public string SymbolWithoutSfx { get => _SymbolWithoutSfx; set => SetValue(ref _SymbolWithoutSfx, value); }

    private long _SeekInfo;
    public long SeekInfo { get => _SeekInfo; set => SetValue(ref _SeekInfo, value); }

    private string _Comment;
    public string Comment { get => _Comment; set => SetValue(ref _Comment, value); }

    private string _OriginatingUserDesc;
    public string OriginatingUserDesc { get => _OriginatingUserDesc; set => SetValue(ref _OriginatingUserDesc, value); }

    private decimal _TotalBuyOrderQtyFrac;
    public decimal TotalBuyOrderQtyFrac { get => _TotalBuyOrderQtyFrac; set => SetValue(ref _TotalBuyOrderQtyFrac, value); }

    private decimal _TotalSellOrderQtyFrac;
    public decimal TotalSellOrderQtyFrac { get => _TotalSellOrderQtyFrac; set => SetValue(ref _TotalSellOrderQtyFrac, value); }

    private decimal _ExecQtyFrac;
    public decimal ExecQtyFrac { get => _ExecQtyFrac; set => SetValue(ref _ExecQtyFrac, value); }

    private decimal _CompleteExecQty;
    public decimal CompleteExecQty { get => _CompleteExecQty; set => SetValue(ref _CompleteExecQty, value); }

    private decimal _CompleteTotalBuyOrderQty;
    public decimal CompleteTotalBuyOrderQty { get => _CompleteTotalBuyOrderQty; set => SetValue(ref _CompleteTotalBuyOrderQty, value); }

    private decimal _CompleteTotalSellOrderQty;
    public decimal CompleteTotalSellOrderQty { get => _CompleteTotalSellOrderQty; set => SetValue(ref _CompleteTotalSellOrderQty, value); }

    private decimal _CompleteDaySellShortOrderQty;
    public decimal CompleteDaySellShortOrderQty { get => _CompleteDaySellShortOrderQty; set => SetValue(ref _CompleteDaySellShortOrderQty, value); }

    private decimal _CompleteDaySellLongOrderQty;
    public decimal CompleteDaySellLongOrderQty { get => _CompleteDaySellLongOrderQty; set => SetValue(ref _CompleteDaySellLongOrderQty, value); }

    private decimal _CompleteDayBuyOrderQty;
    public decimal CompleteDayBuyOrderQty { get => _CompleteDayBuyOrderQty; set => SetValue(ref _CompleteDayBuyOrderQty, value); }

    /// <summary>
    /// Stored as given: DayBuyOrderAvgPrice is not recomputed as DayBuyOrderAmount divided by
    /// CompleteDayBuyOrderQty when either changes, and the same holds for the sell-short and
    /// sell-long members.
    /// </summary>
    private decimal _DaySellShortOrderAmount;
    public decimal DaySellShortOrderAmount { get => _DaySellShortOrderAmount; set => SetValue(ref _DaySellShortOrderAmount, value); }

    private decimal _DaySellLongOrderAmount;
    public decimal DaySellLongOrderAmount { get => _DaySellLongOrderAmount; set => SetValue(ref _DaySellLongOrderAmount, value); }

    private decimal _DayBuyOrderAmount;
    public decimal DayBuyOrderAmount { get => _DayBuyOrderAmount; set => SetValue(ref _DayBuyOrderAmount, value); }

    private decimal _DaySellShortOrderAvgPrice;
    public decimal DaySellShortOrderAvgPrice { get => _DaySellShortOrderAvgPrice; set => SetValue(ref _DaySellShortOrderAvgPrice, value); }

    private decimal _DaySellLongOrderAvgPrice;
    public decimal DaySellLongOrderAvgPrice { get => _DaySellLongOrderAvgPrice; set => SetValue(ref _DaySellLongOrderAvgPrice, value); }

    private decimal _DayBuyOrderAvgPrice;
    public decimal DayBuyOrderAvgPrice { get => _DayBuyOrderAvgPrice; set => SetValue(ref _DayBuyOrderAvgPrice, value); }

    private string _OptionDesc;
    public string OptionDesc { get => _OptionDesc; set => SetValue(ref _OptionDesc, value); }

    private string _OptionsFields;
    public string OptionsFields { get => _OptionsFields; set => SetValue(ref _OptionsFields, value); }

    private string _OptionSymbol;
    public string OptionSymbol { get => _OptionSymbol; set => SetValue(ref _OptionSymbol, value); }

    private bool _IsOptionTrade;
    public bool IsOptionTrade { get => _IsOptionTrade; set => SetValue(ref _IsOptionTrade, value); }

    private string _MaturityMonthYear;
    public string MaturityMonthYear { get => _MaturityMonthYear; set => SetValue(ref _MaturityMonthYear, value); }

    private int _MaturityDay;
    public int MaturityDay { get => _MaturityDay; set => SetValue(ref _MaturityDay, value); }

    private int _PutOrCall;
    public int PutOrCall { get => _PutOrCall; set => SetValue(ref _PutOrCall, value); }

    /// <summary>
    /// Order and PositionTrail hold StrikePrice as double, so copying from them needs an explicit
    /// decimal cast, which throws OverflowException for NaN or infinity.
    /// </summary>
    private decimal _StrikePrice;
    public decimal StrikePrice { get => _StrikePrice; set => SetValue(ref _StrikePrice, value); }

    private int _Begin;
    public int Begin { get => _Begin; set => SetValue(ref _Begin, value); }

    private int _End;
    public int End { get => _End; set => SetValue(ref _End, value); }

    private string _MaturityMonthYearDesc;
    public string MaturityMonthYearDesc { get => _MaturityMonthYearDesc; set => SetValue(ref _MaturityMonthYearDesc, value); }

    private bool _Exercised;
    public bool Exercised { get => _Exercised; set => SetValue(ref _Exercised, value); }

    /// <summary>
    /// Assigned on its own; it does not follow later changes to StrikePrice, PutOrCall or
    /// MaturityMonthYear.
    /// </summary>
    private string _OSISymbol;
    public string OSISymbol { get => _OSISymbol; set => SetValue(ref _OSISymbol, value); }

    private double _Close;
    public double Close { get => _Close; set => SetValue(ref _Close, value); }

    private string _MPID;
    public string MPID { get => _MPID; set => SetValue(ref _MPID, value); }

    private string _ExpiryDate;
    /// <summary>
    /// A string, separate from MaturityMonthYear and MaturityDay; nothing here keeps them in step.
    /// </summary>
    public string ExpiryDate { get => _ExpiryDate; set => SetValue(ref _ExpiryDate, value); }

    /// <summary>
    /// A new position with every settable property copied; listeners of this one are not carried
    /// over.
    /// </summary>
    public object Clone()
    {
        // The fresh instance has no PropertyChanged subscribers, so the setter calls below notify
        // nobody.
        Position clone = new Position();
        // Skips descriptors whose IsReadOnly is true, which covers properties without a public
        // setter; every property declared in this class has one, so all of them are copied.
        foreach (PropertyDescriptor property in properties)
            if (!property.IsReadOnly)
                property.SetValue(clone, property.GetValue(this));
        // Returned as object per ICloneable, so callers cast back to Position.
        return clone;
    }
}
