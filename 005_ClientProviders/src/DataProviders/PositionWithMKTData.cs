/*
 * Wraps a position with its level-one quote and locate summary and re-raises their change
 * notifications under dotted names such as L1Data.Bid, so bindings to nested paths refresh through
 * this one object. Handlers are attached in the constructor and detached in Dispose.
 */
using Client.MktLibBO.BusinessObjects;
using DevExpress.Mvvm;
using System;
using System.ComponentModel;
using System.Dynamic;
using Client.LibBO.Transactional;

namespace Client.Providers.DataProviders;

public class PositionWithMKTData : BindableBase, IDisposable
{
    public Position Position { get; private set; }
    public L1QuoteData L1Data { get; private set; }
    public ExpandoObject Locate { get; set; }
    public object DisposableObj { get; set; }
    public LocateData LocateList { get; set; }

    public PositionWithMKTData(Position position,
        L1QuoteData mktData, ExpandoObject locateSummary)
    {
        Position = position;
        this.L1Data = mktData;
        Locate = locateSummary;
        // With no position, nothing is subscribed, not even the quote or locate summary.
        if (Position == null) return;
        Position.PropertyChanged += PositionChanged;
        // ExpandoObject implements INotifyPropertyChanged, so changes to its members can be
        // observed through the cast.
        if (locateSummary is not null)
        {
            ((INotifyPropertyChanged)Locate).PropertyChanged += LocateSummaryChanged;
        }
        if (this.L1Data is not null)
        {
            this.L1Data.PropertyChanged += L1DataChanged;
        }
    }

    private void LocateSummaryChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Only these two locate members are forwarded; other summary changes are ignored.
            case "EtbQty":
            case "LocateQtyConsumed":
                RaisePropertyChanged($"Locate.{e.PropertyName}");
                break;
        }
    }

    private void L1DataChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Only prices and their trend values are forwarded, so a Bid change raises L1Data.Bid.
            case "Bid":
            case "Ask":
            case "DisplayLast":
            case "AskTrend":
            case "BidTrend":
            case "DisplayLastTrend":
                RaisePropertyChanged($"L1Data.{e.PropertyName}");
                break;
        }
    }

    private void PositionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every position change is forwarded unfiltered.
        RaisePropertyChanged($"Position.{e.PropertyName}");
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Removing a handler that was never attached does nothing, so this also holds when the
    /// constructor returned early on a null position.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            if (Position != null)
            {
                Position.PropertyChanged -= PositionChanged;
            }
            if (L1Data != null)
            {
                L1Data.PropertyChanged -= L1DataChanged;
            }
            if (Locate != null)
            {
                ((INotifyPropertyChanged)Locate).PropertyChanged -= LocateSummaryChanged;
            }
        }
    }
}
