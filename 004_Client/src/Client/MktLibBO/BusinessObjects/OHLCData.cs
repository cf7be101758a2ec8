/*
 * Holds one price bar with nullable open, high, low, close, last price, tick size, volume and
 * time, raising PropertyChanged through BindableBase when a setter sees a new value. High and Low
 * are read-only aliases of the indication-price fields. DT formats the stored time as a UTC
 * string, treating that time as Eastern. GetValue reads eleven names, including DT, High and Low,
 * while SetValue writes only the eight stored ones.
 */
using System;
using Entity.Attributes;
using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// Class holds OHLCData for the aggregated bar
    /// </summary>
    [Mappable]
    public class OHLCData : BindableBase, IGetSetValue
    {
        /// <summary>
        /// The time zone is looked up once per instance during construction, using a Windows
        /// time-zone id. Where that id is unknown, FindSystemTimeZoneById throws
        /// TimeZoneNotFoundException and construction fails.
        /// </summary>
        private readonly TimeZoneInfo infotime = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        private DateTime? _DateTime;

        private double? _Open;

        private double? _HighIndicationPrice;

        private double? _LowIndicationPrice;

        private double? _Close;

        private double? _Price;

        private long? _TickSize;

        private long? _Volume;

        /// <summary>
        /// DateTime
        /// </summary>
        public DateTime? DateTime
        {
            get => _DateTime;
            set
            {
                // This is a lifted comparison on DateTime?: null against a value counts as a
                // change, and two equal values do not.
                if (_DateTime != value)
                {
                    SetValue(ref _DateTime, value);
                }
            }
        }

        /// <summary>
        /// Open
        /// </summary>
        public double? Open
        {
            get => _Open;
            set
            {
                if (_Open != value)
                {
                    SetValue(ref _Open, value);
                }
            }
        }

        /// <summary>
        /// HighIndicationPrice
        /// </summary>
        public double? HighIndicationPrice
        {
            get => _HighIndicationPrice;
            set
            {
                if (_HighIndicationPrice != value)
                {
                    SetValue(ref _HighIndicationPrice, value);
                }
            }
        }

        /// <summary>
        /// LowIndicationPrice
        /// </summary>
        public double? LowIndicationPrice
        {
            get => _LowIndicationPrice;
            set
            {
                if (_LowIndicationPrice != value)
                {
                    SetValue(ref _LowIndicationPrice, value);
                }
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        public double? Close
        {
            get => _Close;
            set
            {
                if (_Close != value)
                {
                    SetValue(ref _Close, value);
                }
            }
        }

        /// <summary>
        /// DateTime Formatted 
        /// For use with json
        /// </summary>
        [MappableIgnore]
        public string DT => TimeZoneInfo.ConvertTimeToUtc(_DateTime ?? System.DateTime.MinValue, infotime).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");

        /// <summary>
        /// Get High
        /// </summary>
        [MappableIgnore]
        public double? High => _HighIndicationPrice;

        /// <summary>
        /// Get Low
        /// </summary>
        [MappableIgnore]
        public double? Low => _LowIndicationPrice;

        /// <summary>
        /// Get Last (Price) : Used for MinuteBar
        /// </summary>
        public double? Price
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

        /// <summary>
        /// Get Size
        /// </summary>
        public long? TickSize
        {
            get => _TickSize;
            set
            {
                if (_TickSize != value)
                {
                    SetValue(ref _TickSize, value);
                }
            }
        }

        /// <summary>
        /// Get Volume
        /// </summary>
        public long? Volume
        {
            get => _Volume;
            set
            {
                if (_Volume != value)
                {
                    SetValue(ref _Volume, value);
                }
            }
        }

        public object GetValue(string key)
        {
            switch (key)
            {
                case "DateTime":
                    return DateTime;
                case "Open":
                    return Open;
                case "HighIndicationPrice":
                    return HighIndicationPrice;
                case "LowIndicationPrice":
                    return LowIndicationPrice;
                case "Close":
                    return Close;
                // DT treats the stored time as Eastern whatever its Kind. A winter 09:30 becomes
                // "...T14:30:00.000Z" and a summer one "...T13:30:00.000Z". A null time uses
                // DateTime.MinValue, giving "0001-01-01T05:00:00.000Z". ConvertTimeToUtc throws if
                // the Kind is Local or Utc.
                case "DT":
                    return DT;
                case "High":
                    return High;
                case "Low":
                    return Low;
                case "Price":
                    return Price;
                case "TickSize":
                    return TickSize;
                case "Volume":
                    return Volume;
                default:
                    return null;
            }
        }

        public void SetValue(string key, object value)
        {
            switch (key)
            {
                case "DateTime":
                    // This is an unboxing cast to DateTime?. Null clears the value and a boxed
                    // DateTime sets it; any other type, such as a date string, throws
                    // InvalidCastException.
                    DateTime = (DateTime?)value;
                    break;
                case "Open":
                    Open = Convert.ToDouble(value);
                    break;
                case "HighIndicationPrice":
                    HighIndicationPrice = Convert.ToDouble(value);
                    break;
                case "LowIndicationPrice":
                    LowIndicationPrice = Convert.ToDouble(value);
                    break;
                case "Close":
                    Close = Convert.ToDouble(value);
                    break;
                case "Price":
                    Price = Convert.ToDouble(value);
                    break;
                case "TickSize":
                    TickSize = Convert.ToInt64(value);
                    break;
                case "Volume":
                    Volume = Convert.ToInt64(value);
                    break;
                // DT, High and Low fall here and are ignored, because they have no stored field of
                // their own.
                default:
                    break;
            }
        }
    }
}
