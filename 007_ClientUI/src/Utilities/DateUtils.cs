/*
 * Holds shared date format strings and DateTime extension methods that render dates with them.
 * Each method is a thin ToString call, so the output follows the current culture wherever the
 * pattern contains names or designators.
 */
using System;

namespace Client.UI.Utilities
{
    public static class DateUtils
    {

        public static readonly string LongDateFormat = "MMM dd, yyyy";
        public static readonly string ShortDateFormat = "MM/dd/yyyy";
        public static readonly string MonthYearFormat = "MM-yyyy";
        /// <summary>
        /// Uses a 12-hour clock (hh) with an AM/PM designator (tt).
        /// </summary>
        public static readonly string DateTimeUsFormat = "MM/dd/yyyy hh:mm:ss tt";
        /// <summary>
        /// Uses a 24-hour clock (HH) with milliseconds (fff), the same layout as the start- and
        /// end-of-day formats below.
        /// </summary>
        public static readonly string DateTimeUniversalFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        /// <summary>
        /// The time portion is quoted as literal digits, so any time of day renders as
        /// T00:00:00.000; only the date part comes from the value.
        /// </summary>
        public static readonly string DateTimeUniversalSODFormat = "yyyy-MM-ddT00:00:00.000";
        /// <summary>
        /// Likewise fixes the time at T23:59:59.999 regardless of the actual time.
        /// </summary>
        public static readonly string DateTimeUniversalEODFormat = "yyyy-MM-ddT23:59:59.999";

        public static string ToLongDateFormat(this DateTime date)
        {
            return date.ToString(LongDateFormat);
        }

        public static string ToShortDateFormat(this DateTime date)
        {
            return date.ToString(ShortDateFormat);
        }

        public static string ToMonthYearFormat(this DateTime date)
        {
            return date.ToString(MonthYearFormat);
        }

        public static string ToDateTimeUsFormat(this DateTime date)
        {
            return date.ToString(DateTimeUsFormat);
        }

        public static string ToDateTimeUniversalFormat(this DateTime date)
        {
            return date.ToString(DateTimeUniversalFormat);
        }

        /// <summary>
        /// Neither ToStartOfDay nor ToEndOfDay adjusts the time itself; the start- or end-of-day
        /// result comes only from passing DateTimeUniversalSODFormat or DateTimeUniversalEODFormat
        /// as format.
        /// </summary>
        public static string ToStartOfDay(this DateTime date, string format)
        {
            return date.ToString(format);
        }

        public static string ToEndOfDay(this DateTime date, string format)
        {
            return date.ToString(format);
        }
    }
}
