/*
 * Bundles a position with its level-1 quote and locate summary, re-raising their change
 * notifications under dotted names such as "Position.AvgPrice" so that bindings to nested paths
 * refresh. Unrealized profit and loss is computed on each read from the current quote.
 * Subscriptions are made only when a position is supplied, and Dispose detaches them.
 */
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using DevExpress.Mvvm;
using System;

namespace Client.Providers.DataProviders
{
    public class PositionWithMKTDataObject : BindableBase, IDisposable
    {
        public PositionWithMKTDataObject(Position position, L1QuoteData mktData, LocateSummary locateSummary)
        {
            Position = position;
            L1Data = mktData;
            Locate = locateSummary;
            // Without a position, neither the quote nor the locate summary is subscribed, since
            // the wrapper has nothing to report.
            if (Position != null)
            {
                Position.PropertyChanged += PositionChanged;
                if (locateSummary != null)
                    Locate.PropertyChanged += LocateSummaryChanged;
                if(L1Data != null)
                {
                    L1Data.PropertyChanged += L1DataChanged;
                }
            }
        }

        /// <summary>
        /// Only the two locate quantities are forwarded; other locate changes are ignored.
        /// </summary>
        private void LocateSummaryChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(Client.LibBO.StaticData.LocateSummary.EtbQty):
                case nameof(Client.LibBO.StaticData.LocateSummary.LocateQtyConsumed):
                    RaisePropertyChanged($"Locate.{e.PropertyName}");
                    break;
            }
        }

        /// <summary>
        /// Bid, ask and last are forwarded because they feed UnRealizedPnL, which raises no
        /// notification of its own.
        /// </summary>
        private void L1DataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(L1QuoteData.Bid):
                case nameof(L1QuoteData.Ask):
                case nameof(L1QuoteData.DisplayLast):
                    RaisePropertyChanged($"L1Data.{e.PropertyName}");
                    break;
            }
        }

        /// <summary>
        /// Every position change is forwarded, unfiltered.
        /// </summary>
        private void PositionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged($"Position.{e.PropertyName}");
        }

        #region Dispose Pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Protected IDisposable Implementation
        /// <summary>
        /// Handlers are removed only on explicit disposal, the only path shown that detaches them.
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
                    Locate.PropertyChanged -= LocateSummaryChanged;
                }
            }
        }
        #endregion

        /// <summary>
        /// Options are multiplied by 100. For example, avg 10, price 12 and qty 100 give
        /// (12-10)*100 = 200, or 20000 for an option.
        /// </summary>
        private decimal CalculateUnRealizedPnL(decimal marketData) => (marketData - Position.AvgPrice) * Position.CompleteExecQty * (Position.IsOptionTrade ? 100M : 1M);
        private decimal GetUnRealizedPnL()
        {
            if(L1Data != null)
            {
                // A positive last price wins; otherwise a buy side uses bid and a sell side uses
                // ask. A missing or non-positive quote yields 0.
                if (L1Data.DisplayLast != null && L1Data.DisplayLast > 0)
                    return CalculateUnRealizedPnL((decimal)L1Data.DisplayLast);
                if (L1Data.Bid != null && L1Data.Bid > 0 && this.Position.PositionSide == (int)PositionSide.TradingBuy)
                    return CalculateUnRealizedPnL((decimal)L1Data.Bid);
                else if (L1Data.Ask != null && L1Data.Ask > 0 && this.Position.PositionSide == (int)PositionSide.TradingSell)
                    return CalculateUnRealizedPnL((decimal)L1Data.Ask);
            }
            return 0;
        }

        #endregion

        public decimal UnRealizedPnL => GetUnRealizedPnL();

        public Position Position { get; private set; }
        public L1QuoteData L1Data { get; private set; }
        public LocateSummary Locate { get; set; }
    }
}
