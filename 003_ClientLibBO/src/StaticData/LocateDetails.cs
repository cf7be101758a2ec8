/*
 * Extends the locate summary with order-level fields such as type, status, quantities, prices and
 * text, each a property backed by a private field. Every setter calls the DevExpress BindableBase
 * SetValue helper with the field by reference and the name from nameof, which updates the field
 * and raises PropertyChanged only when the value differs. Bound views therefore refresh only on
 * real changes, and renaming a property keeps its notification name in step.
 */
using DevExpress.Mvvm;

namespace Client.LibBO.StaticData;

public class LocateDetails : LocateSummary
{
    private string _OrdType;
    public string OrdType
    {
        get => _OrdType;
        set => SetValue(ref _OrdType, value, nameof(OrdType));
    }

    private string _QuoteReqID;
    public string QuoteReqID
    {
        get => _QuoteReqID;
        set => SetValue(ref _QuoteReqID, value, nameof(QuoteReqID));
    }

    private string _OrdStatus;
    public string OrdStatus
    {
        get => _OrdStatus;
        set => SetValue(ref _OrdStatus, value, nameof(OrdStatus));
    }

    /// <summary>
    /// Quantities are long, OfferPx is double and AvgPx is decimal; combining AvgPx with OfferPx
    /// needs an explicit cast, since C# has no implicit conversion between decimal and double.
    /// </summary>
    private long _OrderQty;
    public long OrderQty
    {
        get => _OrderQty;
        set => SetValue(ref _OrderQty, value, nameof(OrderQty));
    }

    private double _OfferPx;
    public double OfferPx
    {
        get => _OfferPx;
        set => SetValue(ref _OfferPx, value, nameof(OfferPx));
    }

    private long _OfferSize;
    public long OfferSize
    {
        get => _OfferSize;
        set => SetValue(ref _OfferSize, value, nameof(OfferSize));
    }

    private long _CumQty;
    public long CumQty
    {
        get => _CumQty;
        set => SetValue(ref _CumQty, value, nameof(CumQty));
    }

    private decimal _AvgPx;
    public decimal AvgPx
    {
        get => _AvgPx;
        set => SetValue(ref _AvgPx, value, nameof(AvgPx));
    }

    private string _StatusDesc;

    public string StatusDesc
    {
        get => _StatusDesc;
        set => SetValue(ref _StatusDesc, value, nameof(StatusDesc));
    }

    /// <summary>
    /// Kept as a raw int code, separate from the StatusDesc and Text strings.
    /// </summary>
    private int _OrdRejReason;
    public int OrdRejReason
    {
        get => _OrdRejReason;
        set => SetValue(ref _OrdRejReason, value, nameof(OrdRejReason));
    }

    private string _TransactionStatus;
    public string TransactionStatus
    {
        get => _TransactionStatus;
        set => SetValue(ref _TransactionStatus, value, nameof(TransactionStatus));
    }

    /// <summary>
    /// Inside this class the name TimeInForce refers to this string property, so the
    /// StaticData.TimeInForce class of the same name must be fully qualified here.
    /// </summary>
    private string _TimeInForce;
    public string TimeInForce
    {
        get => _TimeInForce;
        set => SetValue(ref _TimeInForce, value, nameof(TimeInForce));
    }

    private string _Text;
    public string Text
    {
        get => _Text;
        set => SetValue(ref _Text, value, nameof(Text));
    }

}
