/*
 * Holds one instrument's level-1 quote (prices, sizes, times, status codes and option greeks) as
 * properties that raise change notifications for a bound view. Many setters also feed a shared set
 * of Display properties, so one value from either the regular feed or the pre/post-market feed
 * ends up on screen; whichever source changed last wins. Quantities are worked out on read from a
 * size times LotSize, and the size and LotSize setters re-raise notifications for them. Trading
 * status and reason codes are looked up in two static tables, and GetPropertyError turns them into
 * warning text. GetValue and SetValue give access by property name, with type conversion on the
 * way in.
 */
#region

using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.XtraEditors.DXErrorProvider;
using Entity.Attributes;

#endregion

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// A BindableBase subclass, so each setter raises PropertyChanged through DevExpress MVVM.
    /// IDXDataErrorInfo lets DevExpress editors and grids ask each property for a warning.
    /// IGetSetValue exposes every property under its own name as a string key. The object keeps all
    /// of its state in instance fields, apart from the static lookup tables and name arrays below.
    /// </summary>
    [Mappable]
    public class L1QuoteData : BindableBase, IDXDataErrorInfo, IGetSetValue
    {
        #region Fields

        /// <summary>
        /// The backing fields are nullable so that "not received yet" stays apart from zero. A null
        /// size makes the computed quantity null as well.
        /// </summary>
        private double? _Ask;
        private string _AskCondition;
        private string _AskExchange;
        /// <summary>
        /// Written only by the ShortSalePriceRestricted setter, through MktLibBoHelper, or by
        /// SetValue with its key. GetPropertyError reads it to add a short-sale warning.
        /// </summary>
        private string _ShortSalePriceRestrictedDescription;
        private long? _AskSize;
        private TimeSpan? _AskTime;
        private double? _Bid;
        private string _BidCondition;

        private string _BidExchange;

        private long? _BidSize;
        private TimeSpan? _BidTime;
        private double? _Change;
        private string _ClientIdentity;
        private double? _Close;
        private double? _CumulativePrice;
        private double? _CumulativeValue;
        private string _Currency;
        private long? _EntityType;
        private string _FinancialStatus;
        private double? _High;
        /// <summary>
        /// A public field, so code that writes it directly skips both PropertyChanged and the copy
        /// into DisplayVWAP that the Vwap setter performs.
        /// </summary>
        public double? _Vwap;

        private string _HighExchange;
        private long? _HighTime;

        private double? _Last;

        private long? _OpenInterest;
        private long? _LastSize;
        private string _LastUpdateDate;
        private long? _LimitHighLowTime;
        private double? _LimitHighPrice;
        private double? _LimitLowPrice;
        private string _LocalCode;
        private double? _LotSize;

        private double? _Low;

        private string _LowExchange;
        private long? _LowTime;
        private string _MarketTier;
        private double? _Open;
        private string _OpenExchange;
        private long? _OpenTime;
        private double? _PercentChange;
        private long? _PermissionId;
        private double? _PrePostMarketCumulativeValue;
        private long? _PrePostMarketCumulativeVolume;
        private double? _PrePostMarketTrade;
        private string _PrePostMarketTradeCondition;
        private string _PrePostMarketTradeExchange;
        private double? _PrePostMarketTradeHigh;
        private string _PrePostMarketTradeHighExchange;
        private long? _PrePostMarketTradeHighTime;
        private string _PrePostMarketTradeId;
        private double? _PrePostMarketTradeLow;
        private string _PrePostMarketTradeLowExchange;
        private long? _PrePostMarketTradeLowTime;
        private long? _PrePostMarketTradeSize;
        private TimeSpan? _PrePostMarketTradeTime;
        private double? _PreviousAsk;
        private double? _PreviousBid;
        private double? _PreviousClose;
        private string _PreviousCloseDate;
        private string _QuoteDate;
        private double? _QuoteLotSize;
        private string _ShortSalePriceRestricted;
        /// <summary>
        /// Worked out from MarketTier and PermissionId whenever either one changes. SetValue can
        /// also write it directly, but that value only lasts until the next MarketTier or
        /// PermissionId change.
        /// </summary>
        private string _OTCMarketTier;
        private long? _State;
        private long? _StatusChangeTime;
        private string _Symbol;

        private string _TradeCondition;
        private long? _TradeCount;
        private string _TradeExchange;
        private string _TradeId;
        private TimeSpan? _TradeTime;
        private long? _UpdateId;
        private long? _Volume;
        private string _Mic;
        /// <summary>
        /// Trend fields stay null until a trend is set; nothing in this class computes them from
        /// price movements.
        /// </summary>
        private DataTrend? _AskTrend;
        private DataTrend? _BidTrend;
        private DataTrend? _PercentChangeTrend;
        private DataTrend? _ChangeTrend;
        private string _TradingStatus;
        private string _TradingStatusReason;
        private string _TradingStatusDetail;
        private string _TradingStatusReasonDetail;
        private string _OMSSymbol;
        private DataTrend? _LastTrend;
        private DataTrend? _PrePostMarketTradeTrend;

        /// <summary>
        /// The Display fields hold the value the view shows, copied by the setters of the regular
        /// and pre/post-market properties. They are public fields, so assigning them directly
        /// raises no notification; set them through the properties.
        /// </summary>
        public double? _DisplayLast;
        public long? _DisplayOpenInterest;
        public DataTrend? _DisplayLastTrend;
        public long? _DisplayLastSize;
        public long? _DisplayLastQuantity;
        public TimeSpan? _DisplayTradeTime;
        public string _DisplayTradeCondition;
        public string _DisplayTradeConditionDesc;
        public string _DisplayTradeExchange;
        public double? _DisplayLow;
        public double? _DisplayHigh;
        public double? _DisplayVWAP;
        public double? _DisplayCumulativeValue;
        public long? _DisplayCumulativeVolume;
        /// <summary>
        /// These four are assigned only by the HighExchange, HighTime, LowExchange and LowTime
        /// setters, or by SetValue. The pre/post-market counterparts only raise notifications for
        /// them.
        /// </summary>
        private string _DisplayHighExchange;
        private long? _DisplayHighTime;
        private string _DisplayLowExchange;
        private long? _DisplayLowTime;
        /// <summary>
        /// The option fields are plain doubles and start at 0. The mid volatility is recalculated
        /// from the bid and ask volatilities whenever either of them changes.
        /// </summary>
        private double _BidImpliedVolatility;
        private double _AskImpliedVolatility;
        private double _MidImpliedVolatility;
        private double _Delta;
        private double _Gamma;
        private double _Rho;
        private double _Vega;
        private double _Theta;
        /// <summary>
        /// The names raised when LotSize changes, because each listed property multiplies a size by
        /// _LotSize on read. Add a name here if you add another lot-scaled property, or the view
        /// will keep showing a stale quantity.
        /// </summary>
        private static readonly string[] lotSizeDependentProperties = new[] { "AskQuantity", "BidQuantity", "LastQuantity", "DisplayLastQuantity" };
        /// <summary>
        /// The names re-raised when TradeCondition changes, so bindings read them again even though
        /// the TradeCondition setter assigns neither one.
        /// </summary>
        private static readonly string[] TradeConditionDependetProperties = new[] { "DisplayTradeCondition", "DisplayTradeConditionDesc" };

        /// <summary>
        /// Maps a trading status code string to readable text. Dictionary lookups are exact and
        /// case-sensitive, so a code must arrive spelled exactly like its key, prefix included. A
        /// code that isn't listed gets no detail text, and GetPropertyError returns early for it.
        /// </summary>
        private static readonly Dictionary<string, string> TradingStatusDesc = new Dictionary<string, string>()
        {
            {"0x31" , "Reserved"},
            {"0x32" , "Trading Halt"},
            {"0x34" , "Reserved"},
            {"0x35" , "Price Indication"},
            {"0x36" , "Trading Range Indication"},
            {"0x37" , "Market Imbalance Buy"},
            {"0x38" , "Market Imbalance Sell"},
            {"0x39" , "Market On Close Imbalance Buy"},
            {"0x41" , "Market On Close Imbalance Sell"},
            {"0x42" , "Reserved"},
            {"0x43" , "No Market Imbalance"},
            {"0x44" , "No Market On Close Imbalance"},
            {"0x48" , "Trading Halt"},
            {"0x50" , "Volatility Trading Pause"}
        };

        /// <summary>
        /// Maps a trading status reason code to readable text. Keys have different lengths and
        /// letter cases, and lookups match the whole string exactly, so a longer code is never
        /// found through a shorter key that starts it.
        /// </summary>
        private static readonly Dictionary<string, string> TradingStatusReasonDesc = new Dictionary<string, string>()
        {
            {"0x41" , "Additional Information Requested"},
            {"0x43" , "Regulatory Concern"},
            {"0x44" , "News Released (formerly News Dissemination)"},
            {"0x45" , "Merger Effective"},
            {"0x46" , "ETF Component Prices Not Available"},
            {"0x49" , "Order Imbalance"},
            {"0x4D" , "Limit Up-Limit Down (LULD) Trading Pause"},
            {"0x4E" , "Corporate Action"},
            {"0x4F" , "New Security Offering"},
            {"0x50" , "News Pending"},
            {"0x56" , "Intraday Indicative Value Not Available"},
            {"0x58" , "Operational"},
            {"0x59" , "Sub-Penny Trading"},
            {"0x31" , "Market Wide Circuit Breaker Level 1 Breached"},
            {"0x32" , "Market Wide Circuit Breaker Level 2 Breached"},
            {"0x33" , "Market Wide Circuit Breaker Level 3 Breached"},
            {"0x4333" , "Issuer News Not Forthcoming; Quotations/Trading To Resume"},
            {"0x4334" , "Qualifications Halt Ended; Maintenance Requirements Met; Resume"},
            {"0x4339" , "Qualifications Halt Concluded; Filings Met; Quotes/Trades To Resume"},
            {"0x433131" , "Trade Halt Concluded By Other Regulatory Authority; Quotations/Trading To Resume"},
            {"0x433133" , "Quote Resume for EMC or MWCB"},
            {"0x433134" , "Quote and Trade Resume for EMC or MWCB"},
            {"0x4834" , "Halt Non Compliance"},
            {"0x4839" , "Halt Filings Not Current"},
            {"0x483130" , "Halt SEC Trading Suspension"},
            {"0x483131" , "Halt Regulatory Concern"},
            {"0x483132" , "SEC Revocation"},
            {"0x49504f31" , "IPO Issue Not Yet Trading"},
            {"0x49504f45" , "IPO Security - Positioning Window Extension"},
            {"0x49504f51" , "IPO Security Released For Quotation"},
            {"0x4c554450" , "Volatility Trading Pause"},
            {"0x4c554453" , "Volatility Trading Pause – Straddle Condition"},
            {"0x4d31" , "Corporate Action"},
            {"0x4d32" , "Quotation Not Available"},
            {"0x4d574330" , "Market Wide Circuit Breaker Halt – Carry over from previous day"},
            {"0x4d574331" , "Market Wide Circuit Breaker Halt – Level 1"},
            {"0x4d574332" , "Market Wide Circuit Breaker Halt – Level 2"},
            {"0x4d574333" , "Market Wide Circuit Breaker Halt – Level 3"},
            {"0x4d574334" , "Market Wide Circuit Breaker Trade Resumption"},
            {"0x4f31" , "Operations Halt, Contact Market Operations"},
            {"0x5231" , "New Issue Available"},
            {"0x5232" , "Issue Available"},
            {"0x5234" , "Qualifications Issues Reviewed/Resolved; Quotations/Trading To Resume"},
            {"0x5239" , "Filing Requirements Satisfied/Resolved Quotations/Trading To Resume"},
            {"0x5431" , "Halt News Pending"},
            {"0x5432" , "Halt News Dissemination"},
            {"0x5433" , "News And Resumption Times"},
            {"0x5435" , "Single Stock Trading Pause In Effect - Trading Has Been Suspended By Nasdaq Due To A Violation Of The Single Stock Trading Pause Threshold."},
            {"0x5436" , "Regulatory Halt Extraordinary Market Activity"},
            {"0x5437" , "Single Stock Trading Pause/Quotation-Only Period – Quotations Have Resumed For Affected Security, But Trading Remains Paused."},
            {"0x5438" , "Halt ETF"},
            {"0x543132" , "Trading Halted; For Information Requested By NASDAQ"},
            {"0x5531" , "Halt – Foreign Market/Regulatory"},
            {"0x5532" , "Halt – Component/Derivative of Exchange-Listed Security"},
            {"0x5533" , "Halt – Extraordinary Events"},
            {"0x5534" , "Extraordinary Market Condition (EMC)Halt"},
            {"0x5535" , "Market Wide Circuit Breaker (MWCB) Halt"}
        };

        #endregion

        #region Properties

        /// <summary>
        /// Shows the pattern most simple properties follow: compare with the field, then call
        /// BindableBase.SetValue, which stores the value and raises PropertyChanged under the
        /// caller's name, here "Ask". Nothing else depends on Ask.
        /// </summary>
        public double? Ask
        {
            get => _Ask;
            set { if (_Ask != value) SetValue(ref _Ask, value); }
        }

        public string AskCondition
        {
            get => _AskCondition;
            set { if (_AskCondition != value) SetValue(ref _AskCondition, value); }
        }

        public string AskExchange
        {
            get => _AskExchange;
            set { if (_AskExchange != value) SetValue(ref _AskExchange, value); }
        }

        /// <summary>
        /// AskQuantity has no field of its own, so a size change must announce it explicitly. The
        /// callback runs only after the new size is stored, so a handler reading AskQuantity sees
        /// the new product.
        /// </summary>
        public long? AskSize
        {
            get => _AskSize;
            set
            {
                if (_AskSize != value)
                    SetValue(ref _AskSize, value, () => RaisePropertyChanged(nameof(AskQuantity)));
            }
        }

        /// <summary>
        /// Size times lot size, with a missing LotSize treated as 1. The double result is cast back
        /// to long, which drops any fraction. Example: AskSize 3 and LotSize 100 give 300; AskSize
        /// 3 and LotSize 0.5 give 1.5, which becomes 1; a null AskSize gives null whatever the lot
        /// size.
        /// </summary>
        [MappableIgnore]
        public long? AskQuantity => (long?)(_AskSize * (_LotSize ?? 1));

        public TimeSpan? AskTime
        {
            get => _AskTime;
            set { if (_AskTime != value) SetValue(ref _AskTime, value); }
        }

        public DataTrend? AskTrend
        {
            get => _AskTrend;
            set { if (_AskTrend != value) SetValue(ref _AskTrend, value); }
        }

        public double? Bid
        {
            get => _Bid;
            set { if (_Bid != value) SetValue(ref _Bid, value); }
        }

        public string BidCondition
        {
            get => _BidCondition;
            set { if (_BidCondition != value) SetValue(ref _BidCondition, value); }
        }

        public string BidExchange
        {
            get => _BidExchange;
            set { if (_BidExchange != value) SetValue(ref _BidExchange, value); }
        }

        /// <summary>
        /// Works like AskSize: the change also announces BidQuantity, so bound quantity cells
        /// refresh together with the size.
        /// </summary>
        public long? BidSize
        {
            get => _BidSize;
            set
            {
                if (_BidSize != value)
                    SetValue(ref _BidSize, value, () => RaisePropertyChanged(nameof(BidQuantity)));
            }
        }

        /// <summary>
        /// Uses the same rule as AskQuantity. Example: BidSize 7 with no LotSize gives 7; BidSize 7
        /// with LotSize 10 gives 70.
        /// </summary>
        [MappableIgnore]
        public long? BidQuantity => (long?)(_BidSize * (_LotSize ?? 1));

        public TimeSpan? BidTime
        {
            get => _BidTime;
            set { if (_BidTime != value) SetValue(ref _BidTime, value); }
        }

        public DataTrend? BidTrend
        {
            get => _BidTrend;
            set { if (_BidTrend != value) SetValue(ref _BidTrend, value); }
        }

        /// <summary>
        /// Change, PercentChange and their trends are stored as received; nothing in this class
        /// calculates them from Last or PreviousClose.
        /// </summary>
        public double? Change
        {
            get => _Change;
            set { if (_Change != value) SetValue(ref _Change, value); }
        }

        public DataTrend? ChangeTrend
        {
            get => _ChangeTrend;
            set { if (_ChangeTrend != value) SetValue(ref _ChangeTrend, value); }
        }

        public string ClientIdentity
        {
            get => _ClientIdentity;
            set { if (_ClientIdentity != value) SetValue(ref _ClientIdentity, value); }
        }

        public double? Close
        {
            get => _Close;
            set { if (_Close != value) SetValue(ref _Close, value); }
        }

        public double? CumulativePrice
        {
            get => _CumulativePrice;
            set { if (_CumulativePrice != value) SetValue(ref _CumulativePrice, value); }
        }

        /// <summary>
        /// DisplayCumulativeValue is shared with PrePostMarketCumulativeValue, so the displayed
        /// value is whichever of the two changed last. Setting CumulativeValue to the value it
        /// already holds changes nothing, even if the display currently shows the pre/post-market
        /// figure.
        /// </summary>
        public double? CumulativeValue
        {
            get => _CumulativeValue;
            set
            {
                if (_CumulativeValue != value)
                    SetValue(ref _CumulativeValue, value, () =>
                    {
                        DisplayCumulativeValue = value;
                    });
            }
        }

        public string Currency
        {
            get => _Currency;
            set { if (_Currency != value) SetValue(ref _Currency, value); }
        }

        public long? EntityType
        {
            get => _EntityType;
            set { if (_EntityType != value) SetValue(ref _EntityType, value); }
        }

        public string FinancialStatus
        {
            get => _FinancialStatus;
            set { if (_FinancialStatus != value) SetValue(ref _FinancialStatus, value); }
        }

        /// <summary>
        /// Copies into DisplayHigh, which PrePostMarketTradeHigh also writes. The last change from
        /// either source is what the view shows.
        /// </summary>
        public double? High
        {
            get => _High;
            set
            {
                if (_High != value)
                    SetValue(ref _High, value, () =>
                    {
                        DisplayHigh = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that writes DisplayVWAP, so the displayed VWAP always follows
        /// this value unless DisplayVWAP is set directly.
        /// </summary>
        public double? Vwap
        {
            get => _Vwap;
            set
            {
                if (_Vwap != value)
                    SetValue(ref _Vwap, value, () =>
                    {
                        DisplayVWAP = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that assigns DisplayHighExchange.
        /// PrePostMarketTradeHighExchange only re-raises its notification and leaves this value in
        /// place.
        /// </summary>
        public string HighExchange
        {
            get => _HighExchange;
            set
            {
                if (_HighExchange != value)
                    SetValue(ref _HighExchange, value, () =>
                    {
                        DisplayHighExchange = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that assigns DisplayHighTime. The pre/post-market high time
        /// only re-raises the notification.
        /// </summary>
        public long? HighTime
        {
            get => _HighTime;
            set
            {
                if (_HighTime != value)
                    SetValue(ref _HighTime, value, () =>
                    {
                        DisplayHighTime = value;
                    });
            }
        }

        /// <summary>
        /// DisplayLast is shared with PrePostMarketTrade. Example: Last 10.5, then
        /// PrePostMarketTrade 10.7, leaves DisplayLast at 10.7. Setting Last to 10.5 again then
        /// does nothing, because the guard sees no change, so DisplayLast stays at 10.7 until Last
        /// takes a different value.
        /// </summary>
        public double? Last
        {
            get => _Last;
            set
            {
                if (_Last != value)
                    SetValue(ref _Last, value, () => { DisplayLast = value; });
            }
        }

        /// <summary>
        /// The only property setter that feeds DisplayOpenInterest; the pre/post-market feed has no
        /// counterpart here.
        /// </summary>
        public long? OpenInterest
        {
            get => _OpenInterest;
            set
            {
                if (_OpenInterest != value)
                    SetValue(ref _OpenInterest, value, () => { DisplayOpenInterest = value; });
            }
        }

        /// <summary>
        /// DisplayLastTrend is shared with PrePostMarketTradeTrend; the last change from either
        /// source is what the view shows.
        /// </summary>
        public DataTrend? LastTrend
        {
            get => _LastTrend;
            set
            {
                if (_LastTrend != value)
                    SetValue(ref _LastTrend, value, () => { DisplayLastTrend = value; });
            }
        }

        /// <summary>
        /// Does two things in order: it announces LastQuantity, which is computed from _LastSize,
        /// and then copies into DisplayLastSize. That setter in turn announces DisplayLastQuantity.
        /// </summary>
        public long? LastSize
        {
            get => _LastSize;
            set
            {
                if (_LastSize != value)
                    SetValue(ref _LastSize, value, () =>
                    {
                        RaisePropertyChanged(nameof(LastQuantity));
                        DisplayLastSize = value;
                    });
            }
        }

        /// <summary>
        /// Uses the same rule as AskQuantity. Example: LastSize 250 and LotSize 4 give 1000.
        /// </summary>
        [MappableIgnore]
        public long? LastQuantity => (long?)(_LastSize * (_LotSize ?? 1));

        public string LastUpdateDate
        {
            get => _LastUpdateDate;
            set { if (_LastUpdateDate != value) SetValue(ref _LastUpdateDate, value); }
        }

        public long? LimitHighLowTime
        {
            get => _LimitHighLowTime;
            set { if (_LimitHighLowTime != value) SetValue(ref _LimitHighLowTime, value); }
        }

        public double? LimitHighPrice
        {
            get => _LimitHighPrice;
            set { if (_LimitHighPrice != value) SetValue(ref _LimitHighPrice, value); }
        }

        public double? LimitLowPrice
        {
            get => _LimitLowPrice;
            set { if (_LimitLowPrice != value) SetValue(ref _LimitLowPrice, value); }
        }

        /// <summary>
        /// Stored as received; nothing in this class reads LocalCode.
        /// </summary>
        public string LocalCode
        {
            get => _LocalCode;
            set { if (_LocalCode != value) SetValue(ref _LocalCode, value); }
        }

        /// <summary>
        /// Changing the lot size leaves every stored size alone and only re-raises the four
        /// quantity names, which recompute on their next read. Example: with AskSize 3, changing
        /// LotSize from null to 100 moves AskQuantity from 3 to 300.
        /// </summary>
        public double? LotSize
        {
            get => _LotSize;
            set
            {
                if (_LotSize != value)
                    SetValue(ref _LotSize, value, () => RaisePropertiesChanged(lotSizeDependentProperties));
            }
        }

        /// <summary>
        /// Copies into DisplayLow, which PrePostMarketTradeLow also writes; the last change from
        /// either source is what the view shows.
        /// </summary>
        public double? Low
        {
            get => _Low;
            set
            {
                if (_Low != value)
                    SetValue(ref _Low, value, () =>
                    {
                        DisplayLow = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that assigns DisplayLowExchange. PrePostMarketTradeLowExchange
        /// only re-raises the notification.
        /// </summary>
        public string LowExchange
        {
            get => _LowExchange;
            set
            {
                if (_LowExchange != value)
                    SetValue(ref _LowExchange, value, () =>
                    {
                        DisplayLowExchange = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that assigns DisplayLowTime. PrePostMarketTradeLowTime only
        /// re-raises the notification.
        /// </summary>
        public long? LowTime
        {
            get => _LowTime;
            set
            {
                if (_LowTime != value)
                    SetValue(ref _LowTime, value, () =>
                    {
                        DisplayLowTime = value;
                    });
            }
        }

        /// <summary>
        /// Recalculates OTCMarketTier from the new tier and whatever PermissionId holds now.
        /// PermissionId does the same in reverse, so both arrival orders end with a tier text based
        /// on both values.
        /// </summary>
        public string MarketTier
        {
            get => _MarketTier;
            set
            {
                if (_MarketTier != value)
                    SetValue(ref _MarketTier, value, () =>
                    {
                        OTCMarketTier = MktLibBoHelper.OTCMarketTierDisplay(PermissionId, value);
                    });
            }
        }

        public double? Open
        {
            get => _Open;
            set { if (_Open != value) SetValue(ref _Open, value); }
        }

        public string OpenExchange
        {
            get => _OpenExchange;
            set { if (_OpenExchange != value) SetValue(ref _OpenExchange, value); }
        }

        public long? OpenTime
        {
            get => _OpenTime;
            set { if (_OpenTime != value) SetValue(ref _OpenTime, value); }
        }

        public double? PercentChange
        {
            get => _PercentChange;
            set { if (_PercentChange != value) SetValue(ref _PercentChange, value); }
        }

        public DataTrend? PercentChangeTrend
        {
            get => _PercentChangeTrend;
            set { if (_PercentChangeTrend != value) SetValue(ref _PercentChangeTrend, value); }
        }

        /// <summary>
        /// Recalculates OTCMarketTier with the current MarketTier. It does not recalculate
        /// ShortSalePriceRestrictedDescription, which depends on PermissionId too, so that text
        /// keeps the permission that was current when ShortSalePriceRestricted last changed.
        /// </summary>
        public long? PermissionId
        {
            get => _PermissionId;
            set
            {
                if (_PermissionId != value)
                    SetValue(ref _PermissionId, value, () =>
                    {
                        OTCMarketTier = MktLibBoHelper.OTCMarketTierDisplay(value, MarketTier);
                    });
            }
        }

        /// <summary>
        /// Shares DisplayCumulativeValue with CumulativeValue; the last changed source wins.
        /// </summary>
        public double? PrePostMarketCumulativeValue
        {
            get => _PrePostMarketCumulativeValue;
            set
            {
                if (_PrePostMarketCumulativeValue != value)
                    SetValue(ref _PrePostMarketCumulativeValue, value, () =>
                    {
                        DisplayCumulativeValue = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayCumulativeVolume with Volume; the last changed source wins.
        /// </summary>
        public long? PrePostMarketCumulativeVolume
        {
            get => _PrePostMarketCumulativeVolume;
            set
            {
                if (_PrePostMarketCumulativeVolume != value)
                    SetValue(ref _PrePostMarketCumulativeVolume, value, () =>
                    {
                        DisplayCumulativeVolume = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayLast with Last; see the trace on Last.
        /// </summary>
        public double? PrePostMarketTrade
        {
            get => _PrePostMarketTrade;
            set
            {
                if (_PrePostMarketTrade != value)
                    SetValue(ref _PrePostMarketTrade, value, () =>
                    {
                        DisplayLast = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayLastTrend with LastTrend; the last changed source wins.
        /// </summary>
        public DataTrend? PrePostMarketTradeTrend
        {
            get => _PrePostMarketTradeTrend;
            set
            {
                if (_PrePostMarketTradeTrend != value)
                    SetValue(ref _PrePostMarketTradeTrend, value, () =>
                    {
                        DisplayLastTrend = value;
                    });
            }
        }

        /// <summary>
        /// The only property setter that assigns DisplayTradeCondition. TradeCondition changes only
        /// re-raise the notification for it.
        /// </summary>
        public string PrePostMarketTradeCondition
        {
            get => _PrePostMarketTradeCondition;
            set
            {
                if (_PrePostMarketTradeCondition != value)
                    SetValue(ref _PrePostMarketTradeCondition, value, () =>
                    {
                        DisplayTradeCondition = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayTradeExchange with TradeExchange; the last changed source wins.
        /// </summary>
        public string PrePostMarketTradeExchange
        {
            get => _PrePostMarketTradeExchange;
            set
            {
                if (_PrePostMarketTradeExchange != value)
                    SetValue(ref _PrePostMarketTradeExchange, value, () =>
                    {
                        DisplayTradeExchange = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayHigh with High; the last changed source wins.
        /// </summary>
        public double? PrePostMarketTradeHigh
        {
            get => _PrePostMarketTradeHigh;
            set
            {
                if (_PrePostMarketTradeHigh != value)
                    SetValue(ref _PrePostMarketTradeHigh, value, () =>
                    {
                        DisplayHigh = value;
                    });
            }
        }

        /// <summary>
        /// Only raises the DisplayHighExchange notification. It leaves that value unchanged, so the
        /// displayed exchange still comes from HighExchange.
        /// </summary>
        public string PrePostMarketTradeHighExchange
        {
            get => _PrePostMarketTradeHighExchange;
            set
            {
                if (_PrePostMarketTradeHighExchange != value)
                    SetValue(ref _PrePostMarketTradeHighExchange, value,
                        () => RaisePropertyChanged(nameof(DisplayHighExchange)));
            }
        }

        /// <summary>
        /// Only raises the DisplayHighTime notification; the displayed time still comes from
        /// HighTime.
        /// </summary>
        public long? PrePostMarketTradeHighTime
        {
            get => _PrePostMarketTradeHighTime;
            set
            {
                if (_PrePostMarketTradeHighTime != value)
                    SetValue(ref _PrePostMarketTradeHighTime, value,
                        () => RaisePropertyChanged(nameof(DisplayHighTime)));
            }
        }

        /// <summary>
        /// Stored as received; the only place it is read is GetValue.
        /// </summary>
        public string PrePostMarketTradeId
        {
            get => _PrePostMarketTradeId;
            set { if (_PrePostMarketTradeId != value) SetValue(ref _PrePostMarketTradeId, value); }
        }

        /// <summary>
        /// Shares DisplayLow with Low; the last changed source wins.
        /// </summary>
        public double? PrePostMarketTradeLow
        {
            get => _PrePostMarketTradeLow;
            set
            {
                if (_PrePostMarketTradeLow != value)
                    SetValue(ref _PrePostMarketTradeLow, value, () =>
                    {
                        DisplayLow = value;
                    });
            }
        }

        /// <summary>
        /// Only raises the DisplayLowExchange notification; the displayed value still comes from
        /// LowExchange.
        /// </summary>
        public string PrePostMarketTradeLowExchange
        {
            get => _PrePostMarketTradeLowExchange;
            set
            {
                if (_PrePostMarketTradeLowExchange != value)
                    SetValue(ref _PrePostMarketTradeLowExchange, value,
                        () => RaisePropertyChanged(nameof(DisplayLowExchange)));
            }
        }

        /// <summary>
        /// Only raises the DisplayLowTime notification; the displayed value still comes from
        /// LowTime.
        /// </summary>
        public long? PrePostMarketTradeLowTime
        {
            get => _PrePostMarketTradeLowTime;
            set
            {
                if (_PrePostMarketTradeLowTime != value)
                    SetValue(ref _PrePostMarketTradeLowTime, value,
                        () => RaisePropertyChanged(nameof(DisplayLowTime)));
            }
        }

        /// <summary>
        /// Copies into DisplayLastSize, which then announces DisplayLastQuantity. It doesn't touch
        /// LastSize or LastQuantity, so the regular last quantity stays as it was.
        /// </summary>
        public long? PrePostMarketTradeSize
        {
            get => _PrePostMarketTradeSize;
            set
            {
                if (_PrePostMarketTradeSize != value)
                    SetValue(ref _PrePostMarketTradeSize, value, () =>
                    {
                        DisplayLastSize = value;
                    });
            }
        }

        /// <summary>
        /// Shares DisplayTradeTime with TradeTime; the last changed source wins.
        /// </summary>
        public TimeSpan? PrePostMarketTradeTime
        {
            get => _PrePostMarketTradeTime;
            set
            {
                if (_PrePostMarketTradeTime != value)
                    SetValue(ref _PrePostMarketTradeTime, value, () =>
                    {
                        DisplayTradeTime = value;
                    });
            }
        }

        /// <summary>
        /// The previous bid, ask and close are stored as received; nothing in this class derives
        /// them or uses them.
        /// </summary>
        public double? PreviousAsk
        {
            get => _PreviousAsk;
            set { if (_PreviousAsk != value) SetValue(ref _PreviousAsk, value); }
        }

        public double? PreviousBid
        {
            get => _PreviousBid;
            set { if (_PreviousBid != value) SetValue(ref _PreviousBid, value); }
        }

        public double? PreviousClose
        {
            get => _PreviousClose;
            set { if (_PreviousClose != value) SetValue(ref _PreviousClose, value); }
        }

        public string PreviousCloseDate
        {
            get => _PreviousCloseDate;
            set { if (_PreviousCloseDate != value) SetValue(ref _PreviousCloseDate, value); }
        }

        public string QuoteDate
        {
            get => _QuoteDate;
            set { if (_QuoteDate != value) SetValue(ref _QuoteDate, value); }
        }

        /// <summary>
        /// QuoteLotSize is separate from LotSize and plays no part in any quantity calculation.
        /// </summary>
        public double? QuoteLotSize
        {
            get => _QuoteLotSize;
            set { if (_QuoteLotSize != value) SetValue(ref _QuoteLotSize, value); }
        }

        /// <summary>
        /// The description comes from MktLibBoHelper, using PermissionId as it is at this moment. A
        /// PermissionId that arrives later doesn't refresh it, so set PermissionId first when both
        /// come in one update.
        /// </summary>
        public string ShortSalePriceRestricted
        {
            get => _ShortSalePriceRestricted;
            set
            {
                if (_ShortSalePriceRestricted != value)
                    SetValue(ref _ShortSalePriceRestricted, value, () =>
                    {
                        ShortSalePriceRestrictedDescription =
                            MktLibBoHelper.ShortSalePriceRestrictedStatus(PermissionId, value);
                    });
            }
        }

        /// <summary>
        /// Has no equality guard of its own; BindableBase.SetValue compares values anyway, so an
        /// identical value raises no notification.
        /// </summary>
        public string OTCMarketTier
        {
            get => _OTCMarketTier;
            set { SetValue(ref _OTCMarketTier, value); }
        }

        public long? State
        {
            get => _State;
            set { if (_State != value) SetValue(ref _State, value); }
        }

        public long? StatusChangeTime
        {
            get => _StatusChangeTime;
            set { if (_StatusChangeTime != value) SetValue(ref _StatusChangeTime, value); }
        }

        /// <summary>
        /// Symbol is one of the two property names that GetPropertyError answers, so the status
        /// warning can also show on the symbol cell.
        /// </summary>
        public string Symbol
        {
            get => _Symbol;
            set { if (_Symbol != value) SetValue(ref _Symbol, value); }
        }

        /// <summary>
        /// Raises DisplayTradeCondition and DisplayTradeConditionDesc but assigns neither one, so
        /// bound cells re-read values that only PrePostMarketTradeCondition or SetValue set.
        /// </summary>
        public string TradeCondition
        {
            get => _TradeCondition;
            set
            {
                if (_TradeCondition != value)
                    SetValue(ref _TradeCondition, value,
                        () => RaisePropertiesChanged(TradeConditionDependetProperties));
            }
        }

        public long? TradeCount
        {
            get => _TradeCount;
            set { if (_TradeCount != value) SetValue(ref _TradeCount, value); }
        }

        /// <summary>
        /// Shares DisplayTradeExchange with PrePostMarketTradeExchange; the last changed source
        /// wins.
        /// </summary>
        public string TradeExchange
        {
            get => _TradeExchange;
            set
            {
                if (_TradeExchange != value)
                    SetValue(ref _TradeExchange, value, () =>
                    {
                        DisplayTradeExchange = value;
                    });
            }
        }

        public string TradeId
        {
            get => _TradeId;
            set { if (_TradeId != value) SetValue(ref _TradeId, value); }
        }

        /// <summary>
        /// Shares DisplayTradeTime with PrePostMarketTradeTime; the last changed source wins.
        /// </summary>
        public TimeSpan? TradeTime
        {
            get => _TradeTime;
            set
            {
                if (_TradeTime != value)
                    SetValue(ref _TradeTime, value, () =>
                    {
                        DisplayTradeTime = value;
                    });
            }
        }

        public long? UpdateId
        {
            get => _UpdateId;
            set { if (_UpdateId != value) SetValue(ref _UpdateId, value); }
        }

        /// <summary>
        /// Shares DisplayCumulativeVolume with PrePostMarketCumulativeVolume; the last changed
        /// source wins.
        /// </summary>
        public long? Volume
        {
            get => _Volume;
            set
            {
                if (_Volume != value)
                    SetValue(ref _Volume, value, () =>
                    {
                        DisplayCumulativeVolume = value;
                    });
            }
        }

        public string Mic
        {
            get => _Mic;
            set { if (_Mic != value) SetValue(ref _Mic, value); }
        }

        public string OMSSymbol
        {
            get => _OMSSymbol;
            set { if (_OMSSymbol != value) SetValue(ref _OMSSymbol, value); }
        }

        /// <summary>
        /// The detail lookup runs on every assignment, even an unchanged one. An empty or unlisted
        /// code leaves TradingStatusReasonDetail as it was. Example: "0x43" sets the detail to
        /// "Regulatory Concern"; a following empty string clears the code, but that detail stays.
        /// </summary>
        public string TradingStatusReason
        {
            get => _TradingStatusReason;
            set
            {
                if (_TradingStatusReason != value) SetValue(ref _TradingStatusReason, value);
                if (!string.IsNullOrEmpty(_TradingStatusReason) && TradingStatusReasonDesc.ContainsKey(_TradingStatusReason))
                    TradingStatusReasonDetail = TradingStatusReasonDesc[_TradingStatusReason];
            }
        }

        public string TradingStatusReasonDetail
        {
            get => _TradingStatusReasonDetail;
            set { if (_TradingStatusReasonDetail != value) SetValue(ref _TradingStatusReasonDetail, value); }
        }

        /// <summary>
        /// One incoming code is stored as an empty string, so it never matches a table entry and
        /// shows no warning. An empty or unlisted status leaves TradingStatusDetail as it was.
        /// </summary>
        public string TradingStatus
        {
            get => _TradingStatus;
            set
            {
                // The guard compares the incoming code, not the stored one. Resending that special
                // code therefore reaches SetValue each time, which finds the stored empty string
                // unchanged and raises nothing.
                if (_TradingStatus != value) SetValue(ref _TradingStatus, value == "0x54" ? "" : value);
                if (!string.IsNullOrEmpty(_TradingStatus) && TradingStatusDesc.ContainsKey(_TradingStatus))
                    TradingStatusDetail = TradingStatusDesc[_TradingStatus];
            }
        }

        /// <summary>
        /// Normally written by the TradingStatus setter from TradingStatusDesc. SetValue can
        /// override it until the next status that is found in the table.
        /// </summary>
        public string TradingStatusDetail
        {
            get => _TradingStatusDetail;
            set
            {
                if (_TradingStatusDetail != value) SetValue(ref _TradingStatusDetail, value);
            }
        }
        #endregion

        #region Display

        /// <summary>
        /// The Display properties are what the view binds to. Their source setters overwrite them,
        /// so a direct write here lasts only until the next change to the matching source property.
        /// </summary>
        public double? DisplayCumulativeValue
        {
            get => _DisplayCumulativeValue;
            set { if (_DisplayCumulativeValue != value) SetValue(ref _DisplayCumulativeValue, value); }
        }

        /// <summary>
        /// Fed by Volume and PrePostMarketCumulativeVolume.
        /// </summary>
        public long? DisplayCumulativeVolume
        {
            get => _DisplayCumulativeVolume;
            set { if (_DisplayCumulativeVolume != value) SetValue(ref _DisplayCumulativeVolume, value); }
        }

        /// <summary>
        /// Fed by Last and PrePostMarketTrade.
        /// </summary>
        public double? DisplayLast
        {
            get => _DisplayLast;
            set { if (_DisplayLast != value) SetValue(ref _DisplayLast, value); }
        }

        public long? DisplayOpenInterest
        {
            get => _DisplayOpenInterest;
            set
            {
                if (_DisplayOpenInterest != value) SetValue(ref _DisplayOpenInterest, value);
            }
        }

        /// <summary>
        /// Fed by High and PrePostMarketTradeHigh.
        /// </summary>
        public double? DisplayHigh
        {
            get => _DisplayHigh;
            set { if (_DisplayHigh != value) SetValue(ref _DisplayHigh, value); }
        }

        /// <summary>
        /// Fed only by Vwap.
        /// </summary>
        public double? DisplayVWAP
        {
            get => _DisplayVWAP;
            set { if (_DisplayVWAP != value) SetValue(ref _DisplayVWAP, value); }
        }

        /// <summary>
        /// The guard reads the property, which returns the same field, so it behaves like the other
        /// guards.
        /// </summary>
        public string DisplayHighExchange
        {
            get => _DisplayHighExchange;
            set { if (DisplayHighExchange != value) SetValue(ref _DisplayHighExchange, value); }
        }

        public long? DisplayHighTime
        {
            get => _DisplayHighTime;
            set { if (_DisplayHighTime != value) SetValue(ref _DisplayHighTime, value); }
        }

        /// <summary>
        /// Fed by Low and PrePostMarketTradeLow.
        /// </summary>
        public double? DisplayLow
        {
            get => _DisplayLow;
            set { if (_DisplayLow != value) SetValue(ref _DisplayLow, value); }
        }

        public string DisplayLowExchange
        {
            get => _DisplayLowExchange;
            set { if (_DisplayLowExchange != value) SetValue(ref _DisplayLowExchange, value); }
        }

        public long? DisplayLowTime
        {
            get => _DisplayLowTime;
            set { if (_DisplayLowTime != value) SetValue(ref _DisplayLowTime, value); }
        }

        /// <summary>
        /// Fed by LastSize and PrePostMarketTradeSize. Each change announces DisplayLastQuantity,
        /// because that value is computed from this field.
        /// </summary>
        public long? DisplayLastSize
        {
            get => _DisplayLastSize;
            set
            {
                if (_DisplayLastSize != value)
                    SetValue(ref _DisplayLastSize, value, () =>
                    {
                        RaisePropertyChanged(nameof(DisplayLastQuantity));
                    });
            }
        }
        
        /// <summary>
        /// The lot-scaled display quantity; LotSize changes re-raise it. Example: DisplayLastSize
        /// 50 and LotSize 10 give 500; a null size gives null.
        /// </summary>
        [MappableIgnore]
        public long? DisplayLastQuantity => (long?)(_DisplayLastSize * (_LotSize ?? 1));

        /// <summary>
        /// Fed by LastTrend and PrePostMarketTradeTrend.
        /// </summary>
        public DataTrend? DisplayLastTrend
        {
            get => _DisplayLastTrend;
            set { if (_DisplayLastTrend != value) SetValue(ref _DisplayLastTrend, value); }
        }

        /// <summary>
        /// Fed by TradeTime and PrePostMarketTradeTime.
        /// </summary>
        public TimeSpan? DisplayTradeTime
        {
            get => _DisplayTradeTime;
            set { if (_DisplayTradeTime != value) SetValue(ref _DisplayTradeTime, value); }
        }

        /// <summary>
        /// Assigned only by PrePostMarketTradeCondition and by SetValue; TradeCondition only
        /// re-raises it.
        /// </summary>
        public string DisplayTradeCondition
        {
            get => _DisplayTradeCondition;
            set { if (_DisplayTradeCondition != value) SetValue(ref _DisplayTradeCondition, value); }
        }

        /// <summary>
        /// Fed by TradeExchange and PrePostMarketTradeExchange.
        /// </summary>
        public string DisplayTradeExchange
        {
            get => _DisplayTradeExchange;
            set { if (_DisplayTradeExchange != value) SetValue(ref _DisplayTradeExchange, value); }
        }

        /// <summary>
        /// No other property setter assigns this value; only SetValue does. TradeCondition changes
        /// re-raise its notification.
        /// </summary>
        public string DisplayTradeConditionDesc
        {
            get => _DisplayTradeConditionDesc;
            set
            {
                if (_DisplayTradeConditionDesc != value)
                    SetValue(ref _DisplayTradeConditionDesc, value);
            }
        }

        #endregion

        #region Options

        /// <summary>
        /// SetProperty runs the callback only when the value really changed. The callback then
        /// resets the mid to the average of bid and ask when their sum is positive, and to 0
        /// otherwise. Example: bid 0.20 and ask 0.30 give 0.25; bid 0.20 and ask -0.50 give 0.
        /// </summary>
        public double BidImpliedVolatility
        {
            get => _BidImpliedVolatility;
            set
            {
                SetProperty(ref _BidImpliedVolatility, value, nameof(BidImpliedVolatility),
                    () =>
                    {
                        // The name is passed explicitly; otherwise the caller-name default would
                        // report the enclosing property, BidImpliedVolatility, instead of
                        // MidImpliedVolatility.
                        SetValue(ref _MidImpliedVolatility,
                            _BidImpliedVolatility + _AskImpliedVolatility > 0
                                ? (_BidImpliedVolatility + _AskImpliedVolatility) / 2.0
                                : 0, nameof(MidImpliedVolatility));
                    });
            }
        }

        /// <summary>
        /// Mirrors BidImpliedVolatility. Either side changing recalculates the mid from both fields
        /// as they now stand, so the order of the two updates doesn't matter.
        /// </summary>
        public double AskImpliedVolatility
        {
            get => _AskImpliedVolatility;
            set
            {
                SetProperty(ref _AskImpliedVolatility, value, nameof(AskImpliedVolatility),
                    () =>
                    {
                        SetValue(ref _MidImpliedVolatility,
                            _BidImpliedVolatility + _AskImpliedVolatility > 0
                                ? (_BidImpliedVolatility + _AskImpliedVolatility) / 2.0
                                : 0, nameof(MidImpliedVolatility));
                    });
            }
        }

        /// <summary>
        /// A value written here lasts only until the next real change to the bid or ask implied
        /// volatility, which recalculates it.
        /// </summary>
        public double MidImpliedVolatility
        {
            get => _MidImpliedVolatility;
            set
            {
                SetValue(ref _MidImpliedVolatility, value,
                    nameof(MidImpliedVolatility));
            }
        }

        /// <summary>
        /// The greeks are stored as received. SetProperty raises the named notification only when
        /// the value differs from the stored one.
        /// </summary>
        public double Delta
        {
            get => _Delta;
            set { SetProperty(ref _Delta, value, nameof(Delta)); }
        }

        public double Gamma
        {
            get => _Gamma;
            set { SetProperty(ref _Gamma, value, nameof(Gamma)); }
        }

        public double Rho
        {
            get => _Rho;
            set { SetProperty(ref _Rho, value, nameof(Rho)); }
        }

        public double Vega
        {
            get => _Vega;
            set { SetProperty(ref _Vega, value, nameof(Vega)); }
        }

        public double Theta
        {
            get => _Theta;
            set { SetProperty(ref _Theta, value, nameof(Theta)); }
        }
        #endregion

        #region others
        /// <summary>
        /// Any non-empty value makes GetPropertyError add a short-sale warning, but only while the
        /// status check hasn't already returned early.
        /// </summary>
        public string ShortSalePriceRestrictedDescription
        {
            get => _ShortSalePriceRestrictedDescription;
            set { SetValue(ref _ShortSalePriceRestrictedDescription, value); }
        }
        #endregion
        #region  ISupportValidationErrorInfo

        /// <summary>
        /// Always leaves info untouched, so the whole row never gets an error; warnings only come
        /// per property.
        /// </summary>
        public void GetError(ErrorInfo info)
        {
        }

        /// <summary>
        /// DevExpress editors call this for each bound property. Text is appended to info.ErrorText
        /// rather than replacing it, and either warning sets ErrorType to Warning.
        /// </summary>
        public void GetPropertyError(string propertyName, ErrorInfo info)
        {
            // Only the Symbol and TradingStatus cells get warnings; every other property name
            // leaves info untouched.
            if (propertyName == nameof(Symbol) || propertyName == nameof(TradingStatus))
            {
                // Empty status codes and the three listed codes never produce a status warning.
                // Those three are never looked up in the table.
                if ((!string.IsNullOrEmpty(TradingStatus) && TradingStatus != "0x33" && TradingStatus != "0x54" && TradingStatus != "0x51"))
                {
                    // This return leaves the whole method, so a status code missing from
                    // TradingStatusDesc also suppresses the short-sale warning below.
                    if (!TradingStatusDesc.ContainsKey(TradingStatus))
                        return;
                    info.ErrorType = ErrorType.Warning;
                    // Example: status "0x32" with reason "0x43" appends "Trading Halt: Regulatory
                    // Concern" and a newline. A missing or unlisted reason appends "Reason
                    // Unknown" instead, still marked as a warning.
                    if (!string.IsNullOrEmpty(TradingStatusReason) && TradingStatusReasonDesc.ContainsKey(TradingStatusReason))
                        info.ErrorText += TradingStatusDesc[TradingStatus] + ": " + TradingStatusReasonDesc[TradingStatusReason] + "\n";
                    else
                        info.ErrorText += "Reason Unknown\n";
                }
                // Reached when the status is empty, one of the three skipped codes, or a listed
                // code. It appends without a trailing newline, after any status text.
                if (!string.IsNullOrEmpty(ShortSalePriceRestrictedDescription))
                {
                    info.ErrorType = ErrorType.Warning;
                    info.ErrorText += "Short Sale Price Restricted: " + ShortSalePriceRestrictedDescription;
                }
            }
        }
        #endregion

        #region IGetSetValue

        /// <summary>
        /// Retrieves a value by its key.
        /// </summary>
        public object GetValue(string key)
        {
            // Each case returns the property, so computed quantities are worked out at call time.
            // An unset nullable value comes back as null. An unknown key also gives null, so
            // callers can't tell a missing key from an empty value.
            switch (key)
            {
                case nameof(Ask):
                    return Ask;
                case nameof(AskCondition):
                    return AskCondition;
                case nameof(AskExchange):
                    return AskExchange;
                case nameof(AskSize):
                    return AskSize;
                // Read-only computed keys such as this one can be read here but have no case in
                // SetValue.
                case nameof(AskQuantity):
                    return AskQuantity;
                case nameof(AskTime):
                    return AskTime;
                case nameof(AskTrend):
                    return AskTrend;
                case nameof(Bid):
                    return Bid;
                case nameof(BidCondition):
                    return BidCondition;
                case nameof(BidExchange):
                    return BidExchange;
                case nameof(BidSize):
                    return BidSize;
                case nameof(BidQuantity):
                    return BidQuantity;
                case nameof(BidTime):
                    return BidTime;
                case nameof(BidTrend):
                    return BidTrend;
                case nameof(Change):
                    return Change;
                case nameof(ChangeTrend):
                    return ChangeTrend;
                case nameof(ClientIdentity):
                    return ClientIdentity;
                case nameof(Close):
                    return Close;
                case nameof(CumulativePrice):
                    return CumulativePrice;
                case nameof(CumulativeValue):
                    return CumulativeValue;
                case nameof(Currency):
                    return Currency;
                case nameof(EntityType):
                    return EntityType;
                case nameof(FinancialStatus):
                    return FinancialStatus;
                case nameof(High):
                    return High;
                case nameof(Vwap):
                    return Vwap;
                case nameof(HighExchange):
                    return HighExchange;
                case nameof(HighTime):
                    return HighTime;
                case nameof(Last):
                    return Last;
                case nameof(OpenInterest):
                    return OpenInterest;
                case nameof(LastTrend):
                    return LastTrend;
                case nameof(LastSize):
                    return LastSize;
                case nameof(LastQuantity):
                    return LastQuantity;
                case nameof(LastUpdateDate):
                    return LastUpdateDate;
                case nameof(LimitHighLowTime):
                    return LimitHighLowTime;
                case nameof(LimitHighPrice):
                    return LimitHighPrice;
                case nameof(LimitLowPrice):
                    return LimitLowPrice;
                case nameof(LocalCode):
                    return LocalCode;
                case nameof(LotSize):
                    return LotSize;
                case nameof(Low):
                    return Low;
                case nameof(LowExchange):
                    return LowExchange;
                case nameof(LowTime):
                    return LowTime;
                case nameof(MarketTier):
                    return MarketTier;
                case nameof(Open):
                    return Open;
                case nameof(OpenExchange):
                    return OpenExchange;
                case nameof(OpenTime):
                    return OpenTime;
                case nameof(PercentChange):
                    return PercentChange;
                case nameof(PercentChangeTrend):
                    return PercentChangeTrend;
                case nameof(PermissionId):
                    return PermissionId;
                case nameof(PrePostMarketCumulativeValue):
                    return PrePostMarketCumulativeValue;
                case nameof(PrePostMarketCumulativeVolume):
                    return PrePostMarketCumulativeVolume;
                case nameof(PrePostMarketTrade):
                    return PrePostMarketTrade;
                case nameof(PrePostMarketTradeTrend):
                    return PrePostMarketTradeTrend;
                case nameof(PrePostMarketTradeCondition):
                    return PrePostMarketTradeCondition;
                case nameof(PrePostMarketTradeExchange):
                    return PrePostMarketTradeExchange;
                case nameof(PrePostMarketTradeHigh):
                    return PrePostMarketTradeHigh;
                case nameof(PrePostMarketTradeHighExchange):
                    return PrePostMarketTradeHighExchange;
                case nameof(PrePostMarketTradeHighTime):
                    return PrePostMarketTradeHighTime;
                case nameof(PrePostMarketTradeId):
                    return PrePostMarketTradeId;
                case nameof(PrePostMarketTradeLow):
                    return PrePostMarketTradeLow;
                case nameof(PrePostMarketTradeLowExchange):
                    return PrePostMarketTradeLowExchange;
                case nameof(PrePostMarketTradeLowTime):
                    return PrePostMarketTradeLowTime;
                case nameof(PrePostMarketTradeSize):
                    return PrePostMarketTradeSize;
                case nameof(PrePostMarketTradeTime):
                    return PrePostMarketTradeTime;
                case nameof(PreviousAsk):
                    return PreviousAsk;
                case nameof(PreviousBid):
                    return PreviousBid;
                case nameof(PreviousClose):
                    return PreviousClose;
                case nameof(PreviousCloseDate):
                    return PreviousCloseDate;
                case nameof(QuoteDate):
                    return QuoteDate;
                case nameof(QuoteLotSize):
                    return QuoteLotSize;
                case nameof(ShortSalePriceRestricted):
                    return ShortSalePriceRestricted;
                case nameof(OTCMarketTier):
                    return OTCMarketTier;
                case nameof(State):
                    return State;
                case nameof(StatusChangeTime):
                    return StatusChangeTime;
                case nameof(Symbol):
                    return Symbol;
                case nameof(TradeCondition):
                    return TradeCondition;
                case nameof(TradeCount):
                    return TradeCount;
                case nameof(TradeExchange):
                    return TradeExchange;
                case nameof(TradeId):
                    return TradeId;
                case nameof(TradeTime):
                    return TradeTime;
                case nameof(UpdateId):
                    return UpdateId;
                case nameof(Volume):
                    return Volume;
                case nameof(Mic):
                    return Mic;
                case nameof(OMSSymbol):
                    return OMSSymbol;
                case nameof(TradingStatusReason):
                    return TradingStatusReason;
                case nameof(TradingStatusReasonDetail):
                    return TradingStatusReasonDetail;
                case nameof(TradingStatus):
                    return TradingStatus;
                case nameof(TradingStatusDetail):
                    return TradingStatusDetail;
                case nameof(DisplayCumulativeValue):
                    return DisplayCumulativeValue;
                case nameof(DisplayCumulativeVolume):
                    return DisplayCumulativeVolume;
                case nameof(DisplayLast):
                    return DisplayLast;
                case nameof(DisplayOpenInterest):
                    return DisplayOpenInterest;
                case nameof(DisplayHigh):
                    return DisplayHigh;
                case nameof(DisplayVWAP):
                    return DisplayVWAP;
                case nameof(DisplayHighExchange):
                    return DisplayHighExchange;
                case nameof(DisplayHighTime):
                    return DisplayHighTime;
                case nameof(DisplayLow):
                    return DisplayLow;
                case nameof(DisplayLowExchange):
                    return DisplayLowExchange;
                case nameof(DisplayLowTime):
                    return DisplayLowTime;
                case nameof(DisplayLastSize):
                    return DisplayLastSize;
                case nameof(DisplayLastQuantity):
                    return DisplayLastQuantity;
                case nameof(DisplayLastTrend):
                    return DisplayLastTrend;
                case nameof(DisplayTradeTime):
                    return DisplayTradeTime;
                case nameof(DisplayTradeCondition):
                    return DisplayTradeCondition;
                case nameof(DisplayTradeExchange):
                    return DisplayTradeExchange;
                case nameof(DisplayTradeConditionDesc):
                    return DisplayTradeConditionDesc;
                case nameof(BidImpliedVolatility):
                    return BidImpliedVolatility;
                case nameof(AskImpliedVolatility):
                    return AskImpliedVolatility;
                case nameof(MidImpliedVolatility):
                    return MidImpliedVolatility;
                case nameof(Delta):
                    return Delta;
                case nameof(Gamma):
                    return Gamma;
                case nameof(Rho):
                    return Rho;
                case nameof(Vega):
                    return Vega;
                case nameof(Theta):
                    return Theta;
                case nameof(ShortSalePriceRestrictedDescription):
                    return ShortSalePriceRestrictedDescription;
                // An unknown or misspelled key ends here and returns null without raising any
                // error.
                default:
                    return default(object);
            }
        }

        /// <summary>
        /// Sets a value by its key.
        /// </summary>
        public void SetValue(string key, object value)
        {
            // Each case assigns through the property, so guards, notifications and Display copies
            // all run. Keys of read-only computed properties and unknown keys match no case and
            // are ignored without any error.
            switch (key)
            {
                case nameof(Ask):
                    Ask = Convert.ToDouble(value);
                    break;
                case nameof(AskCondition):
                    AskCondition = Convert.ToString(value);
                    break;
                case nameof(AskExchange):
                    AskExchange = Convert.ToString(value);
                    break;
                // Convert.ToInt64 turns null into 0 as well, and rounds a double to the nearest
                // integer. Example: 2.5 becomes 2 and 3.5 becomes 4.
                case nameof(AskSize):
                    AskSize = Convert.ToInt64(value);
                    break;
                // An unboxing cast: null throws, and so does any boxed value that isn't a
                // TimeSpan, such as a string or a tick count.
                case nameof(AskTime):
                    AskTime = (TimeSpan)value;
                    break;
                // The cast to a nullable enum accepts null and a boxed DataTrend, but throws for a
                // boxed int or a string.
                case nameof(AskTrend):
                    AskTrend = (DataTrend?)value;
                    break;
                case nameof(Bid):
                    Bid = Convert.ToDouble(value);
                    break;
                case nameof(BidCondition):
                    BidCondition = Convert.ToString(value);
                    break;
                case nameof(BidExchange):
                    BidExchange = Convert.ToString(value);
                    break;
                case nameof(BidSize):
                    BidSize = Convert.ToInt64(value);
                    break;
                case nameof(BidTime):
                    BidTime = (TimeSpan)value;
                    break;
                case nameof(BidTrend):
                    BidTrend = (DataTrend?)value;
                    break;
                case nameof(Change):
                    Change = Convert.ToDouble(value);
                    break;
                case nameof(ChangeTrend):
                    ChangeTrend = (DataTrend?)value;
                    break;
                // Convert.ToString turns null into an empty string, so the stored text is ""
                // rather than null.
                case nameof(ClientIdentity):
                    ClientIdentity = Convert.ToString(value);
                    break;
                case nameof(Close):
                    Close = Convert.ToDouble(value);
                    break;
                case nameof(CumulativePrice):
                    CumulativePrice = Convert.ToDouble(value);
                    break;
                case nameof(CumulativeValue):
                    CumulativeValue = Convert.ToDouble(value);
                    break;
                case nameof(Currency):
                    Currency = Convert.ToString(value);
                    break;
                case nameof(EntityType):
                    EntityType = Convert.ToInt64(value);
                    break;
                case nameof(FinancialStatus):
                    FinancialStatus = Convert.ToString(value);
                    break;
                case nameof(High):
                    High = Convert.ToDouble(value);
                    break;
                case nameof(Vwap):
                    Vwap = Convert.ToDouble(value);
                    break;
                case nameof(HighExchange):
                    HighExchange = Convert.ToString(value);
                    break;
                case nameof(HighTime):
                    HighTime = Convert.ToInt64(value);
                    break;
                case nameof(Last):
                    Last = Convert.ToDouble(value);
                    break;
                case nameof(OpenInterest):
                    OpenInterest = Convert.ToInt64(value);
                    break;
                case nameof(LastTrend):
                    LastTrend = (DataTrend?)value;
                    break;
                case nameof(LastSize):
                    LastSize = Convert.ToInt64(value);
                    break;
                case nameof(LastUpdateDate):
                    LastUpdateDate = Convert.ToString(value);
                    break;
                case nameof(LimitHighLowTime):
                    LimitHighLowTime = Convert.ToInt64(value);
                    break;
                case nameof(LimitHighPrice):
                    LimitHighPrice = Convert.ToDouble(value);
                    break;
                case nameof(LimitLowPrice):
                    LimitLowPrice = Convert.ToDouble(value);
                    break;
                case nameof(LocalCode):
                    LocalCode = Convert.ToString(value);
                    break;
                // Goes through the LotSize setter, so the quantity notifications fire just as they
                // do for feed updates.
                case nameof(LotSize):
                    LotSize = Convert.ToDouble(value);
                    break;
                case nameof(Low):
                    Low = Convert.ToDouble(value);
                    break;
                case nameof(LowExchange):
                    LowExchange = Convert.ToString(value);
                    break;
                case nameof(LowTime):
                    LowTime = Convert.ToInt64(value);
                    break;
                case nameof(MarketTier):
                    MarketTier = Convert.ToString(value);
                    break;
                case nameof(Open):
                    Open = Convert.ToDouble(value);
                    break;
                case nameof(OpenExchange):
                    OpenExchange = Convert.ToString(value);
                    break;
                case nameof(OpenTime):
                    OpenTime = Convert.ToInt64(value);
                    break;
                case nameof(PercentChange):
                    PercentChange = Convert.ToDouble(value);
                    break;
                case nameof(PercentChangeTrend):
                    PercentChangeTrend = (DataTrend?)value;
                    break;
                // Goes through the PermissionId setter, so OTCMarketTier is recalculated; the
                // short-sale description is not.
                case nameof(PermissionId):
                    PermissionId = Convert.ToInt64(value);
                    break;
                case nameof(PrePostMarketCumulativeValue):
                    PrePostMarketCumulativeValue = Convert.ToDouble(value);
                    break;
                case nameof(PrePostMarketCumulativeVolume):
                    PrePostMarketCumulativeVolume = Convert.ToInt64(value);
                    break;
                case nameof(PrePostMarketTrade):
                    PrePostMarketTrade = Convert.ToDouble(value);
                    break;
                case nameof(PrePostMarketTradeTrend):
                    PrePostMarketTradeTrend = (DataTrend?)value;
                    break;
                case nameof(PrePostMarketTradeCondition):
                    PrePostMarketTradeCondition = Convert.ToString(value);
                    break;
                case nameof(PrePostMarketTradeExchange):
                    PrePostMarketTradeExchange = Convert.ToString(value);
                    break;
                case nameof(PrePostMarketTradeHigh):
                    PrePostMarketTradeHigh = Convert.ToDouble(value);
                    break;
                case nameof(PrePostMarketTradeHighExchange):
                    PrePostMarketTradeHighExchange = Convert.ToString(value);
                    break;
                case nameof(PrePostMarketTradeHighTime):
                    PrePostMarketTradeHighTime = Convert.ToInt64(value);
                    break;
                case nameof(PrePostMarketTradeId):
                    PrePostMarketTradeId = Convert.ToString(value);
                    break;
                case nameof(PrePostMarketTradeLow):
                    PrePostMarketTradeLow = Convert.ToDouble(value);
                    break;
                case nameof(PrePostMarketTradeLowExchange):
                    PrePostMarketTradeLowExchange = Convert.ToString(value);
                    break;
                case nameof(PrePostMarketTradeLowTime):
                    PrePostMarketTradeLowTime = Convert.ToInt64(value);
                    break;
                case nameof(PrePostMarketTradeSize):
                    PrePostMarketTradeSize = Convert.ToInt64(value);
                    break;
                case nameof(PrePostMarketTradeTime):
                    PrePostMarketTradeTime = (TimeSpan)value;
                    break;
                case nameof(PreviousAsk):
                    PreviousAsk = Convert.ToDouble(value);
                    break;
                case nameof(PreviousBid):
                    PreviousBid = Convert.ToDouble(value);
                    break;
                case nameof(PreviousClose):
                    PreviousClose = Convert.ToDouble(value);
                    break;
                case nameof(PreviousCloseDate):
                    PreviousCloseDate = Convert.ToString(value);
                    break;
                case nameof(QuoteDate):
                    QuoteDate = Convert.ToString(value);
                    break;
                case nameof(QuoteLotSize):
                    QuoteLotSize = Convert.ToDouble(value);
                    break;
                case nameof(ShortSalePriceRestricted):
                    ShortSalePriceRestricted = Convert.ToString(value);
                    break;
                case nameof(OTCMarketTier):
                    OTCMarketTier = Convert.ToString(value);
                    break;
                case nameof(State):
                    State = Convert.ToInt64(value);
                    break;
                case nameof(StatusChangeTime):
                    StatusChangeTime = Convert.ToInt64(value);
                    break;
                case nameof(Symbol):
                    Symbol = Convert.ToString(value);
                    break;
                case nameof(TradeCondition):
                    TradeCondition = Convert.ToString(value);
                    break;
                case nameof(TradeCount):
                    TradeCount = Convert.ToInt64(value);
                    break;
                case nameof(TradeExchange):
                    TradeExchange = Convert.ToString(value);
                    break;
                case nameof(TradeId):
                    TradeId = Convert.ToString(value);
                    break;
                case nameof(TradeTime):
                    TradeTime = (TimeSpan)value;
                    break;
                case nameof(UpdateId):
                    UpdateId = Convert.ToInt64(value);
                    break;
                case nameof(Volume):
                    Volume = Convert.ToInt64(value);
                    break;
                case nameof(Mic):
                    Mic = Convert.ToString(value);
                    break;
                case nameof(OMSSymbol):
                    OMSSymbol = Convert.ToString(value);
                    break;
                // Goes through the setter, so the reason detail lookup runs, and an unlisted code
                // leaves the old detail in place.
                case nameof(TradingStatusReason):
                    TradingStatusReason = Convert.ToString(value);
                    break;
                case nameof(TradingStatusReasonDetail):
                    TradingStatusReasonDetail = Convert.ToString(value);
                    break;
                // Goes through the setter, so the special code becomes an empty string here too,
                // and the detail lookup runs.
                case nameof(TradingStatus):
                    TradingStatus = Convert.ToString(value);
                    break;
                case nameof(TradingStatusDetail):
                    TradingStatusDetail = Convert.ToString(value);
                    break;
                case nameof(DisplayCumulativeValue):
                    DisplayCumulativeValue = Convert.ToDouble(value);
                    break;
                case nameof(DisplayCumulativeVolume):
                    DisplayCumulativeVolume = Convert.ToInt64(value);
                    break;
                case nameof(DisplayLast):
                    DisplayLast = Convert.ToDouble(value);
                    break;
                case nameof(DisplayOpenInterest):
                    DisplayOpenInterest = Convert.ToInt64(value);
                    break;
                case nameof(DisplayHigh):
                    DisplayHigh = Convert.ToDouble(value);
                    break;
                case nameof(DisplayVWAP):
                    DisplayVWAP = Convert.ToDouble(value);
                    break;
                case nameof(DisplayHighExchange):
                    DisplayHighExchange = Convert.ToString(value);
                    break;
                case nameof(DisplayHighTime):
                    DisplayHighTime = Convert.ToInt64(value);
                    break;
                case nameof(DisplayLow):
                    DisplayLow = Convert.ToDouble(value);
                    break;
                case nameof(DisplayLowExchange):
                    DisplayLowExchange = Convert.ToString(value);
                    break;
                case nameof(DisplayLowTime):
                    DisplayLowTime = Convert.ToInt64(value);
                    break;
                case nameof(DisplayLastSize):
                    DisplayLastSize = Convert.ToInt64(value);
                    break;
                case nameof(DisplayLastTrend):
                    DisplayLastTrend = (DataTrend?)value;
                    break;
                case nameof(DisplayTradeTime):
                    DisplayTradeTime = (TimeSpan)value;
                    break;
                case nameof(DisplayTradeCondition):
                    DisplayTradeCondition = Convert.ToString(value);
                    break;
                case nameof(DisplayTradeExchange):
                    DisplayTradeExchange = Convert.ToString(value);
                    break;
                case nameof(DisplayTradeConditionDesc):
                    DisplayTradeConditionDesc = Convert.ToString(value);
                    break;
                // A direct unboxing cast, unlike the Convert calls: null, a boxed float or a boxed
                // int throws, so only a boxed double works.
                case nameof(BidImpliedVolatility):
                    BidImpliedVolatility = (double)value;
                    break;
                case nameof(AskImpliedVolatility):
                    AskImpliedVolatility = (double)value;
                    break;
                case nameof(MidImpliedVolatility):
                    MidImpliedVolatility = Convert.ToDouble(value);
                    break;
                // The greeks also unbox directly, with the same narrow rule as the bid and ask
                // volatilities.
                case nameof(Delta):
                    Delta = (double)value;
                    break;
                case nameof(Gamma):
                    Gamma = (double)value;
                    break;
                case nameof(Rho):
                    Rho = (double)value;
                    break;
                case nameof(Vega):
                    Vega = (double)value;
                    break;
                case nameof(Theta):
                    Theta = (double)value;
                    break;
                // Writing the description directly skips MktLibBoHelper; the next real change to
                // ShortSalePriceRestricted overwrites it.
                case nameof(ShortSalePriceRestrictedDescription):
                    ShortSalePriceRestrictedDescription = Convert.ToString(value);
                    break;
            }
        }

        #endregion
    }
}
