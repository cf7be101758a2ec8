/*
 * L1Quote wraps an L1QuoteData object for data binding. It exposes the quote's fields as its own
 * properties, which return zero or null while no quote is attached, and most of its setters write
 * straight into the quote. Assigning Quote moves the PropertyChanged subscription to the new
 * object and raises a refresh of every property. After that, quote change events for a fixed list
 * of field names are raised again under the same name on this object. Through IDXDataErrorInfo it
 * reports a warning on Symbol only, built from the quote's trading status, status reason and
 * short-sale restriction, which are looked up in two code-to-text tables.
 */
using Client.MktLibBO.BusinessObjects;
using DevExpress.Mvvm;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Client.UI.Data
{
    public class L1Quote : BindableBase, IDXDataErrorInfo
    {
        public string Symbol
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The value is held in BindableBase storage. The wrapper keeps at most one subscription,
        /// to whichever quote it holds at the moment.
        /// </summary>
        public L1QuoteData Quote
        {
            get { return GetValue<L1QuoteData>(); }
            set
            {
                // Detach from the outgoing quote before SetValue replaces it, so the old object
                // stops feeding this wrapper. This is skipped when the same instance is assigned
                // again, so that instance keeps its one subscription and no second one is added.
                if (Quote != null && !Equals(Quote, value))
                {
                    Quote.PropertyChanged -= NotifyPropertyChanged_PropertyChanged;
                }
                // SetValue stores the value and raises a change for Quote. When the value differs,
                // it then calls OnQuoteChanged to attach to the new object.
                SetValue(value, OnQuoteChanged);
            }
        }

        /// <summary>
        /// Read-only pass-throughs like this return 0 while Quote is null and cannot be set through
        /// this wrapper.
        /// </summary>
        public long AskQuantity => Quote?.AskQuantity ?? 0;
        public long BidQuantity => Quote?.BidQuantity ?? 0;

        public long Volume
        {
            get => Quote?.Volume ?? 0;
            // This setter and the ones below write directly into Quote, so they require a quote to
            // be attached. Any change event that the quote then raises under this name is relayed
            // by NotifyPropertyChanged_PropertyChanged.
            set => Quote.Volume = value;
        }

        public long DisplayCumulativeVolume
        {
            get => Quote?.DisplayCumulativeVolume ?? 0;
            set => Quote.DisplayCumulativeVolume = value;
        }

        public double Ask
        {
            get => Quote?.Ask ?? 0;
            set => Quote.Ask = value;
        }

        public DataTrend AskTrend
        {
            // With no quote, ?? 0 falls back to the DataTrend value whose underlying number is
            // zero.
            get => Quote?.AskTrend ?? 0;
            set => Quote.AskTrend = value;
        }

        public double Bid
        {
            get => Quote?.Bid ?? 0;
            set => Quote.Bid = value;
        }

        public DataTrend BidTrend
        {
            get => Quote?.BidTrend ?? 0;
            set => Quote.BidTrend = value;
        }

        public long LastQuantity => Quote?.LastQuantity ?? 0;

        public double Last
        {
            get => Quote?.Last ?? 0;
            set => Quote.Last = value;
        }

        public long OpenInterest
        {
            get => Quote?.OpenInterest ?? 0;
            set => Quote.OpenInterest = value;
        }

        public double Change
        {
            get => Quote?.Change ?? 0;
            set => Quote.Change = value;
        }

        public DataTrend ChangeTrend
        {
            get => Quote?.ChangeTrend ?? 0;
            set => Quote.ChangeTrend = value;
        }

        public double PercentChange
        {
            get => Quote?.PercentChange ?? 0;
            set => Quote.PercentChange = value;
        }

        public double Open
        {
            get => Quote?.Open ?? 0;
            set => Quote.Open = value;
        }

        public double High
        {
            get => Quote?.High ?? 0;
            set => Quote.High = value;
        }

        public double Low
        {
            get => Quote?.Low ?? 0;
            set => Quote.Low = value;
        }

        public double LimitHighPrice
        {
            get => Quote?.LimitHighPrice ?? 0;
            set => Quote.LimitHighPrice = value;
        }

        public double LimitLowPrice
        {
            get => Quote?.LimitLowPrice ?? 0;
            set => Quote.LimitLowPrice = value;
        }

        public double Close
        {
            get => Quote?.Close ?? 0;
            set => Quote.Close = value;
        }

        public double Vwap
        {
            get => Quote?.Vwap ?? 0;
            set => Quote.Vwap = value;
        }

        public double DisplayVWAP => Quote?.DisplayVWAP ?? 0;

        /// <summary>
        /// Fixed at 0 and never read from the quote. Its name is still in the relay list, so a
        /// quote event with that name raises it here, but the value stays 0.
        /// </summary>
        public long Volume30d => 0;

        public double DisplayHigh => Quote?.DisplayHigh ?? 0;

        public double DisplayLow => Quote?.DisplayLow ?? 0;

        public long DisplayLastQuantity => Quote?.DisplayLastQuantity ?? 0;

        public double DisplayLast => Quote?.DisplayLast ?? 0;

        public long DisplayOpenInterest => Quote?.DisplayOpenInterest ?? 0;

        public DataTrend DisplayLastTrend => Quote?.DisplayLastTrend ?? 0;

        /// <summary>
        /// Null when no quote is attached, and otherwise whatever text the quote holds.
        /// </summary>
        public string TradingStatusDetail  => Quote?.TradingStatusDetail ?? null;

        public string TradingStatusReasonDetail => Quote?.TradingStatusReasonDetail ?? null;

        /// <summary>
        /// Runs after a new quote is stored. It subscribes to the quote's PropertyChanged and
        /// raises with an empty name, which binding clients read as "all properties changed", so
        /// every pass-through is re-read from the new quote. When the new quote is null, nothing is
        /// subscribed and no refresh of all properties is raised here.
        /// </summary>
        void OnQuoteChanged()
        {
            if (Quote != null)
            {
                Quote.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
                RaisePropertyChanged(string.Empty);
            }
        }

        public string ShortSalePriceRestricted => Quote?.ShortSalePriceRestricted ?? null;

        public string ShortSalePriceRestrictedDescription  => Quote?.ShortSalePriceRestrictedDescription ?? null;

        public string OTCMarketTier => Quote?.OTCMarketTier ?? null;

        /// <summary>
        /// A quote change is relayed only when its name is in this list, and it is raised under the
        /// same name on this wrapper. Names that are absent, such as TradingStatus,
        /// TradingStatusReason or DisplayVWAP, are dropped. The nameof entries only match because
        /// the wrapper's properties share the quote's names.
        /// </summary>
        void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Ask):
                case nameof(Bid):
                case nameof(Low):
                case nameof(Last):
                case nameof(Open):
                case nameof(High):
                case "VWAP":
                case nameof(Vwap):
                case nameof(OpenInterest):
                case nameof(LastQuantity):
                case nameof(Change):
                case nameof(Volume):
                case nameof(PercentChange):
                case nameof(LimitLowPrice):
                case nameof(OTCMarketTier):
                case nameof(AskQuantity):
                case nameof(BidQuantity):
                case nameof(ChangeTrend):
                case nameof(DisplayLast):
                case nameof(DisplayHigh):
                case nameof(TradingStatusDetail):
                case nameof(DisplayOpenInterest):
                case nameof(DisplayLastQuantity):
                case nameof(TradingStatusReasonDetail):
                case nameof(AskTrend):
                case nameof(BidTrend):
                case nameof(DisplayCumulativeVolume):
                case nameof(LimitHighPrice):
                case nameof(Close):
                case nameof(Volume30d):
                case nameof(DisplayLow):
                case nameof(ShortSalePriceRestrictedDescription):
                case nameof(ShortSalePriceRestricted):
                case nameof(DisplayLastTrend):
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Maps trading-status codes, held as text, to display names. Lookups are exact and
        /// case-sensitive. A non-empty status that is missing here and is not one of the three
        /// excluded codes ends GetPropertyError early.
        /// </summary>
        Dictionary<string, string> TradingStatusDesc = new Dictionary<string, string>
        {
            {"0x31", "Reserved" },
            {"0x32", "Trading Halt" },
            {"0x34", "Reserved" },
            {"0x35", "Price Indication" },
            {"0x36", "Trading Range Indication" },
            {"0x37", "Market Imbalance Buy" },
            {"0x38", "Market Imbalance Sell" },
            {"0x39", "Market On Close Imbalance Buy" },
            {"0x41", "Market On Close Imbalance Sell" },
            {"0x42", "Reserved" },
            {"0x43", "No Market Imbalance" },
            {"0x44", "No Market On Close Imbalance" },
            {"0x48", "Trading Halt" },
            {"0x50", "Volatility Trading Pause" }
        };

        /// <summary>
        /// Maps trading-status reason codes to text. The keys differ in length and letter case, and
        /// each matches only the exact string held in Quote.TradingStatusReason.
        /// </summary>
        Dictionary<string, string> TradingStatusReasonDesc = new Dictionary<string, string>
        {
            {"0x41", "Additional Information Requested" },
            {"0x43", "Regulatory Concern" },
            {"0x44", "News Released (formerly News Dissemination)" },
            {"0x45", "Merger Effective" },
            {"0x46", "ETF Component Prices Not Available" },
            {"0x49", "Order Imbalance" },
            {"0x4D", "Limit Up-Limit Down (LULD) Trading Pause" },
            {"0x4E", "Corporate Action" },
            {"0x4F", "New Security Offering" },
            {"0x50", "News Pending" },
            {"0x56", "Intraday Indicative Value Not Available" },
            {"0x58", "Operational" },
            {"0x59", "Sub-Penny Trading" },
            {"0x31", "Market Wide Circuit Breaker Level 1 Breached" },
            {"0x32", "Market Wide Circuit Breaker Level 2 Breached" },
            {"0x33", "Market Wide Circuit Breaker Level 3 Breached" },
            {"0x4333", "Issuer News Not Forthcoming; Quotations/Trading To Resume" },
            {"0x4334", "Qualifications Halt Ended; Maintenance Requirements Met; Resume" },
            {"0x4339", "Qualifications Halt Concluded; Filings Met; Quotes/Trades To Resume" },
            {"0x433131", "Trade Halt Concluded By Other Regulatory Authority; Quotations/Trading To Resume" },
            {"0x433133", "Quote Resume for EMC or MWCB" },
            {"0x433134", "Quote and Trade Resume for EMC or MWCB" },
            {"0x4834", "Halt Non Compliance" },
            {"0x4839", "Halt Filings Not Current" },
            {"0x483130", "Halt SEC Trading Suspension" },
            {"0x483131", "Halt Regulatory Concern" },
            {"0x483132", "SEC Revocation" },
            {"0x49504f31", "IPO Issue Not Yet Trading" },
            {"0x49504f45", "IPO Security - Positioning Window Extension" },
            {"0x49504f51", "IPO Security Released For Quotation" },
            {"0x4c554450", "Volatility Trading Pause" },
            {"0x4c554453", "Volatility Trading Pause – Straddle Condition" },
            {"0x4d31", "Corporate Action" },
            {"0x4d32", "Quotation Not Available" },
            {"0x4d574330", "Market Wide Circuit Breaker Halt – Carry over from previous day" },
            {"0x4d574331", "Market Wide Circuit Breaker Halt – Level 1" },
            {"0x4d574332", "Market Wide Circuit Breaker Halt – Level 2" },
            {"0x4d574333", "Market Wide Circuit Breaker Halt – Level 3" },
            {"0x4d574334", "Market Wide Circuit Breaker Trade Resumption" },
            {"0x4f31", "Operations Halt, Contact Market Operations" },
            {"0x5231", "New Issue Available" },
            {"0x5232", "Issue Available" },
            {"0x5234", "Qualifications Issues Reviewed/Resolved; Quotations/Trading To Resume" },
            {"0x5239", "Filing Requirements Satisfied/Resolved Quotations/Trading To Resume" },
            {"0x5431", "Halt News Pending" },
            {"0x5432", "Halt News Dissemination" },
            {"0x5433", "News And Resumption Times" },
            {"0x5435", "Single Stock Trading Pause In Effect - Trading Has Been Suspended By Nasdaq Due To A Violation Of The Single Stock Trading Pause Threshold." },
            {"0x5436", "Regulatory Halt Extraordinary Market Activity" },
            {"0x5437", "Single Stock Trading Pause/Quotation-Only Period – Quotations Have Resumed For Affected Security, But Trading Remains Paused." },
            {"0x5438", "Halt ETF" },
            {"0x543132", "Trading Halted; For Information Requested By NASDAQ" },
            {"0x5531", "Halt – Foreign Market/Regulatory" },
            {"0x5532", "Halt – Component/Derivative of Exchange-Listed Security" },
            {"0x5533", "Halt – Extraordinary Events" },
            {"0x5534", "Extraordinary Market Condition (EMC)Halt" },
            {"0x5535", "Market Wide Circuit Breaker (MWCB) Halt" }
        };

        /// <summary>
        /// No object-level error is reported; all warnings come from GetPropertyError.
        /// </summary>
        public void GetError(ErrorInfo info) { }

        /// <summary>
        /// Only Symbol receives anything, and other property names leave info untouched. Text is
        /// appended with +=, so the status line and the short-sale line can both appear, with the
        /// status line first and ending in a newline.
        /// </summary>
        public void GetPropertyError(string propertyName, ErrorInfo info)
        {
            if (propertyName == nameof(Symbol))
            {
                if (!string.IsNullOrEmpty(Quote?.TradingStatus))
                {
                    // These three status codes produce no status text and go straight on to the
                    // short-sale check.
                    if (Quote?.TradingStatus != "0x33" && Quote?.TradingStatus != "0x54" && Quote?.TradingStatus != "0x51")
                    {
                        // An unlisted status returns from the whole method, so the short-sale
                        // check below is skipped as well.
                        if (!TradingStatusDesc.ContainsKey(Quote?.TradingStatus))
                            return;

                        info.ErrorType = ErrorType.Warning;

                        // Example: status "0x32" with reason "0x44" appends "Trading Halt: News
                        // Released (formerly News Dissemination)" and a newline. The same status
                        // with an empty or unlisted reason appends the fixed unknown-reason line
                        // instead, whatever text the status maps to.
                        if (!string.IsNullOrEmpty(Quote?.TradingStatusReason) && TradingStatusReasonDesc.ContainsKey(Quote?.TradingStatusReason))
                        {
                            info.ErrorText += $@"{TradingStatusDesc[Quote?.TradingStatus]}: {TradingStatusReasonDesc[Quote?.TradingStatusReason]}" + "\n";
                        }
                        else
                        {
                            info.ErrorText += "Trading Halt: Reason Unknown\n";
                        }
                    }
                }

                // Independent of the trading status: any non-empty description sets Warning and
                // appends its text with no trailing newline.
                if (!string.IsNullOrEmpty(Quote?.ShortSalePriceRestrictedDescription))
                {
                    info.ErrorType = ErrorType.Warning;
                    info.ErrorText += $"Short Sale Price Restricted: {Quote?.ShortSalePriceRestrictedDescription}";
                }
            }
        }

        /// <summary>
        /// When finalized, the object detaches from any quote it still holds, so that quote's event
        /// no longer refers to this object.
        /// </summary>
        ~L1Quote()
        {
            if (Quote != null)
            {
                Quote.PropertyChanged -= NotifyPropertyChanged_PropertyChanged;
            }
        }
    }
}
