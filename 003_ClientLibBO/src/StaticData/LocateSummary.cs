/*
 * Holds the locate fields shared with LocateDetails: identifiers, symbol parts, transaction time,
 * client, account, trader, booth and quantity totals. Each property has a private backing field
 * and sets it through BindableBase.SetValue with the name from nameof, raising PropertyChanged
 * only when the stored value changes. LocateDetails inherits all of these, so a change here
 * affects both records.
 */
using DevExpress.Mvvm;

namespace Client.LibBO.StaticData;

public class LocateSummary : BindableBase
{
    private long _SeekInfo;
    public long SeekInfo
    {
        get => _SeekInfo;
        set => SetValue(ref _SeekInfo, value, nameof(SeekInfo));
    }

    private string _ID;
    public string ID
    {
        get => _ID;
        set => SetValue(ref _ID, value, nameof(ID));
    }

    /// <summary>
    /// SymbolWithoutSfx, Symbol and SymbolSfx are set independently; no setter derives one from the
    /// others, so callers keep them consistent.
    /// </summary>
    private string _SymbolWithoutSfx;
    public string SymbolWithoutSfx
    {
        get => _SymbolWithoutSfx;
        set => SetValue(ref _SymbolWithoutSfx, value, nameof(SymbolWithoutSfx));
    }

    private string _Symbol;
    public string Symbol
    {
        get => _Symbol;
        set => SetValue(ref _Symbol, value, nameof(Symbol));
    }

    private string _SymbolSfx;
    public string SymbolSfx
    {
        get => _SymbolSfx;
        set => SetValue(ref _SymbolSfx, value, nameof(SymbolSfx));
    }

    /// <summary>
    /// DateTime is a value type, so an unset TransactTime reads as DateTime.MinValue rather than
    /// null.
    /// </summary>
    private DateTime _TransactTime;
    public DateTime TransactTime
    {
        get => _TransactTime;
        set => SetValue(ref _TransactTime, value, nameof(TransactTime));
    }

    private string _ClientID;
    public string ClientID
    {
        get => _ClientID;
        set => SetValue(ref _ClientID, value, nameof(ClientID));
    }

    private string _Account;
    public string Account
    {
        get => _Account;
        set => SetValue(ref _Account, value, nameof(Account));
    }

    private string _LocateClientID;
    public string LocateClientID
    {
        get => _LocateClientID;
        set => SetValue(ref _LocateClientID, value, nameof(LocateClientID));
    }

    private string _Trader;
    public string Trader
    {
        get => _Trader;
        set => SetValue(ref _Trader, value, nameof(Trader));
    }

    private string _LocateType;
    public string LocateType
    {
        get => _LocateType;
        set => SetValue(ref _LocateType, value, nameof(LocateType));
    }

    private string _BoothID;
    public string BoothID
    {
        get => _BoothID;
        set => SetValue(ref _BoothID, value, nameof(BoothID));
    }

    private string _OriginatingUserDesc;
    public string OriginatingUserDesc
    {
        get => _OriginatingUserDesc;
        set => SetValue(ref _OriginatingUserDesc, value, nameof(OriginatingUserDesc));
    }

    /// <summary>
    /// EtbQty, TotalLocatedQty and LocateQtyConsumed are stored independently; any derived figure,
    /// such as remaining located quantity, is left for callers to compute.
    /// </summary>
    private long _EtbQty;
    public long EtbQty
    {
        get => _EtbQty;
        set => SetValue(ref _EtbQty, value, nameof(EtbQty));
    }

    private long _TotalLocatedQty;
    public long TotalLocatedQty
    {
        get => _TotalLocatedQty;
        set => SetValue(ref _TotalLocatedQty, value, nameof(TotalLocatedQty));
    }

    private long _LocateQtyConsumed;
    public long LocateQtyConsumed
    {
        get => _LocateQtyConsumed;
        set => SetValue(ref _LocateQtyConsumed, value, nameof(LocateQtyConsumed));
    }



}
