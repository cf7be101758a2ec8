/*
 * Splits a date range into consecutive timescale intervals, lazily, using the view's range
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using static DevExpress.Xpf.Gantt.Native.DateTimeExtensions;

namespace DevExpress.Xpf.Gantt.Native {
	static class TimescaleCalculator {
		/// <summary>
		/// Arguments are checked here, outside the iterator, so bad input throws at the call rather
		/// than at first enumeration; an empty range yields no intervals.
		/// </summary>
		public static IEnumerable<DateTimeRange> CalculateTimescaleRanges(this GanttView view, TimescaleRuler timescale, DateTimeRange wholeRange) {
			if(timescale == null)
				throw new ArgumentNullException("timescale");
			if(!wholeRange.IsValid)
				throw new ArgumentException("wholeRange");
			if(wholeRange.IsEmpty)
				return EmptyArray<DateTimeRange>.Instance;
			else
				return CalculateTicksImpl(view, timescale, wholeRange);
		}
		static IEnumerable<DateTimeRange> CalculateTicksImpl(this GanttView view, TimescaleRuler timescale, DateTimeRange wholeRange) {
			DateTimeRange step = view.GetTimeRange(timescale, wholeRange.Start);
			// Continues while an interval ends within the range or straddles its end, so the last
			// partial interval is included.
			while(step.End <= wholeRange.End || step.Contains(wholeRange.End, endInclusive: false)) {
				yield return step;
				// No interval can follow one ending at DateTime.MaxValue.
				if(step.End == DateTime.MaxValue)
					yield break;
				step = view.GetNextTimeRange(timescale, step);
			}
		}
	}
}
