/*
 * Pairs one option chain entry with its put and call level-one quotes. Selected change
 * notifications from those three sources are forwarded under dotted property names such as
 * "PutL1Data.Bid", so bindings to nested paths on this object refresh. The constructor attaches
 * the handlers and Dispose detaches the same ones, so each instance should be disposed when no
 * longer used. Clone copies the chain entry but shares the quote objects, and the copy adds its
 * own subscriptions to them.
 */
using DevExpress.Mvvm;
using System;

namespace Client.MktLibBO.BusinessObjects
{
    public class OptionMktData : BindableBase, IDisposable
    {
        public OptionMktData(OptionChainData optionChainData, L1QuoteData PutMktData, L1QuoteData CallMktData)
        {
            this.OptionChainData = optionChainData;
            this.PutL1Data = PutMktData;
            this.CallL1Data = CallMktData;

            // When no chain entry is given, nothing is subscribed, not even the put or call
            // quotes, so the object then raises no notifications at all.
            if(this.OptionChainData == null) return;
            this.OptionChainData.PropertyChanged += OptionMktData_PropertyChanged;
            if (this.PutL1Data != null) this.PutL1Data.PropertyChanged += PutL1DataChanged;
            if (this.CallL1Data != null) this.CallL1Data.PropertyChanged += CallL1DataChanged;
        }

        private void OptionMktData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only AtTheMoney is forwarded; every other chain entry change is ignored here.
            if (e.PropertyName == nameof(OptionChainData.AtTheMoney))
                RaisePropertyChanged("OptionChainData." + e.PropertyName);
        }

        private void PutL1DataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This list matches the one in CallL1DataChanged, so a name added to one list should
            // be added to the other; any property name not listed raises nothing on this object.
            switch (e.PropertyName)
            {
                case nameof(L1QuoteData.Bid):
                case nameof(L1QuoteData.Ask):
                case nameof(L1QuoteData.DisplayLast):
                case nameof(L1QuoteData.LastSize):
                case nameof(L1QuoteData.AskTrend):
                case nameof(L1QuoteData.BidTrend):
                case nameof(L1QuoteData.DisplayCumulativeVolume):
                case nameof(L1QuoteData.DisplayOpenInterest):
                case nameof(L1QuoteData.BidSize):
                case nameof(L1QuoteData.AskSize):
                // These three are literal strings rather than nameof, so they are not checked
                // against L1QuoteData members at compile time.
                case "BidVolume":
                case "AskVolume":
                case "NBBO":
                case nameof(L1QuoteData.Delta):
                case nameof(L1QuoteData.Theta):
                case nameof(L1QuoteData.Gamma):
                case nameof(L1QuoteData.Close):
                    RaisePropertyChanged("PutL1Data." + e.PropertyName);
                    break;
            }
        }

        private void CallL1DataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(L1QuoteData.Bid):
                case nameof(L1QuoteData.Ask):
                case nameof(L1QuoteData.DisplayLast):
                case nameof(L1QuoteData.LastSize):
                case nameof(L1QuoteData.AskTrend):
                case nameof(L1QuoteData.BidTrend):
                case nameof(L1QuoteData.DisplayCumulativeVolume):
                case nameof(L1QuoteData.DisplayOpenInterest):
                case nameof(L1QuoteData.BidSize):
                case nameof(L1QuoteData.AskSize):
                case "BidVolume":
                case "AskVolume":
                case "NBBO":
                case nameof(L1QuoteData.Delta):
                case nameof(L1QuoteData.Theta):
                case nameof(L1QuoteData.Gamma):
                case nameof(L1QuoteData.Close):
                    RaisePropertyChanged("CallL1Data." + e.PropertyName);
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing still runs when the constructor returned early, because removing a handler
        /// that was never added has no effect.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if(isDisposing)
            {
                if (this.PutL1Data != null) this.PutL1Data.PropertyChanged -= PutL1DataChanged;
                if (this.CallL1Data != null) this.CallL1Data.PropertyChanged -= CallL1DataChanged;
                if (this.OptionChainData != null) this.OptionChainData.PropertyChanged -= OptionMktData_PropertyChanged;
            }
        }

        public OptionMktData Clone()
        {
            // OptionChainData must be non-null here, since Clone is called on it; the quotes are
            // passed by reference, so both instances follow the same quote objects.
            return new OptionMktData(this.OptionChainData.Clone(), this.PutL1Data, this.CallL1Data);
        }

        public OptionChainData OptionChainData { get; private set; }
        public L1QuoteData PutL1Data { get; private set; }
        public L1QuoteData CallL1Data { get; private set; }
    }
}
