/*
 * Holds one entry of a position's trail as bindable properties, each backed by a private field and
 * set through BindableBase.SetValue under the property's own name. It carries the position values
 * plus the Old members, a TransactTime and an EventType. It shares many member names with
 * Position, but some types differ: PositionSide is long here and int there, and StrikePrice is
 * double here and decimal there. Some members exist on only one side, such as FirmID and the AvgPx
 * Frac members here, and Close and OSISymbol there, so copying between the two by name must
 * convert or skip those. It has no Clone.
 */
using Client.Communication;
using DevExpress.Mvvm;

namespace Client.LibBO.Transactional;

/// <summary>
/// Bindable row of a position's audit trail with the members of the position-trail message, plus
/// the event type of the update that carried it.
/// </summary>
public class PositionTrail : BindableBase
{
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
    /// An int, not the PositionOperation enum; comparing with that enum needs a cast.
    /// </summary>
    private int _PositionOperation;
    public int PositionOperation { get => _PositionOperation; set => SetValue(ref _PositionOperation, value); }

    /// <summary>
    /// A long, unlike Position's int PositionSide; assigning this to that needs a narrowing cast.
    /// </summary>
    private long _PositionSide;
    public long PositionSide { get => _PositionSide; set => SetValue(ref _PositionSide, value); }

    private string _PositionString;
    public string PositionString { get => _PositionString; set => SetValue(ref _PositionString, value); }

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

    private long _ExecQty;
    public long ExecQty { get => _ExecQty; set => SetValue(ref _ExecQty, value); }

    /// <summary>
    /// RealizedPnL and UnRealizedPnL are stored as assigned, not computed from prices or quantities
    /// here.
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

    /// <summary>
    /// Present here but not on Position, so a by-name copy to a position drops it.
    /// </summary>
    private string _FirmID;
    public string FirmID { get => _FirmID; set => SetValue(ref _FirmID, value); }

    private string _OriginatingUserDesc;
    public string OriginatingUserDesc { get => _OriginatingUserDesc; set => SetValue(ref _OriginatingUserDesc, value); }

    /// <summary>
    /// OldQty, OldQtyFrac and CompleteOldQty are set independently of each other and of OpenQty;
    /// nothing here compares or derives them.
    /// </summary>
    private long _OldQty;
    public long OldQty { get => _OldQty; set => SetValue(ref _OldQty, value); }

    private decimal _OldQtyFrac;
    public decimal OldQtyFrac { get => _OldQtyFrac; set => SetValue(ref _OldQtyFrac, value); }

    /// <summary>
    /// Stored beside AvgPrice and AvgPriceFrac and not derived from either.
    /// </summary>
    private decimal _OldAvgPx;
    public decimal OldAvgPx { get => _OldAvgPx; set => SetValue(ref _OldAvgPx, value); }

    private string _Comment;
    public string Comment { get => _Comment; set => SetValue(ref _Comment, value); }

    /// <summary>
    /// DateTime.MinValue until assigned, not null.
    /// </summary>
    private DateTime _TransactTime;
    public DateTime TransactTime { get => _TransactTime; set => SetValue(ref _TransactTime, value); }

    private decimal _TotalBuyOrderQtyFrac;
    public decimal TotalBuyOrderQtyFrac { get => _TotalBuyOrderQtyFrac; set => SetValue(ref _TotalBuyOrderQtyFrac, value); }

    private decimal _TotalSellOrderQtyFrac;
    public decimal TotalSellOrderQtyFrac { get => _TotalSellOrderQtyFrac; set => SetValue(ref _TotalSellOrderQtyFrac, value); }

    /// <summary>
    /// BuyAvgPxFrac, SellAvgPxFrac and AvgPriceFrac have no counterpart on Position, so copies by
    /// name between the two skip them.
    /// </summary>
    private decimal _BuyAvgPxFrac;
    public decimal BuyAvgPxFrac { get => _BuyAvgPxFrac; set => SetValue(ref _BuyAvgPxFrac, value); }

    private decimal _SellAvgPxFrac;
    public decimal SellAvgPxFrac { get => _SellAvgPxFrac; set => SetValue(ref _SellAvgPxFrac, value); }

    private decimal _ExecQtyFrac;
    public decimal ExecQtyFrac { get => _ExecQtyFrac; set => SetValue(ref _ExecQtyFrac, value); }

    private decimal _AvgPriceFrac;
    public decimal AvgPriceFrac { get => _AvgPriceFrac; set => SetValue(ref _AvgPriceFrac, value); }

    private decimal _CompleteOldQty;
    public decimal CompleteOldQty { get => _CompleteOldQty; set => SetValue(ref _CompleteOldQty, value); }

    private decimal _CompleteExecQty;
    public decimal CompleteExecQty { get => _CompleteExecQty; set => SetValue(ref _CompleteExecQty, value); }

    private decimal _CompleteTotalBuyOrderQty;
    public decimal CompleteTotalBuyOrderQty { get => _CompleteTotalBuyOrderQty; set => SetValue(ref _CompleteTotalBuyOrderQty, value); }

    private decimal _CompleteTotalSellOrderQty;
    public decimal CompleteTotalSellOrderQty { get => _CompleteTotalSellOrderQty; set => SetValue(ref _CompleteTotalSellOrderQty, value); }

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
    /// A double, like Order's StrikePrice; moving it to Position's decimal StrikePrice needs an
    /// explicit cast, which throws OverflowException for NaN or infinity.
    /// </summary>
    private double _StrikePrice;
    public double StrikePrice { get => _StrikePrice; set => SetValue(ref _StrikePrice, value); }

    private string _MaturityMonthYearDesc;
    public string MaturityMonthYearDesc { get => _MaturityMonthYearDesc; set => SetValue(ref _MaturityMonthYearDesc, value); }

    /// <summary>
    /// Stored as assigned; no other member here reads it or changes with it.
    /// </summary>
    private EventType _EventType;
    public EventType EventType { get => _EventType; set => SetValue(ref _EventType, value); }
}
