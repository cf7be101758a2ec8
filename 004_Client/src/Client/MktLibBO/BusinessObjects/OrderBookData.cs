/*
 * Holds one order-book entry as change-notifying properties and lets callers read or write any of
 * them by property name. The string-keyed SetValue converts its loosely typed input and assigns
 * through the typed setters, so a keyed write notifies bindings exactly as a direct assignment
 * does. Keys are the exact names produced by nameof and are matched case-sensitively, so GetValue
 * and SetValue must each gain a case whenever a property is added.
 */
using Entity.Attributes;
using System;
using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects {
    [Mappable]
    public class OrderBookData : BindableBase, IGetSetValue {
        private long _EntityType;
        public long EntityType {
            get { return _EntityType; }
            set {
                // The inequality test skips repeated values; BindableBase.SetValue then stores the
                // value and raises PropertyChanged under the given name.
                if (_EntityType != value) {
                    SetValue(ref _EntityType, value, nameof(EntityType));
                }
            }
        }

        private string _Exchange;
        public string Exchange {
            get { return _Exchange; }
            set {
                if (_Exchange != value) {
                    SetValue(ref _Exchange, value, nameof(Exchange));
                }
            }
        }

        private string _OrderBuySell;
        public string OrderBuySell {
            get { return _OrderBuySell; }
            set {
                if (_OrderBuySell != value) {
                    SetValue(ref _OrderBuySell, value, nameof(OrderBuySell));
                }
            }
        }

        private string _OrderDate;
        public string OrderDate {
            get { return _OrderDate; }
            set {
                if (_OrderDate != value) {
                    SetValue(ref _OrderDate, value, nameof(OrderDate));
                }
            }
        }

        private string _OrderId;
        public string OrderId {
            get { return _OrderId; }
            set {
                if (_OrderId != value) {
                    SetValue(ref _OrderId, value, nameof(OrderId));
                }
            }
        }

        private double _OrderPrice;
        public double OrderPrice {
            get { return _OrderPrice; }
            set {
                if (_OrderPrice != value) {
                    SetValue(ref _OrderPrice, value, nameof(OrderPrice));
                }
            }
        }

        private long _OrderSequenceNumber;
        public long OrderSequenceNumber {
            get { return _OrderSequenceNumber; }
            set {
                if (_OrderSequenceNumber != value) {
                    SetValue(ref _OrderSequenceNumber, value, nameof(OrderSequenceNumber));
                }
            }
        }

        private long _OrderSize;
        public long OrderSize {
            get { return _OrderSize; }
            set {
                if (_OrderSize != value) {
                    SetValue(ref _OrderSize, value, nameof(OrderSize));
                }
            }
        }

        private TimeSpan _OrderTime;
        public TimeSpan OrderTime {
            get { return _OrderTime; }
            set {
                if (_OrderTime != value) {
                    SetValue(ref _OrderTime, value, nameof(OrderTime));
                }
            }
        }

        private string _Participant;
        public string Participant {
            get { return _Participant; }
            set {
                if (_Participant != value) {
                    SetValue(ref _Participant, value, nameof(Participant));
                }
            }
        }

        #region IGetSetValue Members
        /// <summary>
        /// Value-type properties come back boxed, for example OrderPrice as a boxed double. Any key
        /// that is not an exact property name, including null, falls to the default branch and
        /// returns null rather than throwing.
        /// </summary>
        public object GetValue(string key) {
            switch (key) {
                case nameof(EntityType):
                    return EntityType;
                case nameof(Exchange):
                    return Exchange;
                case nameof(OrderBuySell):
                    return OrderBuySell;
                case nameof(OrderDate):
                    return OrderDate;
                case nameof(OrderId):
                    return OrderId;
                case nameof(OrderPrice):
                    return OrderPrice;
                case nameof(OrderSequenceNumber):
                    return OrderSequenceNumber;
                case nameof(OrderSize):
                    return OrderSize;
                case nameof(OrderTime):
                    return OrderTime;
                case nameof(Participant):
                    return Participant;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null or unknown key matches no case and is silently ignored. Each branch converts the
        /// value to the property's type and assigns through the property setter, so a notification
        /// fires only on a real change.
        /// </summary>
        public void SetValue(string key, object value) {
            switch (key) {
                case nameof(EntityType):
                    // Convert.ToInt64 turns null into 0 and rounds a fractional double to the
                    // nearest even number, so 12.5 gives 12 and 12.7 gives 13. A string must hold
                    // an integer: "42" gives 42, but "42.0" throws FormatException.
                    EntityType = Convert.ToInt64(value);
                    break;
                case nameof(Exchange):
                    // Convert.ToString turns a null value into an empty string, so the property
                    // reads back as empty rather than null after a keyed write.
                    Exchange = Convert.ToString(value);
                    break;
                case nameof(OrderBuySell):
                    OrderBuySell = Convert.ToString(value);
                    break;
                case nameof(OrderDate):
                    OrderDate = Convert.ToString(value);
                    break;
                case nameof(OrderId):
                    OrderId = Convert.ToString(value);
                    break;
                case nameof(OrderPrice):
                    OrderPrice = Convert.ToDouble(value);
                    break;
                case nameof(OrderSequenceNumber):
                    OrderSequenceNumber = Convert.ToInt64(value);
                    break;
                case nameof(OrderSize):
                    OrderSize = Convert.ToInt64(value);
                    break;
                case nameof(OrderTime):
                    // This is an unboxing cast, not a conversion: value must already be a boxed
                    // TimeSpan. A string throws InvalidCastException and null throws
                    // NullReferenceException.
                    OrderTime = (TimeSpan) value;
                    break;
                case nameof(Participant):
                    Participant = Convert.ToString(value);
                    break;
            }
        }
        #endregion
    }
}
