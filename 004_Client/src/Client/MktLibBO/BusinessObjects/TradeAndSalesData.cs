/*
 * Holds the latest trade values, keeping regular-session fields and pre/post-market fields side by
 * side and funnelling both into one set of Display properties. The price, trend, size, time,
 * exchange and condition setters of both groups copy each changed value into the matching Display
 * property, so the display shows whichever feed changed last. Quantities are computed on read as
 * size times LotSize, with 1 standing in for a missing LotSize. The condition code becomes a text
 * label through a fixed character table. Setters that feed computed properties raise notifications
 * for them by hand.
 */
using System;
using System.Linq;
using System.Text;
using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects
{
    public class TradeAndSalesData : BindableBase
    {
        #region Properties

        private double? _Change;
        public double? Change
        {
            get { return _Change; }
            set
            {
                if (_Change != value)
                {
                    SetValue(ref _Change, value, nameof(Change));
                }
            }
        }


        /// <summary>
        /// Unlike LastTrend, ChangeTrend has no Display counterpart.
        /// </summary>
        private DataTrend? _ChangeTrend;
        public DataTrend? ChangeTrend
        {
            get { return _ChangeTrend; }
            set
            {
                if (_ChangeTrend != value)
                {
                    SetValue(ref _ChangeTrend, value, nameof(ChangeTrend));
                }
            }
        }

        private double? _Last;
        public double? Last
        {
            get { return _Last; }
            set
            {
                if (_Last != value)
                {
                    // This overload takes the property name from the calling member, so
                    // PropertyChanged is raised for Last, and the callback mirrors the value into
                    // DisplayLast. Trace: Last = 10.5 sets DisplayLast to 10.5; PrePostMarketTrade
                    // = 10.7 overwrites it with 10.7; setting Last to 10.5 again is no change, so
                    // DisplayLast stays 10.7.
                    SetValue(ref _Last, value, () =>
                    {
                        DisplayLast = value;
                    });
                }
            }
        }

        /// <summary>
        /// This backing field, like the other public Display fields, can be written directly, but
        /// that bypasses the setter and raises no change notification.
        /// </summary>
        public double? _DisplayLast;
        public double? DisplayLast
        {
            get { return _DisplayLast; }
            set
            {
                if (_DisplayLast != value)
                {
                    SetValue(ref _DisplayLast, value, nameof(DisplayLast));
                }
            }
        }

        private DataTrend? _LastTrend;
        public DataTrend? LastTrend
        {
            get { return _LastTrend; }
            set
            {
                if (_LastTrend != value)
                {
                    // Mirrors into DisplayLastTrend the way Last mirrors into DisplayLast, and
                    // PrePostMarketTradeTrend can overwrite it in turn.
                    SetValue(ref _LastTrend, value, () => {
                        DisplayLastTrend = value;
                    });
                }
            }
        }

        public DataTrend?  _DisplayLastTrend;
        public DataTrend? DisplayLastTrend
        {
            get { return _DisplayLastTrend; }
            set
            {
                if (_DisplayLastTrend != value)
                {
                    SetValue(ref _DisplayLastTrend, value, nameof(DisplayLastTrend));
                }
            }
        }

        private long? _LastSize;
        public long? LastSize
        {
            get { return _LastSize; }
            set
            {
                if (_LastSize != value)
                {
                    // LastQuantity is computed from _LastSize, which already holds the new value
                    // when this callback runs, so its change is raised here by hand. The size is
                    // then mirrored into DisplayLastSize, whose own setter raises
                    // DisplayLastQuantity.
                    SetValue(ref _LastSize, value, () =>
                    {
                        RaisePropertyChanged(nameof(LastQuantity));
                        DisplayLastSize = value;

                    });
                }
            }
        }

        public long? _DisplayLastSize;
        public long? DisplayLastSize
        {
            get { return _DisplayLastSize; }
            set
            {
                if (_DisplayLastSize != value)
                {
                    // DisplayLastQuantity reads _DisplayLastSize, so it is raised here whether the
                    // size came from LastSize or from PrePostMarketTradeSize.
                    SetValue(ref _DisplayLastSize, value, () =>
                    {
                        RaisePropertyChanged(nameof(DisplayLastQuantity));
                    });
                }
            }
        }

        public long? _DisplayLastQuantity;
        /// <summary>
        /// Computed on each read from the displayed size and LotSize, so it is refreshed only
        /// through the notifications raised by DisplayLastSize and LotSize.
        /// </summary>
        public long? DisplayLastQuantity
        {
            get
            {
                if (_DisplayLastSize == null) return null;
                double? size = (_DisplayLastSize != null ? (double?)_DisplayLastSize : null);
                // A missing LotSize counts as 1, so the quantity equals the size until a lot size
                // arrives.
                double? lotSize = (_LotSize != null ? _LotSize : (double)1);
                if (size == null || lotSize == null) return null;
                // The cast to long truncates toward zero: size 3 with LotSize 100 gives 300, while
                // size 3 with LotSize 0.5 gives 1.5 and so 1.
                return (long?)(size * lotSize);
            }
        }

        private string _TradeExchange;
        public string TradeExchange
        {
            get { return _TradeExchange; }
            set
            {
                if (_TradeExchange != value)
                {
                    SetValue(ref _TradeExchange, value, () =>
                    {
                        DisplayTradeExchange = value;
                    });
                }
            }
        }

        private TimeSpan? _TradeTime;
        public TimeSpan? TradeTime
        {
            get { return _TradeTime; }
            set
            {
                if (_TradeTime != value)
                {
                    SetValue(ref _TradeTime, value, () =>
                    {
                        DisplayTradeTime = value;
                    });
                }
            }
        }

        /// <summary>
        /// Uses the same calculation as DisplayLastQuantity, but over _LastSize only, so
        /// pre/post-market sizes never affect it.
        /// </summary>
        public long? LastQuantity
        {
            get
            {
                if (_LastSize == null) return null;
                double? size = (_LastSize != null ? (double?)_LastSize : null);
                double? lotSize = (_LotSize != null ? _LotSize : (double)1);
                if (size == null || lotSize == null) return null;
                return (long?)(size * lotSize);
            }
        }

        /// <summary>
        /// Both quantity getters read _LotSize, so a LotSize change must raise both names. The list
        /// is static and shared by all instances.
        /// </summary>
        private static string[] lotSizeDependentProperties = new string[] { nameof(LastQuantity), nameof(DisplayLastQuantity) };
        private double? _LotSize;
        public double? LotSize
        {
            get { return this._LotSize; }
            set
            {
                if (_LotSize != value)
                {
                    // SetValue raises LotSize itself under the calling member's name, and this
                    // callback adds the two derived quantities.
                    SetValue(ref _LotSize, value, () =>
                    {
                        RaisePropertiesChanged(lotSizeDependentProperties);
                    });
                }
            }
        }

        private string _TradeCondition;
        public string TradeCondition
        {
            get { return _TradeCondition; }
            set
            {
                if (_TradeCondition != value)
                {
                    // DisplayTradeConditionDesc is computed from DisplayTradeCondition, so it is
                    // raised by hand after the condition is mirrored.
                    SetValue(ref _TradeCondition, value, () => {
                        DisplayTradeCondition = value;
                        RaisePropertyChanged(nameof(DisplayTradeConditionDesc));
                    });
                }
            }
        }

        #region PrePostMarketTrade

        /// <summary>
        /// Shares DisplayLast with Last, so the display shows whichever of the two changed most
        /// recently.
        /// </summary>
        private double? _PrePostMarketTrade;
        public double? PrePostMarketTrade
        {
            get { return _PrePostMarketTrade; }
            set
            {
                if (_PrePostMarketTrade != value)
                {
                    SetValue(ref _PrePostMarketTrade, value, () => {
                        DisplayLast = value;
                    });
                }
            }
        }

        private DataTrend? _PrePostMarketTradeTrend;
        public DataTrend? PrePostMarketTradeTrend
        {
            get { return _PrePostMarketTradeTrend; }
            set
            {
                if (_PrePostMarketTradeTrend != value)
                {
                    SetValue(ref _PrePostMarketTradeTrend, value, () => {
                        DisplayLastTrend = value;
                    });
                }
            }
        }

      
        /// <summary>
        /// Besides feeding DisplayTradeCondition, this raw value is what the DisplayTradeCondition
        /// getter decodes whenever Last is null or zero.
        /// </summary>
        private string _PrePostMarketTradeCondition;
        public string PrePostMarketTradeCondition
        {
            get { return _PrePostMarketTradeCondition; }
            set
            {
                if (_PrePostMarketTradeCondition != value)
                {
                    SetValue(ref _PrePostMarketTradeCondition, value, () => {
                        DisplayTradeCondition = value;
                        RaisePropertyChanged(nameof(DisplayTradeConditionDesc));
                    });
                }
            }
        }

        private TimeSpan? _PrePostMarketTradeTime;
        public TimeSpan? PrePostMarketTradeTime
        {
            get { return _PrePostMarketTradeTime; }
            set
            {
                if (_PrePostMarketTradeTime != value)
                {
                    SetValue(ref _PrePostMarketTradeTime, value, () =>
                    {
                        DisplayTradeTime = value;
                    });
                }
            }
        }

        private string _PrePostMarketTradeExchange;
        public string PrePostMarketTradeExchange
        {
            get { return _PrePostMarketTradeExchange; }
            set
            {
                if (_PrePostMarketTradeExchange != value)
                {
                    SetValue(ref _PrePostMarketTradeExchange, value, () =>
                    {
                        DisplayTradeExchange = value;
                    });
                }
            }
        }

        private long? _PrePostMarketTradeSize;
        public long? PrePostMarketTradeSize
        {
            get { return _PrePostMarketTradeSize; }
            set
            {
                if (_PrePostMarketTradeSize != value)
                {
                    SetValue(ref _PrePostMarketTradeSize, value, () =>
                    {
                        // Only DisplayLastSize is set; LastQuantity is not raised because it
                        // depends on _LastSize alone.
                        DisplayLastSize = value;
                    });
                }
            }
        }

        #endregion
        #endregion

        #region Display Properties

        /// <summary>
        /// This will be displayed on the GUI.
        /// </summary>

        public TimeSpan? _DisplayTradeTime;
        public TimeSpan? DisplayTradeTime
        {
            get { return _DisplayTradeTime; }
            set
            {
                if (_DisplayTradeTime != value)
                {
                    SetValue(ref _DisplayTradeTime, value, nameof(DisplayTradeTime));
                }
            }
        }

        public string _DisplayTradeCondition;
        public string DisplayTradeCondition
        {
            get {
                if (Convert.ToDouble(Last) == 0)
                {
                    // In this branch the stored display condition is ignored and the raw
                    // pre/post-market condition is decoded instead, giving one character or an
                    // empty string.
                    return ConverHexatoAsci(_PrePostMarketTradeCondition);
                }
                else return _DisplayTradeCondition; 
            }
            set
            {
                if (_DisplayTradeCondition != value)
                {
                    SetValue(ref _DisplayTradeCondition, value, nameof(DisplayTradeCondition));
                }
            }
        }

        public string _DisplayTradeConditionDesc;

        public string DisplayTradeConditionDesc
        {
            get
            {
                string cond = DisplayTradeCondition;
                // Only the first character is looked up, and a null or empty condition skips the
                // lookup. Example: "F" gives "IntermarketSweep", while an unlisted "E" gives
                // empty, so the getter falls back to the value last assigned through the setter.
                string desc = string.IsNullOrEmpty(cond) ? string.Empty : GetTradeConditionDesc(cond[0]);
                return string.IsNullOrEmpty(desc) ? _DisplayTradeConditionDesc : desc;
            }
            set
            {
                if (_DisplayTradeConditionDesc != value)
                {
                    SetValue(ref _DisplayTradeConditionDesc, value, nameof(DisplayTradeConditionDesc));
                }
            }
        }

        public string _DisplayTradeExchange;
        public string DisplayTradeExchange
        {
            get { return _DisplayTradeExchange; }
            set
            {
                if (_DisplayTradeExchange != value)
                {
                    SetValue(ref _DisplayTradeExchange, value, nameof(DisplayTradeExchange));
                }
            }
        }
        #endregion

        #region other

        private string _TradeId;
        public string TradeId
        {
            get { return _TradeId; }
            set
            {
                if (_TradeId != value)
                {
                    SetValue(ref _TradeId, value, nameof(TradeId));
                }
            }
        }
        private string _PrePostMarketTradeId;
        public string PrePostMarketTradeId
        {
            get { return _PrePostMarketTradeId; }
            set
            {
                if (_PrePostMarketTradeId != value)
                {
                    SetValue(ref _PrePostMarketTradeId, value, nameof(PrePostMarketTradeId));
                }
            }
        }
        /// <summary>
        /// Reads the text after its first two characters as two-digit hexadecimal character codes
        /// and returns the first decoded character. Example: "0x4142" yields "41" and "42", that is
        /// "AB", and returns "A".
        /// </summary>
        private string ConverHexatoAsci(string hexa)
        {
            // Fewer than four characters cannot hold a prefix plus one code pair, so an empty
            // string is returned.
            if (hexa == null || hexa.Length < 4) return string.Empty;
            hexa = hexa.Substring(2);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hexa.Length; i += 2)
            {
                // The remainder must have even length and contain only hex digits; otherwise
                // Substring or int.Parse throws.
                string h = hexa.Substring(i, 2);
                sb.Append(Convert.ToString(Convert.ToChar(int.Parse(h, System.Globalization.NumberStyles.HexNumber))));
            }
            // Got only f the first hexa infirmation. 
            return sb.ToString(0, 1);
        }

        /// <summary>
        /// Maps one condition character to a fixed label, case-sensitively. Characters not listed,
        /// such as 'E', 'J' or any lowercase letter, return an empty string, which
        /// DisplayTradeConditionDesc treats as no match.
        /// </summary>
        private string GetTradeConditionDesc(char trdCondition) {
            switch (trdCondition) {
                case '@':
                    return "Regular Trade";
                case 'A':
                    return "Acquisition";
                case 'B':
                    return "BunchedTrade";
                case 'C':
                    return "CashTrade";
                case 'D':
                    return "Distribution";
                case 'F':
                    return "IntermarketSweep";
                case 'G':
                    return "BunchedSoldTrade";
                case 'H':
                    return "PriceVariationTrade";
                case 'I':
                    return "OddLotTrade";
                case 'K':
                    return "Rule155Trade(AMEX)";
                case 'L':
                    return "SoldLast";
                case 'M':
                    return "MarketCenterClosePrice";
                case 'N':
                    return "NextDay";
                case 'O':
                    return "OpeningPrints";
                case 'P':
                    return "PriorReferencePrice";
                case 'Q':
                    return "MarketCenterOfficialOpen";
                case 'R':
                    return "Seller";
                case 'S':
                    return "SplitTrade";
                case 'T':
                    return "FormT";
                case 'U':
                    return "ExtendedTradingHours(SoldOutOfSequence)";
                case 'V':
                    return "StockOptionTrade";
                case 'W':
                    return "AveragePriceTrade";
                case 'X':
                    return "CrossTrade";
                case 'Y':
                    return "YellowFlagRegularTrade";
                case 'Z':
                    return "Sold(OutOfSequence)";
                case '1':
                    return "StoppedStock–RegularTrade";
                case '2':
                    return "StoppedStock–SoldLast";
                case '3':
                    return "StoppedStock–Sold(OutOfSequence)";
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
