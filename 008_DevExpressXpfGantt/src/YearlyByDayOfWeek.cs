/*
 * Describes a yearly recurrence on selected weekdays within one week of one month. Month is
 * clamped to 1..12 into ActualMonth, and each change refreshes the start-year decision. Week
 * numbers count forward from the first day when positive and back from the month's last day when
 * zero or negative.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Gantt.Native;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Gantt
{
	public sealed class YearlyByDayOfWeek : RecurrenceByDayOfWeek
	{
		/// <summary>
		/// True or false when the start month differs from Month, true meaning the start month is
		/// later so counting begins next year; null when they match, leaving the choice to
		/// SkipStartMonth per weekday.
		/// </summary>
		internal bool? WittinglySkipStartYear;

		public static readonly DependencyProperty MonthProperty;

		[DXDescription("DevExpress.Xpf.Gantt.YearlyByDayOfWeek,Month")]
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

		internal int ActualMonth = 1;

		static YearlyByDayOfWeek()
		{
			DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<YearlyByDayOfWeek>.New().Register("Month", out MonthProperty, 1, (YearlyByDayOfWeek d, int _, int v) => {
				d.ActualMonth = ((v < 1) ? 1 : ((v > 12) ? 12 : v));
				d.UpdateCoercedActualStart();
			}).Attributes(Attributes.DXDescription);
		}

		protected override Freezable CreateInstanceCore()
		{
			return new YearlyByDayOfWeek();
		}

		internal override int IntervalUnitPerActualIntervalUnit()
		{
			return 1;
		}

		internal override void UpdateCoercedActualStart()
		{
			base.UpdateCoercedActualStart();
			WittinglySkipStartYear = ((ActualStartMonth != ActualMonth) ? new bool?(ActualStartMonth > ActualMonth) : ((bool?)null));
		}

		internal override bool ContainsDayCore(int day)
		{
			day.DaysToYearMonthDay(out var year, out var month, out var day2);
			if (month != ActualMonth)
			{
				return false;
			}
			if (ActualWeek <= 0)
			{
				// Week 0 is the month's last seven days, -1 the seven before: in a 31-day month
				// day 25 gives (31 - 25) / 7 = 0. Positive weeks are days 1-7, 8-14 and so on.
				if ((DateTime.DaysInMonth(year, month) - day2) / 7 != -ActualWeek)
				{
					return false;
				}
			}
			else if ((day2 + 6) / 7 != ActualWeek)
			{
				return false;
			}
			// Weekday index comes from the day number modulo 7 and must be among the
			// ActualDayOfWeek flags.
			int num = day % 7;
			if ((ActualDayOfWeek & num.IndexToDaysOfWeek()) == 0)
			{
				return false;
			}
			int num2 = (WittinglySkipStartYear ?? SkipStartMonth(num)) ? (ActualStartYear + 1) : ActualStartYear;
			return MatchIntervalAndCount(year - num2);
		}

		internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange)
		{
			visibleRange.Start.DaysToYearDay(out var year, out var _);
			(visibleRange.End - 1).DaysToYearDay(out var year2, out var _);
			// Output is grouped by weekday, then year, so with several weekdays it is not in date
			// order.
			foreach (int index in ActualDayOfWeek.Indexes())
			{
				int num = ((WittinglySkipStartYear ?? SkipStartMonth(index)) ? (ActualStartYear + 1) : ActualStartYear);
				int num2 = (Math.Max(year, num) - num + (ActualInterval - 1)) / ActualInterval;
				if (ActualCount != 0 && num2 >= ActualCount)
				{
					continue;
				}
				int num3 = (year2 - num) / ActualInterval + 1;
				if (ActualCount != 0)
				{
					num3 = Math.Min(num3, ActualCount);
				}
				int num4 = num + num2 * ActualInterval;
				int num5 = num + num3 * ActualInterval;
				for (int i = num4; i < num5; i += ActualInterval)
				{
					if (ActualWeek <= 0)
					{
						int num6 = DateTime.DaysInMonth(i, ActualMonth) + 7 * ActualWeek;
						DateTime dateTime = new DateTime(i, ActualMonth, DateTime.DaysInMonth(i, ActualMonth));
						int num7 = dateTime.DayOfWeek.Index();
						// Steps back from the anchor day DaysInMonth + 7 × ActualWeek to the
						// target weekday. Example: 31-day month, week 0, last-day index 5, target
						// index 3 gives 31 - 2 = 29; non-positive results are skipped.
						int num8 = num6 - MathHelper.Mod(num7 - index, 7);
						if (num8 <= 0)
						{
							continue;
						}
						yield return new DateTime(i, ActualMonth, num8).DaysFloor();
						continue;
					}
					int num9 = 1 + 7 * (ActualWeek - 1);
					DateTime dateTime2 = new DateTime(i, ActualMonth, 1);
					int num10 = dateTime2.DayOfWeek.Index();
					// Steps forward from the week's first day (1, 8, 15, ...) to the target
					// weekday; a result past the month's end, possible in week 5, is skipped.
					int num11 = num9 + MathHelper.Mod(index - num10, 7);
					if (num11 <= DateTime.DaysInMonth(i, ActualMonth))
					{
						yield return new DateTime(i, ActualMonth, num11).DaysFloor();
					}
				}
			}
		}

		internal override TimeSpan MinVisibleScale()
		{
			return TimeSpan.FromDays(1095.75);
		}
	}
}
