/*
 * Holds one expiry entry for a bindable calendar view. The constructor stores the key and derives
 * HeaderText from it, so the header exists before any binding reads it. Callers set the flag, day,
 * remaining-days, leg-count and expiry properties afterwards, and each raises PropertyChanged when
 * its value changes.
 */
using System;
using System.Globalization;

using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects
{
    public class ExpiryCalendarInfo : BindableBase
    {
        private string FHeaderText;
        private bool FIsDaily = false;
        private bool FIsWeekly = false;
        private bool FIsMonthly = false;
        private bool FIsQuarterly = false;
        private bool FIsEndOfMonthly = false;
        private string FDay;
        private string FRemainingDaysTillExpiry;
        private int FNumberOfLegsPopulated;
        private DateTime FExpiry;

        /// <summary>
        /// Plain auto-property with no change notification; assigning a new Key later leaves
        /// HeaderText as the constructor built it.
        /// </summary>
        public string Key { get; set; }

        public string HeaderText
        {
            get => FHeaderText;
            set => SetValue(ref FHeaderText, value, nameof(HeaderText));
        }

        public bool IsDaily
        {
            get => FIsDaily;
            set => SetProperty(ref FIsDaily, value, nameof(IsDaily));
        }

        public bool IsWeekly
        {
            get => FIsWeekly;
            set => SetProperty(ref FIsWeekly, value, nameof(IsWeekly));
        }

        public bool IsMonthly
        {
            get => FIsMonthly;
            set => SetProperty(ref FIsMonthly, value, nameof(IsMonthly));
        }

        public bool IsQuarterly
        {
            get => FIsQuarterly;
            set => SetProperty(ref FIsQuarterly, value, nameof(IsQuarterly));
        }

        public bool IsEndOfMonthly
        {
            get => FIsEndOfMonthly;
            set => SetProperty(ref FIsEndOfMonthly, value, nameof(IsEndOfMonthly));
        }

        public string Day
        {
            get => FDay;
            set => SetProperty(ref FDay, value, nameof(Day));
        }

        public string RemainingDaysTillExpiry
        {
            get => FRemainingDaysTillExpiry;
            set => SetProperty(ref FRemainingDaysTillExpiry, value, nameof(RemainingDaysTillExpiry));
        }

        public int NumberOfLegsPopulated
        {
            get => FNumberOfLegsPopulated;
            set => SetProperty(ref FNumberOfLegsPopulated, value, nameof(NumberOfLegsPopulated));
        }

        public DateTime Expiry
        {
            get => FExpiry;
            set => SetProperty(ref FExpiry, value, nameof(Expiry));
        }

        public ExpiryCalendarInfo(string key)
        {
            Key = key;
            GenerateHeaderText(Key);
        }

        /// <summary>
        /// Expects the month at positions 5-6; a key shorter than 7 characters throws
        /// ArgumentOutOfRangeException, and a non-numeric month throws FormatException.
        /// </summary>
        protected void GenerateHeaderText(string key)
        {
            // A 10-character key is read as a full date with a four-digit year; any other length
            // takes the two digits at positions 2-3, so "2024-03" gives "24".
            string year = key.Length == 10 ? key.Substring(0, 4) : key.Substring(2, 2);
            string monthNumbasString = key.Substring(5, 2);
            // The abbreviation comes from the current culture, so the header text follows the
            // user's locale.
            string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(short.Parse(monthNumbasString));
            string day = key.Length == 10 ? key.Substring(8, 2) : "";
            // Under an English culture, "2024-03-15" becomes "Mar 15, 2024" and "2024-03" becomes
            // "Mar'24".
            HeaderText = key.Length == 10 ? $"{monthName} {day}, {year}" : $"{monthName}'{year}";
        }
    }
}
