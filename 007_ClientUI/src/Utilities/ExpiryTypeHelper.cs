/*
 * Classifies an expiry tab as daily, weekly, monthly, end-of-month or quarterly, and fills in its
 * day initials, expiry date and days-to-expiry text. Each check runs in a fixed order, and a later
 * match clears some of the flags set by earlier ones. Monthly, end-of-month and quarterly targets
 * are calendar dates that are moved back past weekends and listed market holidays. The holiday
 * list is stored in a static field on every call, and every check in the class reads from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Utilities
{
    public class ExpiryTypeHelper
    {
        /// <summary>
        /// Static, so it is shared by all callers and replaced by each SetExpiryTypes call.
        /// </summary>
        private static List<MarketHoliday> _marketHolidaysList = new List<MarketHoliday>();
            

        public static void SetExpiryTypes(ExpiryCalendarInfo tab, List<MarketHoliday> holidaysList)
        {
            _marketHolidaysList = holidaysList;

            // With no holidays supplied the method returns before touching the tab, so none of its
            // flags or fields are set.
            if (_marketHolidaysList == null || !_marketHolidaysList.Any())
            {
                return;
            }

            // The tab key is parsed with Convert.ToDateTime, which uses the current culture.
            var date = Convert.ToDateTime(tab.Key);

            // Precedence: quarterly clears every other flag. End-of-month clears daily and weekly
            // but leaves IsMonthly, so one date can be both monthly and end-of-month.
            tab.IsDaily = CheckIsDaily(date);

            if (CheckIsWeekly(date))
            {
                tab.IsWeekly = true;
                tab.IsDaily = false;
            }

            if (CheckIsMonthly(date))
            {
                tab.IsMonthly = true;
                tab.IsWeekly = false;
                tab.IsDaily = false;
            }

            if (CheckIsEom(date))
            {
                tab.IsEndOfMonthly = true;
                tab.IsDaily = false;
                tab.IsWeekly = false;
            }

            if (CheckQuarterly(date))
            {
                tab.IsQuarterly = true;
                tab.IsDaily = false;
                tab.IsEndOfMonthly = false;
                tab.IsMonthly = false;
                tab.IsWeekly = false;
            }

            tab.Day = GetDayInitials(date);
            tab.Expiry = date;

            tab.RemainingDaysTillExpiry = GetRemainingDaysTillExpiry(date);
        }

        private static string GetRemainingDaysTillExpiry(DateTime expiryDate)
        {
            // Uses date parts only, so the time of day is ignored; an expiry two days ahead gives
            // "(DTE 2)", and past expiries give negative counts.
            TimeSpan difference = (expiryDate.Date - DateTime.Now.Date);
            return $"(DTE {difference.TotalDays})";
        }

        private static string GetDayInitials(DateTime expiryDate)
        {
            // Thursday becomes "Th" to set it apart from Tuesday's "T"; Saturday and Sunday both
            // give "S".
            return expiryDate.DayOfWeek != DayOfWeek.Thursday ? expiryDate.DayOfWeek.ToString().First().ToString() : string.Join("", expiryDate.DayOfWeek.ToString().Take(2));
        }

        private static bool CheckIsMonthly(DateTime expiryDate)
        {
            var startOfMonth = new DateTime(expiryDate.Year, expiryDate.Month, 1);
            // With Sunday as 0, (12 - dayOfWeek) % 7 is the offset to the month's first Friday; a
            // month starting on Monday gives 11 % 7 = 4, so the 5th.
            var w1 = startOfMonth.AddDays((12 - (int)startOfMonth.DayOfWeek) % 7);
            // Adding 14 days gives the third Friday, which is stepped back to the previous
            // business day if it is a holiday.
            var u5 = GetNotHolidayDate(w1.AddDays(14)).Date;

            // Compares full DateTime values rather than .Date, so it matches only when expiryDate
            // carries no time component.
            return expiryDate == u5;
        }

        private static bool CheckIsWeekly(DateTime expiryDate)
        {
            // Any Friday counts as weekly; daily is the exact complement.
            if (expiryDate.DayOfWeek == DayOfWeek.Friday)
            {
                //Friday
                return true;
            }

            return false;
        }

        private static bool CheckIsDaily(DateTime expiryDate)
        {
            return expiryDate.DayOfWeek != DayOfWeek.Friday;
        }

        private static bool CheckIsEom(DateTime expiryDate)
        {
            // The last calendar day of the month, later stepped back past weekends and holidays.
            var lastDay = new DateTime(expiryDate.Year, expiryDate.Month, DateTime.DaysInMonth(expiryDate.Year, expiryDate.Month));

            return expiryDate.Date == GetNotHolidayDate(lastDay).Date;
        }

        private static bool CheckQuarterly(DateTime date)
        {
            // Maps months to quarters: (8 + 2) / 3 = 3. Only dates in a quarter's final month can
            // match its last business day; the default branch is unreachable for valid months.
            int quarterNumber = (date.Month + 2) / 3;
            switch (quarterNumber)
            {
                case 1: return date.Date == GetNotHolidayDate(new DateTime(date.Year, 3, 31));
                case 2: return date.Date == GetNotHolidayDate(new DateTime(date.Year, 6, 30));
                case 3: return date.Date == GetNotHolidayDate(new DateTime(date.Year, 9, 30));
                case 4: return date.Date == GetNotHolidayDate(new DateTime(date.Year, 12, 31));
                default: throw new ArgumentOutOfRangeException(nameof(date), "Date is not within a valid quarter.");
            }
        }

        private static DateTime GetNotHolidayDate(DateTime date)
        {
            // Walks backward one day at a time; a Saturday month-end becomes Friday, or Thursday
            // if that Friday is a listed holiday.
            while (CheckIsHoliday(date, checkThisExactDate: true))
            {
                date = date.AddDays(-1);
            }

            return date;
        }

        /// <summary>
        /// The flag chooses whether the given day or the following day is tested. Saturdays and
        /// Sundays count as holidays even when absent from the list.
        /// </summary>
        private static bool CheckIsHoliday(DateTime expiryDate, bool checkThisExactDate = false)
        {
            var date = checkThisExactDate == true
                ? expiryDate.Date
                : expiryDate.Date.AddDays(1);

            if (_marketHolidaysList.FirstOrDefault(x => date == x.holiday_dt.Date) == null)
            {
                return date.DayOfWeek == DayOfWeek.Sunday || date.DayOfWeek == DayOfWeek.Saturday;
            }

            return true;
        }
    }
}
