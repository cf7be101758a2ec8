/*
 * Describes a recurrence on one day of one month every year. Setting Day or Month coerces it into
 * ActualDayOfMonth or ActualMonth and recomputes CoercedActualStartYear, the first year whose
 * occurrence is not before the recurrence start; ContainsDayCore and EnumerateDaysCore count
 * interval steps and occurrences from that year.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Gantt
{
	public sealed class Yearly : Recurrence
	{
		/// <summary>
		/// Positive values are a day clamped to the month's length; zero or negative count back
		/// from the last day, 0 meaning the last day.
		/// </summary>
		internal int ActualDayOfMonth = 1;

		internal int ActualMonth = 1;

		internal int CoercedActualStartYear;

		public static readonly DependencyProperty DayProperty;

		public static readonly DependencyProperty MonthProperty;

		[DXDescription("DevExpress.Xpf.Gantt.Yearly,Day")]
		public int Day
		{
			get
			{
				return (int)GetValue(DayProperty);
			}
			set
			{
				SetValue(DayProperty, value);
			}
		}

		[DXDescription("DevExpress.Xpf.Gantt.Yearly,Month")]
		public int Month
		{
			get
			{
				return (int)GetValue(MonthProperty);
			}
			set
			{
				SetValue(MonthProperty, value);
			}
		}

		static Yearly()
		{
			DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<Yearly>.New().Register("Day", out DayProperty, 1, delegate(Yearly d, int _, int v)
			{
				// 1..30 kept, above 30 becomes 0, 0 becomes 1, -1..-30 become v+1, below -30
				// becomes 1. Example: Day -2 gives -1, resolved to 28 - 1 = 27 in a 28-day
				// February.
				d.ActualDayOfMonth = ((v < -30) ? 1 : ((v < 0) ? (v + 1) : ((v >= 1) ? ((v <= 30) ? v : 0) : 1)));
				d.UpdateCoercedActualStart();
			}).Attributes(Attributes.DXDescription).Register("Month", out MonthProperty, 1, delegate(Yearly d, int _, int v)
			{
				d.ActualMonth = ((v < 1) ? 1 : ((v > 12) ? 12 : v));
				d.UpdateCoercedActualStart();
			}).Attributes(Attributes.DXDescription);
		}

		protected override Freezable CreateInstanceCore()
		{
			return new Yearly();
		}

		internal override int IntervalUnitPerActualIntervalUnit()
		{
			return 1;
		}

		internal override void UpdateCoercedActualStart()
		{
			// Example: a start of June 15 with Month 3 lies after that year's March occurrence, so
			// counting begins next year; March 5 with Day 10 begins in the start year.
			bool flag = (ActualStartMonth > ActualMonth) || (ActualStartMonth == ActualMonth && ActualStartDayOfMonth > ((ActualDayOfMonth <= 0) ? Math.Max(1, DateTime.DaysInMonth(ActualStartYear, ActualStartMonth) + ActualDayOfMonth) : Math.Min(DateTime.DaysInMonth(ActualStartYear, ActualStartMonth), ActualDayOfMonth)));
			CoercedActualStartYear = (flag ? (ActualStartYear + 1) : ActualStartYear);
		}

		internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength)
		{
			return EmptyArray<int>.Instance;
		}

		internal override bool ContainsDayCore(int day)
		{
			day.DaysToYearMonthDay(out var year, out var month, out var day2);
			if (month != ActualMonth)
			{
				return false;
			}
			int num = ((ActualDayOfMonth <= 0) ? Math.Max(1, DateTime.DaysInMonth(year, ActualMonth) + ActualDayOfMonth) : Math.Min(DateTime.DaysInMonth(year, ActualMonth), ActualDayOfMonth));
			return day2 == num && MatchIntervalAndCount(year - CoercedActualStartYear);
		}

		internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange)
		{
			visibleRange.Start.DaysToYearDay(out var year, out var _);
			(visibleRange.End - 1).DaysToYearDay(out var year2, out var _);
			// First occurrence index at or after the range's first year, rounded up. Example:
			// first year 2020, interval 2, visible years 2023-2027 give index 2 and end index 4,
			// yielding 2024 and 2026; with count 3 the end index drops to 3, yielding only 2024.
			int num = (Math.Max(year, CoercedActualStartYear) - CoercedActualStartYear + (ActualInterval - 1)) / ActualInterval;
			if (ActualCount != 0 && num >= ActualCount)
			{
				yield break;
			}
			int num2 = (year2 - CoercedActualStartYear) / ActualInterval + 1;
			if (ActualCount != 0)
			{
				num2 = Math.Min(num2, ActualCount);
			}
			int num3 = CoercedActualStartYear + num * ActualInterval;
			int num4 = CoercedActualStartYear + num2 * ActualInterval;
			for (int i = num3; i < num4; i += ActualInterval)
			{
				int num5 = DateTime.DaysInMonth(i, ActualMonth);
				int num6 = ((ActualDayOfMonth <= 0) ? Math.Max(1, num5 + ActualDayOfMonth) : Math.Min(num5, ActualDayOfMonth));
				yield return new DateTime(i, ActualMonth, num6).DaysFloor();
			}
		}

		internal override TimeSpan MinVisibleScale()
		{
			// Three average years of 365.25 days; strip lines driven by this rule show only below
			// this scale unless HideOnZoom is set.
			return TimeSpan.FromDays(1095.75);
		}
	}
}
