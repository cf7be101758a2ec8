/*
 * Date helpers for the Gantt timeline: ordering and clamping dates, overflow-safe shifts that
 * either report failure or saturate at the DateTime limits, and calendar-unit starts. A
 * Monday-based day index links DayOfWeek and the DaysOfWeek flags, and further helpers convert
 * between dates and whole-day counts from DateTime.MinValue, built on TimeSpanExtensions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.Mvvm;

namespace DevExpress.Xpf.Gantt.Native {
	static class DateTimeExtensions {
		/// <summary>
		/// Days in one 400-year Gregorian cycle, after which weekdays repeat; used to place year 0
		/// relative to year 400.
		/// </summary>
		const int DaysPer400Years = 146097;
		public static DateTime Min(this DateTime date, DateTime compareTo) => date < compareTo ? date : compareTo;
		public static DateTime Min(this DateTime date, DateTime? compareTo) => compareTo.HasValue ? (date < compareTo.Value ? date : compareTo.Value) : date;
		/// <summary>
		/// A null compareTo is ignored, while a null date with a valued compareTo yields null; the
		/// nullable Max follows the same rule.
		/// </summary>
		public static DateTime? Min(this DateTime? date, DateTime? compareTo) => compareTo.HasValue ? (date.HasValue ? date < compareTo.Value ? date : compareTo.Value : new DateTime?()) : date;
		public static DateTime Max(this DateTime date, DateTime compareTo) => date > compareTo ? date : compareTo;
		public static DateTime Max(this DateTime date, DateTime? compareTo) => compareTo.HasValue ? (date > compareTo.Value ? date : compareTo.Value) : date;
		public static DateTime? Max(this DateTime? date, DateTime? compareTo) => compareTo.HasValue ? (date.HasValue ? date > compareTo.Value ? date : compareTo.Value : new DateTime?()) : date;
		/// <summary>
		/// The bounds come from the current culture's calendar, so the result depends on the thread
		/// culture at call time.
		/// </summary>
		public static DateTime Correct(this DateTime date) {
			Calendar calendar = CultureInfo.CurrentCulture.DateTimeFormat.Calendar;
			return date.Min(calendar.MaxSupportedDateTime).Max(calendar.MinSupportedDateTime);
		}
		public static DateTimeRange Correct(this DateTimeRange range) => new DateTimeRange(range.Start.Correct(), range.End.Correct());
		public static DateTime MaxSupportedDate => CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;
		public static DateTime MinSupportedDate => CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MinSupportedDateTime;
		/// <summary>
		/// The offset is clamped to the room left before MaxValue or after MinValue, so MaxValue
		/// minus one day plus three days gives MaxValue instead of throwing.
		/// </summary>
		public static DateTime AddSafe(this DateTime date, TimeSpan value) => date + value.Min(DateTime.MaxValue - date).Max(DateTime.MinValue - date);
		public static int GetHalfYearNumberInYear(this DateTime dateTime) => (dateTime.Month - 1) / 6 + 1;
		public static int GetQuarterNumberInYear(this DateTime dateTime) => (dateTime.Month - 1) / 3 + 1;
		public static DateTimeRange MakeValidRange(this DateTime current, DateTime dateTime) => new DateTimeRange(current.Min(dateTime), current.Max(dateTime));
		/// <summary>
		/// Returns true and shifts dateTime in place only when the result stays in range; on false
		/// the value is untouched. TryAddMonths works the same way.
		/// </summary>
		public static bool TryAddYears(ref DateTime dateTime, int years) {
			bool exceed = years >= 0 ? (DateTime.MaxValue.AddYears(-years) < dateTime) : (DateTime.MinValue.AddYears(-years) > dateTime);
			if(exceed)
				return false;
			dateTime = dateTime.AddYears(years);
			return true;
		}
		/// <summary>
		/// Clamps the input to the last (or first) date from which the shift fits, so results near
		/// the limit saturate instead of throwing.
		/// </summary>
		public static DateTime AddYearsSafe(this DateTime dateTime, int years) {
			if(years >= 0)
				return DateTime.MaxValue.AddYears(-years).Min(dateTime).AddYears(years);
			return DateTime.MinValue.AddYears(-years).Max(dateTime).AddYears(years);
		}
		public static bool TryAddMonths(ref DateTime dateTime, int months) {
			bool exceed = months >= 0 ? (DateTime.MaxValue.AddMonths(-months) < dateTime) : (DateTime.MinValue.AddMonths(-months) > dateTime);
			if(exceed)
				return false;
			dateTime = dateTime.AddMonths(months);
			return true;
		}
		public static DateTime AddMonthsSafe(this DateTime dateTime, int months) {
			if(months >= 0)
				return DateTime.MaxValue.AddMonths(-months) <= dateTime ? DateTime.MaxValue : dateTime.AddMonths(months);
			return DateTime.MinValue.AddMonths(-months).Max(dateTime).AddMonths(months);
		}
		public static bool TryAddDays(ref DateTime dateTime, int days) {
			var timeSpan = new TimeSpan(days, 0, 0, 0);
			// Going backward, MinValue minus the negative span lies that many days after MinValue,
			// and any earlier date would underflow; forward mirrors this against MaxValue.
			if(days < 0 ? (DateTime.MinValue - timeSpan > dateTime) : (DateTime.MaxValue - timeSpan < dateTime))
				return false;
			dateTime += timeSpan;
			return true;
		}
		public static DateTime AddDaysSafe(this DateTime dateTime, int days) {
			var timeSpan = new TimeSpan(days, 0, 0, 0);
			if(days >= 0)
				return (DateTime.MaxValue - timeSpan).Min(dateTime) + timeSpan;
			return (DateTime.MinValue - timeSpan).Max(dateTime) + timeSpan;
		}
		public static DateTime YearStart(this DateTime dateTime) => new DateTime(dateTime.Year, 1, 1);
		public static DateTime MonthStart(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, 1);
		/// <summary>
		/// Day 1 maps to its own month start and any other day to the next month's start, which
		/// saturates at DateTime.MaxValue in the last supported month.
		/// </summary>
		public static DateTime MonthStartCeiling(this DateTime dateTime) {
			DateTime monthStart = dateTime.MonthStart();
			if(dateTime.Day == 1)
				return monthStart;
			else
				return monthStart.AddMonthsSafe(1);
		}
		/// <summary>
		/// Steps back by the Monday-based index, so a Sunday goes back six days and a Monday stays
		/// on its own date, with the time dropped.
		/// </summary>
		public static DateTime WeekStart(this DateTime dateTime) => dateTime.Date.AddDays(-dateTime.DayOfWeek.Index());
		/// <summary>
		/// Monday is 0 and Sunday 6; the added 7 keeps Sunday's 0 - 1 from going negative.
		/// IndexToDayOfWeek reverses it.
		/// </summary>
		public static int Index(this DayOfWeek dayOfWeek) => ((int)dayOfWeek - 1 + 7) % 7;
		public static DayOfWeek IndexToDayOfWeek(int index) => (DayOfWeek)((index + 1) % 7);
		/// <summary>
		/// Sets bit (index + 1) % 7, the bit whose position equals that day's DayOfWeek value.
		/// </summary>
		public static DaysOfWeek IndexToDaysOfWeek(int index) => (DaysOfWeek)(1 << ((index + 1) % 7));
		/// <summary>
		/// Yields the Monday-based index of each set flag in ascending order; no flags yields
		/// nothing.
		/// </summary>
		public static IEnumerable<int> Indexes(this DaysOfWeek daysOfWeek) {
			if(daysOfWeek.HasFlag(DaysOfWeek.Monday))
				yield return 0;
			if(daysOfWeek.HasFlag(DaysOfWeek.Tuesday))
				yield return 1;
			if(daysOfWeek.HasFlag(DaysOfWeek.Wednesday))
				yield return 2;
			if(daysOfWeek.HasFlag(DaysOfWeek.Thursday))
				yield return 3;
			if(daysOfWeek.HasFlag(DaysOfWeek.Friday))
				yield return 4;
			if(daysOfWeek.HasFlag(DaysOfWeek.Saturday))
				yield return 5;
			if(daysOfWeek.HasFlag(DaysOfWeek.Sunday))
				yield return 6;
		}
		public static DaysOfWeek ToDays(this DayOfWeek dayOfWeek) {
			switch(dayOfWeek) {
				case DayOfWeek.Sunday:
					return DaysOfWeek.Sunday;
				case DayOfWeek.Monday:
					return DaysOfWeek.Monday;
				case DayOfWeek.Tuesday:
					return DaysOfWeek.Tuesday;
				case DayOfWeek.Wednesday:
					return DaysOfWeek.Wednesday;
				case DayOfWeek.Thursday:
					return DaysOfWeek.Thursday;
				case DayOfWeek.Friday:
					return DaysOfWeek.Friday;
				case DayOfWeek.Saturday:
					return DaysOfWeek.Saturday;
			}
			throw new InvalidOperationException();
		}
		public static int DaysAndTimeOfDay(this DateTime dateTime, out TimeSpan timeOfDay) {
			long timeOfDayTicks;
			int days = TimeSpanExtensions.TicksToDaysAndTicks(dateTime.Ticks, out timeOfDayTicks);
			timeOfDay = new TimeSpan(timeOfDayTicks);
			return days;
		}
		public static int DaysFloor(this DateTime dateTime) => TimeSpanExtensions.TicksToDaysFloor(dateTime.Ticks);
		public static int DaysCeiling(this DateTime dateTime) => TimeSpanExtensions.TicksToDaysCeiling(dateTime.Ticks);
		/// <summary>
		/// Zero-based: year 1 month 1 is 0 and year 2 month 3 is 14; TotalMonthToYearMonth turns 14
		/// back into year 2, month 3.
		/// </summary>
		public static int YearMonthToTotalMonth(int year, int month) => (year - 1) * 12 + (month - 1);
		public static void TotalMonthToYearMonth(int totalMonth, out int year, out int month) {
			year = 1 + totalMonth / 12;
			month = 1 + totalMonth % 12;
		}
		public static void DaysToTotalMonthDay(int days, out int totalMonth, out int day) {
			DateTime date = DaysToDate(days);
			totalMonth = YearMonthToTotalMonth(date.Year, date.Month);
			day = date.Day;
		}
		public static void DaysToYearMonthDay(int days, out int year, out int month, out int day) {
			DateTime date = DaysToDate(days);
			year = date.Year;
			month = date.Month;
			day = date.Day;
		}
		public static void DaysToYearDay(int days, out int year, out int dayOfYear) {
			DateTime date = DaysToDate(days);
			year = date.Year;
			dayOfYear = date.DayOfYear;
		}
		/// <summary>
		/// When date lies on or before this year's week-rounded start, the previous year is used
		/// with its length added to the day of year. Year 0 counts as leap and, as DateTime cannot
		/// hold it, its start is computed in year 400 and moved back one cycle, giving a negative
		/// day count.
		/// </summary>
		public static void DateToWeekRoundedYearStartAndDayOfYear(DateTime date, DayOfWeek firstDayOfWeek, CalendarWeekRule calendarWeekRule, out int yearStartDays, out int dayOfYear) {
			int year = date.Year;
			int dy = date.DayOfYear;
			int weekRoundedYearStart = WeekRoundedYearStart(year, firstDayOfWeek, calendarWeekRule);
			if(dy > weekRoundedYearStart) {
				dayOfYear = dy - weekRoundedYearStart;
				yearStartDays = new DateTime(year, 1, 1 + weekRoundedYearStart).DaysFloor();
				return;
			}
			--year;
			dy = dy + (year == 0 || DateTime.IsLeapYear(year) ? 366 : 365);
			weekRoundedYearStart = WeekRoundedYearStart(year, firstDayOfWeek, calendarWeekRule);
			dayOfYear = dy - weekRoundedYearStart;
			yearStartDays = year == 0 ? new DateTime(400, 1, 1 + weekRoundedYearStart).DaysFloor() - DaysPer400Years : new DateTime(year, 1, 1 + weekRoundedYearStart).DaysFloor();
		}
		/// <summary>
		/// firstYearDays counts 1 January through the end of its week: a Wednesday start with
		/// Monday weeks gives 7 - 2 = 5. The rule's correction is subtracted from it; under
		/// FirstFullWeek the result is 0 when 1 January opens a week, else firstYearDays.
		/// </summary>
		static int WeekRoundedYearStart(int calendarYear, DayOfWeek firstDayOfWeek, CalendarWeekRule calendarWeekRule) {
			DayOfWeek yearStartDayOfWeek = calendarYear == 0 ? DayOfWeek.Saturday : new DateTime(calendarYear, 1, 1).DayOfWeek;
			int firstYearDays = 7 - MathHelper.Mod(yearStartDayOfWeek.Index() - firstDayOfWeek.Index(), 7);
			int correction;
			switch(calendarWeekRule) {
				case CalendarWeekRule.FirstDay:
					correction = -7;
					break;
				case CalendarWeekRule.FirstFullWeek:
					correction = firstYearDays == 7 ? 7 : 0;
					break;
				case CalendarWeekRule.FirstFourDayWeek:
					correction = firstYearDays >= 4 ? -7 : 0;
					break;
				default:
					throw new InvalidOperationException();
			}
			return firstYearDays - correction;
		}
		/// <summary>
		/// Midnight of the day count from DateTime.MinValue; counts outside DateTime's range make
		/// the constructor throw.
		/// </summary>
		public static DateTime DaysToDate(int days) => new DateTime(TimeSpanExtensions.DaysToTicks(days));
	}
}
