/*
 * Holds one level-2 quote entry (price, size, time, maker, side, rank and an attached Order
 * reference) in plain fields with guarded setters, plus GetValue and SetValue accessors keyed by
 * property name. It does not derive from BindableBase, so setting a property raises no change
 * notification. The MakerDescription setter runs the incoming code through Get_Alternate_MMIDs
 * before storing it. Clone copies every field into a new instance.
 */
using System;

using Entity.Attributes;

using DevExpress.Mvvm;

using Client.LibBO.Transactional;

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// Class holds L2 MMID data
    /// </summary>
    [Mappable]
    public class L2Data : ICloneable, IGetSetValue
    {
        private string _MapKey;

        private double _Price;

        private double _Size;

        private TimeSpan _Time;

        private string _Maker;

        private string _MakerDescription;

        private int _Rank;

        private bool _IsBook;

        private char _BidOrAsk;

        /// <summary>
        /// Clone shares this reference instead of copying it. SetValue(string, object) has no case
        /// for it, so it can only be set through the OrderData property.
        /// </summary>
        private Order _orderData;

        private string _L2DataType;

        /// <summary>
        /// Map Key (Symbol + UniqueId)
        /// </summary>
        public string MapKey
        {
            get => _MapKey;
            set
            {
                if (_MapKey != value)
                {
                    SetValue(ref _MapKey, value);
                }
            }
        }

        public double Price
        {
            get => _Price;
            set
            {
                if (_Price != value)
                {
                    SetValue(ref _Price, value);
                }
            }
        }

        public double Size
        {
            get => _Size;
            set
            {
                if (_Size != value)
                {
                    SetValue(ref _Size, value);
                }
            }
        }

        public TimeSpan Time
        {
            get => _Time;
            set
            {
                if (_Time != value)
                {
                    SetValue(ref _Time, value);
                }
            }
        }

        /// <summary>
        /// MMID
        /// </summary>
        public string Maker
        {
            get => _Maker;
            set
            {
                if (_Maker != value)
                {
                    SetValue(ref _Maker, value);
                }
            }
        }

        /// <summary>
        /// MakerDescription
        /// </summary>
        public string MakerDescription
        {
            get => _MakerDescription;
            set
            {
                if (_MakerDescription != value)
                {
                    // The check compares the raw incoming value with the stored value, which has
                    // already been mapped. Setting "EDX" stores "EDGX". A later "EDX" still
                    // differs from "EDGX", so the mapping runs again and gives the same result.
                    SetValue(ref _MakerDescription, Get_Alternate_MMIDs(value));
                }
            }
        }

        /// <summary>
        /// Only assigns. The ref parameter makes each property setter bind to this overload, not to
        /// the public SetValue(string, object).
        /// </summary>
        private void SetValue<T>(ref T prop, T value)
        {
            prop = value;
        }

        /// <summary>
        /// Rank - sequenced based on bid or ask, for bid sorted in decending, for ask in acending order
        /// </summary>
        public int Rank
        {
            get => _Rank;
            set
            {
                if (_Rank != value)
                {
                    SetValue(ref _Rank, value);
                }
            }
        }

        /// <summary>
        /// True if L2 Book
        /// False if NBBO
        /// </summary>
        public bool IsBook
        {
            get => _IsBook;
            set
            {
                if (_IsBook != value)
                {
                    SetValue(ref _IsBook, value);
                }
            }
        }

        /// <summary>
        /// L2 quote for Bid(B) or Ask(A)
        /// </summary>
        public char BidOrAsk
        {
            get => _BidOrAsk;
            set
            {
                if (_BidOrAsk != value)
                {
                    SetValue(ref _BidOrAsk, value);
                }
            }
        }

        /// <summary>
        /// Order structure attached for quick reference
        /// </summary>
        [MappableIgnore]
        public Order OrderData
        {
            get => _orderData;
            set
            {
                if (!ReferenceEquals(_orderData, value))
                {
                    SetValue(ref _orderData, value);
                }
            }
        }

        public string L2DataType
        {
            get => _L2DataType;
            set
            {
                if (_L2DataType != value)
                {
                    SetValue(ref _L2DataType, value);
                }
            }
        }

        /// <summary>
        /// Clone L2 Data with light reference types
        /// </summary>
        /// <returns>Cloned L2Data</returns>
        public object Clone()
        {
            // Writing the private fields directly bypasses the setters, so MakerDescription is
            // copied already mapped and is not passed through Get_Alternate_MMIDs again. The new
            // instance points at the same Order object as this one.
            var _clone = new L2Data
            {
                _MapKey = _MapKey,
                _BidOrAsk = _BidOrAsk,
                _Price = _Price,
                _IsBook = _IsBook,
                _L2DataType = _L2DataType,
                _Maker = _Maker,
                _MakerDescription = _MakerDescription,
                _orderData = _orderData,
                _Rank = _Rank,
                _Size = _Size,
                _Time = _Time
            };

            return _clone;
        }

        private string Get_Alternate_MMIDs(string existing)
        {
            // A null string matches no case and falls to default, so null is stored as null. For
            // example, "EB" becomes "BZX" and "EDA" becomes "EDGA". Any unlisted code is returned
            // unchanged.
            switch (existing)
            {
                case "EDX":
                    return "EDGX";
                case "EDA":
                    return "EDGA";
                case "EB":
                    return "BZX";
                default:
                    return existing;
            }
        }

        /// <summary>
        /// The key must match a property name exactly, including case. Value types come back boxed.
        /// An unknown key returns null, the same as a property whose value is null.
        /// </summary>
        public object GetValue(string key)
        {
            switch (key)
            {
                case "MapKey":
                    return MapKey;
                case "Price":
                    return Price;
                case "Size":
                    return Size;
                case "Time":
                    return Time;
                case "Maker":
                    return Maker;
                case "MakerDescription":
                    return MakerDescription;
                case "Rank":
                    return Rank;
                case "IsBook":
                    return IsBook;
                case "BidOrAsk":
                    return BidOrAsk;
                case "OrderData":
                    return OrderData;
                case "L2DataType":
                    return L2DataType;
                default:
                    return null;
            }
        }

        public void SetValue(string key, object value)
        {
            switch(key)
            {
                case "MapKey":
                    MapKey = Convert.ToString(value);
                    break;
                case "Price":
                    Price = Convert.ToDouble(value);
                    break;
                case "Size":
                    Size = Convert.ToDouble(value);
                    break;
                case "Time":
                    // This is an unboxing cast, not a conversion. Null throws
                    // NullReferenceException, and anything other than a boxed TimeSpan throws
                    // InvalidCastException.
                    Time = (TimeSpan)value;
                    break;
                case "Maker":
                    Maker = Convert.ToString(value);
                    break;
                case "MakerDescription":
                    MakerDescription = Convert.ToString(value);
                    break;
                case "Rank":
                    // Only a boxed int works. A boxed long or short throws InvalidCastException,
                    // unlike the Convert-based cases above.
                    Rank = (int)value;
                    break;
                case "IsBook":
                    IsBook = (bool)value;
                    break;
                case "BidOrAsk":
                    // The same strict unboxing applies here as for Rank and IsBook. A one-letter
                    // string such as "B" throws InvalidCastException.
                    BidOrAsk = (char)value;
                    break;
                case "L2DataType":
                    L2DataType = Convert.ToString(value);
                    break;
                default:
                    break;
            }
        }
    }
}
