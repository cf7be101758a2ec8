/*
 * Describes a recurrence on a fixed day of the year, counted from January 1 when positive or back
 * from the year's last day when zero or negative. Setting DayOfYear coerces it into
 * ActualDayOfYear and recomputes CoercedActualStartYear, from which ContainsDayCore and
 * EnumerateDaysCore count interval steps and the occurrence limit.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Gantt
{
	public sealed class YearlyByDayOfYear : Recurrence
	{
		internal int ActualDayOfYear = 1;

		internal int CoercedActualStartYear;

		public static readonly DependencyProperty DayOfYearProperty;

		[DXDescription("DevExpress.Xpf.Gantt.YearlyByDayOfYear,DayOfYear")]
		public int DayOfYear
		{
			get
			{
				return (int)GetValue(DayOfYearProperty);
			}
			set
			{
				SetValue(DayOfYearProperty, value);
			}
		}

		static YearlyByDayOfYear()
		{
			DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<YearlyByDayOfYear>.New().Register("DayOfYear", out DayOfYearProperty, 1, delegate(YearlyByDayOfYear d, int _, int v)
			{
				// 1..365 kept, above 365 becomes 0, 0 becomes 1, -1..-365 become v+1, below -365
				// becomes 1. Example: -1 gives 0, the last day (365 or 366); -365 gives -364, day
				// 1 in a common year but day 2 in a leap year.
				d.ActualDayOfYear = ((v < -365) ? 1 : ((v < 0) ? (v + 1) : ((v >= 1) ? ((v <= 365) ? v : 0) : 1)));
				d.UpdateCoercedActualStart();
			}).Attributes(Attributes.DXDescription);
		}

		protected override Freezable CreateInstanceCore()
		{
			return new YearlyByDayOfYear();
		}

		internal override int IntervalUnitPerActualIntervalUnit()
		{
			return 1;
		}

		internal override void UpdateCoercedActualStart()
		{
			// Leap status of the start year fixes the resolved day; a start after it moves
			// counting to the following year.
			int num = ((ActualDayOfYear <= 0) ? ((DateTime.IsLeapYear(ActualStartYear) ? 366 : 365) + ActualDayOfYear) : ActualDayOfYear);
			CoercedActualStartYear = ((ActualStartDayOfYear > num) ? (ActualStartYear + 1) : ActualStartYear);
		}

		internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength)
		{
			return EmptyArray<int>.Instance;
		}

		internal override bool ContainsDayCore(int day)
		{
			day.DaysToYearDay(out var year, out var dayOfYear);
			// Positive values ignore leap years, so day 60 is March 1 in a common year and
			// February 29 in a leap year.
			int num = ((ActualDayOfYear <= 0) ? ((DateTime.IsLeapYear(year) ? 366 : 365) + ActualDayOfYear) : ActualDayOfYear);
			return dayOfYear == num && MatchIntervalAndCount(year - CoercedActualStartYear);
		}

		internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange)
		{
			visibleRange.Start.DaysToYearDay(out var year, out var _);
			(visibleRange.End - 1).DaysToYearDay(out var year2, out var _);
			// Same index arithmetic as Yearly: first index rounded up from the range's first year,
			// end index from its last year, capped by the count.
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
				int num5 = ((ActualDayOfYear <= 0) ? ((DateTime.IsLeapYear(i) ? 366 : 365) + ActualDayOfYear) : ActualDayOfYear);
				// Day N falls N - 1 days after January 1.
				yield return new DateTime(i, 1, 1).AddDays(num5 - 1).DaysFloor();
			}
		}

		internal override TimeSpan MinVisibleScale()
		{
			return TimeSpan.FromDays(1095.75);
		}
	}
}
