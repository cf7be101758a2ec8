/*
 * Holds one market maker's quote for a symbol as change-notifying properties for binding: best bid
 * and ask with sizes, conditions and times, plus identity, lot sizes, status, numeric ids and
 * several date fields kept as strings. Each setter skips an equal value and otherwise calls
 * BindableBase's SetValue. That call stores the value and raises PropertyChanged with the calling
 * property's name. GetValue and SetValue(string, object) give keyed access to all 26 properties,
 * and SetValue converts the incoming object to each property's type. No property is derived from
 * another or checked against another; each is stored as given.
 */
using System;

using Entity.Attributes;

using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// Class holds MarketMakerQuoteData holding BestBid/BestAsk for Symbol for MarketMaker using Bindable
    /// </summary>
    [Mappable]
    public class MarketMakerQuoteData : BindableBase, IGetSetValue
    {
        /// <summary>
        /// Ask is compared with exact floating-point inequality, like Bid. Any tiny difference
        /// therefore counts as a change and raises a notification.
        /// </summary>
        private double _Ask;

        private string _AskCondition;

        /// <summary>
        /// The sizes are whole numbers (long), while LotSize and QuoteLotSize are doubles. SetValue
        /// converts sizes with Convert.ToInt64, so fractional input is rounded.
        /// </summary>
        private long _AskSize;

        /// <summary>
        /// AskTime is held as a TimeSpan, not a DateTime. SetValue accepts only a boxed TimeSpan
        /// for it.
        /// </summary>
        private TimeSpan _AskTime;

        private double _Bid;

        private string _BidCondition;

        private long _BidSize;

        private TimeSpan _BidTime;

        private string _ClientIdentity;

        /// <summary>
        /// ClosingQuoteDate, CreateDate, LastUpdateDate, PreviousQuoteDate, QuoteDate and ResetDate
        /// are plain strings. Nothing here parses them or checks their format, and their change
        /// checks are ordinal text comparisons.
        /// </summary>
        private string _ClosingQuoteDate;

        /// <summary>
        /// Context, EntityType, PermissionId, State and UpdateId are plain longs. No range or
        /// meaning is enforced for them in this class.
        /// </summary>
        private long _Context;

        private string _CreateDate;

        private long _EntityType;

        private string _LastUpdateDate;

        /// <summary>
        /// Neither lot size is computed from the other or from the bid and ask sizes.
        /// </summary>
        private double _LotSize;

        /// <summary>
        /// The maker identifier is stored as given. No code mapping is applied here, unlike
        /// L2Data's MakerDescription.
        /// </summary>
        private string _MarketMakerId;

        private string _MarketMakerStatus;

        private string _Name;

        private long _PermissionId;

        private string _PreviousQuoteDate;

        private string _QuoteDate;

        private double _QuoteLotSize;

        private string _ResetDate;

        private long _State;

        private long _UpdateId;

        private string _Symbol;

        /// <summary>
        /// BestAsk
        /// </summary>
        public double Ask
        {
            get => _Ask;
            set
            {
                if (_Ask != value)
                {
                    // The ref argument makes this call resolve to BindableBase's protected generic
                    // SetValue, not to the public SetValue(string, object) below. That call stores
                    // the value and raises PropertyChanged for "Ask".
                    SetValue(ref _Ask, value);
                }
            }
        }

        /// <summary>
        /// BestAsk Condition
        /// </summary>
        public string AskCondition
        {
            get => _AskCondition;
            set
            {
                // String inequality is ordinal and case-sensitive, so "a" to "A" counts as a
                // change. Null and an empty string also count as different.
                if (_AskCondition != value)
                {
                    SetValue(ref _AskCondition, value);
                }
            }
        }

        /// <summary>
        /// BestAsk Size
        /// </summary>
        public long AskSize
        {
            get => _AskSize ;
            set
            {
                if (_AskSize != value)
                {
                    SetValue(ref _AskSize, value);
                }
            }
        }

        public TimeSpan AskTime
        {
            get => _AskTime;
            set
            {
                if (_AskTime != value)
                {
                    SetValue(ref _AskTime, value);
                }
            }
        }

        /// <summary>
        /// BestBid
        /// </summary>
        public double Bid
        {
            get => _Bid;
            set
            {
                // NaN never equals itself, so assigning NaN when Bid is already NaN passes this
                // check and raises a notification every time.
                if (_Bid != value)
                {
                    SetValue(ref _Bid, value);
                }
            }
        }

        /// <summary>
        /// BestBid condition
        /// </summary>
        public string BidCondition
        {
            get => _BidCondition;
            set
            {
                if (_BidCondition != value)
                {
                    SetValue(ref _BidCondition, value);
                }
            }
        }

        /// <summary>
        /// BestBid size
        /// </summary>
        public long BidSize
        {
            get => _BidSize;
            set
            {
                if (_BidSize != value)
                {
                    SetValue(ref _BidSize, value);
                }
            }
        }

        public TimeSpan BidTime
        {
            get => _BidTime;
            set
            {
                if (_BidTime != value)
                {
                    SetValue(ref _BidTime, value);
                }
            }
        }

        /// <summary>
        /// ClientIdentity FIX CompID for quote
        /// </summary>
        public string ClientIdentity
        {
            get => _ClientIdentity;
            set
            {
                if (_ClientIdentity != value)
                {
                    SetValue(ref _ClientIdentity, value);
                }
            }
        }

        public string ClosingQuoteDate
        {
            get => _ClosingQuoteDate;
            set
            {
                if (_ClosingQuoteDate != value)
                {
                    SetValue(ref _ClosingQuoteDate, value);
                }
            }
        }

        public long Context
        {
            get => _Context;
            set
            {
                if (_Context != value)
                {
                    SetValue(ref _Context, value);
                }
            }
        }

        public string CreateDate
        {
            get => _CreateDate;
            set
            {
                if (_CreateDate != value)
                {
                    SetValue(ref _CreateDate, value);
                }
            }
        }

        public long EntityType
        {
            get => _EntityType;
            set
            {
                if (_EntityType != value)
                {
                    SetValue(ref _EntityType, value);
                }
            }
        }

        public string LastUpdateDate
        {
            get => _LastUpdateDate;
            set
            {
                if (_LastUpdateDate != value)
                {
                    SetValue(ref _LastUpdateDate, value);
                }
            }
        }

        /// <summary>
        /// Lot size
        /// </summary>
        public double LotSize
        {
            get => _LotSize;
            set
            {
                if (_LotSize != value)
                {
                    SetValue(ref _LotSize, value);
                }
            }
        }

        /// <summary>
        /// MMID for marketmaker
        /// </summary>
        public string MarketMakerId
        {
            get => _MarketMakerId;
            set
            {
                if (_MarketMakerId != value)
                {
                    SetValue(ref _MarketMakerId, value);
                }
            }
        }

        /// <summary>
        /// MakerStatus
        /// </summary>
        public string MarketMakerStatus
        {
            get => _MarketMakerStatus;
            set
            {
                if (_MarketMakerStatus != value)
                {
                    SetValue(ref _MarketMakerStatus, value);
                }
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    SetValue(ref _Name, value);
                }
            }
        }

        public long PermissionId
        {
            get => _PermissionId;
            set
            {
                if (_PermissionId != value)
                {
                    SetValue(ref _PermissionId, value);
                }
            }
        }

        public string PreviousQuoteDate
        {
            get => _PreviousQuoteDate;
            set
            {
                if (_PreviousQuoteDate != value)
                {
                    SetValue(ref _PreviousQuoteDate, value);
                }
            }
        }

        public string QuoteDate
        {
            get => _QuoteDate;
            set
            {
                if (_QuoteDate != value)
                {
                    SetValue(ref _QuoteDate, value);
                }
            }
        }

        public double QuoteLotSize
        {
            get => _QuoteLotSize;
            set
            {
                if (_QuoteLotSize != value)
                {
                    SetValue(ref _QuoteLotSize, value);
                }
            }
        }

        public string ResetDate
        {
            get => _ResetDate;
            set
            {
                if (_ResetDate != value)
                {
                    SetValue(ref _ResetDate, value);
                }
            }
        }

        public long State
        {
            get => _State;
            set
            {
                if (_State != value)
                {
                    SetValue(ref _State, value);
                }
            }
        }

        public long UpdateId
        {
            get => _UpdateId;
            set
            {
                if (_UpdateId != value)
                {
                    SetValue(ref _UpdateId, value);
                }
            }
        }

        public string Symbol
        {
            get => _Symbol;
            set
            {
                if (_Symbol != value)
                {
                    SetValue(ref _Symbol, value);
                }
            }
        }

        /// <summary>
        /// The key must match a property name exactly, including case. Longs, doubles and TimeSpans
        /// are boxed, so the caller gets a copy, not a reference into this instance.
        /// </summary>
        public object GetValue(string key)
        {
            switch (key)
            {
                case "Ask":
                    return Ask;
                case "AskCondition":
                    return AskCondition;
                case "AskSize":
                    return AskSize;
                case "AskTime":
                    return AskTime;
                case "Bid":
                    return Bid;
                case "BidCondition":
                    return BidCondition;
                case "BidSize":
                    return BidSize;
                case "BidTime":
                    return BidTime;
                case "ClientIdentity":
                    return ClientIdentity;
                case "ClosingQuoteDate":
                    return ClosingQuoteDate;
                case "Context":
                    return Context;
                case "CreateDate":
                    return CreateDate;
                case "EntityType":
                    return EntityType;
                case "LastUpdateDate":
                    return LastUpdateDate;
                case "LotSize":
                    return LotSize;
                case "MarketMakerId":
                    return MarketMakerId;
                case "MarketMakerStatus":
                    return MarketMakerStatus;
                case "Name":
                    return Name;
                case "PermissionId":
                    return PermissionId;
                case "PreviousQuoteDate":
                    return PreviousQuoteDate;
                case "QuoteDate":
                    return QuoteDate;
                case "QuoteLotSize":
                    return QuoteLotSize;
                case "ResetDate":
                    return ResetDate;
                case "State":
                    return State;
                case "UpdateId":
                    return UpdateId;
                case "Symbol":
                    return Symbol;
                default:
                    // An unknown key returns null, which cannot be told apart from a string
                    // property that is null.
                    return null;
            }
        }

        /// <summary>
        /// Every case assigns through the property setter. A changed value raises PropertyChanged,
        /// and an equal value does nothing. Unknown keys are ignored without error.
        /// </summary>
        public void SetValue(string key, object value)
        {
            switch (key)
            {
                case "Ask":
                    Ask = Convert.ToDouble(value);
                    break;
                case "AskCondition":
                    // Convert.ToString turns null into an empty string. Passing null therefore
                    // sets "" instead of clearing the property to null.
                    AskCondition = Convert.ToString(value);
                    break;
                case "AskSize":
                    // Convert.ToInt64 rounds a double to the nearest integer, with ties to even:
                    // 100.5 becomes 100 and 101.5 becomes 102. A value outside the long range
                    // throws OverflowException.
                    AskSize = Convert.ToInt64(value);
                    break;
                case "AskTime":
                    // This is an unboxing cast, not Convert. Null throws NullReferenceException,
                    // and a string or DateTime throws InvalidCastException.
                    AskTime = (TimeSpan)value;
                    break;
                case "Bid":
                    Bid = Convert.ToDouble(value);
                    break;
                case "BidCondition":
                    BidCondition = Convert.ToString(value);
                    break;
                case "BidSize":
                    BidSize = Convert.ToInt64(value);
                    break;
                case "BidTime":
                    // BidTime uses the same strict cast as AskTime, so only a boxed TimeSpan is
                    // accepted.
                    BidTime = (TimeSpan)value;
                    break;
                case "ClientIdentity":
                    ClientIdentity = Convert.ToString(value);
                    break;
                case "ClosingQuoteDate":
                    ClosingQuoteDate = Convert.ToString(value);
                    break;
                case "Context":
                    Context = Convert.ToInt64(value);
                    break;
                case "CreateDate":
                    CreateDate = Convert.ToString(value);
                    break;
                case "EntityType":
                    EntityType = Convert.ToInt64(value);
                    break;
                case "LastUpdateDate":
                    LastUpdateDate = Convert.ToString(value);
                    break;
                case "LotSize":
                    LotSize = Convert.ToDouble(value);
                    break;
                case "MarketMakerId":
                    MarketMakerId = Convert.ToString(value);
                    break;
                case "MarketMakerStatus":
                    MarketMakerStatus = Convert.ToString(value);
                    break;
                case "Name":
                    Name = Convert.ToString(value);
                    break;
                case "PermissionId":
                    PermissionId = Convert.ToInt64(value);
                    break;
                case "PreviousQuoteDate":
                    PreviousQuoteDate = Convert.ToString(value);
                    break;
                case "QuoteDate":
                    QuoteDate = Convert.ToString(value);
                    break;
                case "QuoteLotSize":
                    QuoteLotSize = Convert.ToDouble(value);
                    break;
                case "ResetDate":
                    ResetDate = Convert.ToString(value);
                    break;
                case "State":
                    // Convert.ToInt64 maps a boolean true to 1 and parses a numeric string with
                    // the current culture.
                    State = Convert.ToInt64(value);
                    break;
                case "UpdateId":
                    UpdateId = Convert.ToInt64(value);
                    break;
                case "Symbol":
                    // The symbol text is stored as returned by Convert.ToString, without trimming
                    // or case changes.
                    Symbol = Convert.ToString(value);
                    break;
                default:
                    break;
            }
        }
    }
}
