/*
 * Turns strip-line definitions into concrete time ranges and decides whether each shows at a zoom
 * scale. Both public paths dispatch through Match on three strip-line kinds: a rule expands its
 * recurrence over the visible days, a plain strip line yields its own start and end, and the
 * current-time line yields a zero-length range at the current moment.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Xpf.Gantt
{
	internal static class StripLineExtensions
	{
		public static IEnumerable<DateTimeRange> Enumerate(this StripLineBase stripLineBase, DateTimeRange visibleRange, TimeSpan currentScale)
		{
			// Start is floored and end ceilinged to whole day numbers, so a partially visible day
			// still gets its rule occurrences.
			Range<int> range = Range.Create(visibleRange.Start.DaysFloor(), visibleRange.End.DaysCeiling());
			// Each occurrence begins StartOffset after the recurring day's date and lasts
			// Duration, both shifts using AddSafe.
			return stripLineBase.Match((StripLineRule x) => from day in x.CoercedRecurrence().EnumerateDays(range)
				let startDate = day.DaysToDate()
				let innerStart = startDate.AddSafe(x.StartOffset)
				select new DateTimeRange(innerStart, innerStart.AddSafe(x.Duration)), (StripLine x) => new DateTimeRange(x.StartDate, x.EndDate).Yield(), (CurrentDateTimeStripLine x) => new DateTimeRange(x.GetCurrentDateTime(), TimeSpan.Zero).Yield());
		}

		public static RecurrenceBase CoercedRecurrence(this StripLineRule rule)
		{
			return rule.Recurrence ?? RecurrenceBase.Daily;
		}

		public static bool IsVisible(this StripLineBase stripLine, TimeSpan scale)
		{
			TimeSpan? hideOnZoom = stripLine.HideOnZoom;
			if (hideOnZoom.HasValue)
			{
				// Visibility needs the limit strictly above the scale, so an equal scale hides the
				// line.
				return hideOnZoom.GetValueOrDefault() > scale;
			}
			return stripLine.CoercedMaxZoom() > scale;
		}

		private static TimeSpan CoercedMaxZoom(this StripLineBase stripLineBase)
		{
			// Example: a plain strip line lasting 2 hours stays visible below a 6-hour scale; a
			// zero-length one and the current-time line have no limit.
			return stripLineBase.Match((StripLineRule x) => x.CoercedRecurrence().MinVisibleScale(), (StripLine x) => (!(x.Duration == TimeSpan.Zero)) ? x.Duration.MultiplyExact(3.0) : TimeSpan.MaxValue, (CurrentDateTimeStripLine x) => TimeSpan.MaxValue);
		}

		private static void Match(this StripLineBase stripLine, Action<StripLineRule> ruleAction = null, Action<StripLine> stripLineAction = null, Action<CurrentDateTimeStripLine> currentTimeAction = null)
		{
			if (stripLine is StripLineRule arg)
			{
				ruleAction(arg);
			}
			else if (stripLine is StripLine arg2)
			{
				stripLineAction(arg2);
			}
			else
			{
				currentTimeAction((CurrentDateTimeStripLine)stripLine);
			}
		}

		/// <summary>
		/// Anything neither a rule nor a plain strip line is cast to CurrentDateTimeStripLine,
		/// which throws for other subtypes; the delegate for the branch taken must be non-null.
		/// </summary>
		private static T Match<T>(this StripLineBase stripLine, Func<StripLineRule, T> ruleFunc = null, Func<StripLine, T> stripLineFunc = null, Func<CurrentDateTimeStripLine, T> currentTimeFunc = null)
		{
			if (stripLine is StripLineRule arg)
			{
				return ruleFunc(arg);
			}
			if (stripLine is StripLine arg2)
			{
				return stripLineFunc(arg2);
			}
			return currentTimeFunc((CurrentDateTimeStripLine)stripLine);
		}
	}
}
