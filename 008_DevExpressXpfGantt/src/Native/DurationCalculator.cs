/*
 * Converts between calendar time and scheduled working time. It adds a working duration to a date,
 * measures the working time between two dates, lists non-working intervals and snaps a date to
 * nearby working time. Each day's workday flag and working-time schedule are resolved from the
 * rules once and cached in a sparse tree: 256-day blocks split into 16-day blocks of single days,
 * all allocated on demand. Per-kind block totals are cached too. Adding a duration therefore
 * descends from block to sub-block, day and intra-day interval only where the remaining amount
 * runs out. Measuring splits the span into partial days, partial blocks and whole blocks, and each
 * piece sums its own share.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Xpf.Gantt.Native {
	/// <summary>
	/// Queries fill and grow the caches, so even read-only calls change instance state. The rule
	/// lists are copied into arrays in the constructor, so later adds or removes in those lists are
	/// not seen.
	/// </summary>
	sealed class DurationCalculator {
		/// <summary>
		/// Resolved rules for one day. WorkingTime is a 1-based index into workingTimes, and 0
		/// means no schedule applies, so the whole day counts as working time.
		/// </summary>
		sealed class Day {
			public readonly bool IsWorkday;
			public readonly int WorkingTime;

			public Day(bool isWorkday, int workingTime) {
				this.IsWorkday = isWorkday;
				this.WorkingTime = workingTime;
			}
		}
		/// <summary>
		/// One 16-day block. Its Day array is allocated on first access, and DurationByKind stays
		/// null until FillDays16Duration sums the block.
		/// </summary>
		struct Days16 {
			Day[] days;
			public TimeSpan[] DurationByKind;
			/// <summary>
			/// Takes the array and an index rather than a struct copy, so the lazily created array
			/// is stored back into the element; on a copy the allocation would be lost and redone
			/// on every call.
			/// </summary>
			public static Day[] GetDays(Days16[] array, int index) {
				Day[] result = array[index].days;
				if (result == null) {
					result = new Day[16];
					array[index].days = result;
				}
				return result;
			}
		}
		/// <summary>
		/// One 256-day block of 16 sub-blocks, with the same lazy allocation and cached per-kind
		/// totals as Days16.
		/// </summary>
		struct Days256 {
			Days16[] days16s;
			public TimeSpan[] DurationByKind;
			public static Days16[] GetDays16s(Days256[] array, int index) {
				Days16[] result = array[index].days16s;
				if (result == null) {
					result = new Days16[16];
					array[index].days16s = result;
				}
				return result;
			}
		}

		/// <summary>
		/// Absolute 256-day block number held in days256s[0]; element i covers the 256 days
		/// starting at day (days256sBase + i) * 256.
		/// </summary>
		int days256sBase;
		/// <summary>
		/// InitDays256s grows this array at either end by replacing it, so an index into it is only
		/// valid until the next growth.
		/// </summary>
		Days256[] days256s;
		/// <summary>
		/// Deduplicated schedules from the working-time rules, each with its precomputed total;
		/// Day.WorkingTime indexes it with an offset of one.
		/// </summary>
		readonly List<WorkingTimeInfo> workingTimes;
		readonly WorkdayRuleInfo[] workdayRules;
		readonly WorkingTimeRuleInfo[] workingTimeRules;

		sealed class TimeSpanRangeCollectionComparer : IEqualityComparer<IEnumerable<TimeSpanRange>> {
			TimeSpanRangeCollectionComparer() { }
			int IEqualityComparer<IEnumerable<TimeSpanRange>>.GetHashCode(IEnumerable<TimeSpanRange> obj) { return HashCodeHelper.CalculateGenericList(obj); }
			/// <summary>
			/// Two collections are equal when they have the same count and each pair at the same
			/// position compares equal with ==, so the order of ranges matters.
			/// </summary>
			bool IEqualityComparer<IEnumerable<TimeSpanRange>>.Equals(IEnumerable<TimeSpanRange> a, IEnumerable<TimeSpanRange> b) {
				if (a.Count() != b.Count())
					return false;
				return a.Zip(b, (x, y) => x == y).All(x => x);
			}
			public static IEqualityComparer<IEnumerable<TimeSpanRange>> Instance = new TimeSpanRangeCollectionComparer();
		}
		public DurationCalculator(IList<WorkdayRule> workdayRules, IList<WorkingTimeRule> workingTimeRules) {
			this.workdayRules = new WorkdayRuleInfo[workdayRules.Count];
			for (int i = 0; i < this.workdayRules.Length; i++) {
				var rule = workdayRules[i];
				this.workdayRules[i] = new WorkdayRuleInfo { Recurrence = TimeLineCalculator.CoercedRecurrence(rule), IsWorkday = rule.IsWorkday };
			}
			this.workingTimes = new List<WorkingTimeInfo>();
			// Keys collections by content, so identical working-time collections from different
			// rules share one workingTimes entry.
			var dictionary = new Dictionary<IEnumerable<TimeSpanRange>, int>(TimeSpanRangeCollectionComparer.Instance);
			this.workingTimeRules = new WorkingTimeRuleInfo[workingTimeRules.Count];
			for (int i = 0; i < this.workingTimeRules.Length; i++) {
				var rule = workingTimeRules[i];
				// The timeline is built only for a collection not seen before. The index is the
				// list count read after the Add, so indexes start at 1 and 0 is left for rules
				// without working time.
				int workingTimeIndex = rule.WorkingTime == null ? 0 : dictionary.GetOrAdd(rule.WorkingTime, () => {
					var line = TimeLineCalculator.CalcTimeLine(rule.WorkingTime);
					this.workingTimes.Add(new WorkingTimeInfo { Timeline = line, Duration = TimeLineCalculator.Duration(line) });
					return this.workingTimes.Count;
				});
				this.workingTimeRules[i] = new WorkingTimeRuleInfo { Recurrence = TimeLineCalculator.CoercedRecurrence(rule), WorkingTimeIndex = workingTimeIndex };
			}
		}
		/// <summary>
		/// Moves dateTime to the nearest working moment in the given direction by greedily matching
		/// a zero duration. This passes over excluded non-workdays, off-hours and working intervals
		/// of zero length.
		/// </summary>
		public DateTime SkipNonworkingTime(DateTime dateTime, TimeDirection shiftingDirection, DurationKind kind = DurationKind.WithoutHolidaysAndNonworkingTime) {
			return AddDurationCore(dateTime, TimeSpan.Zero, shiftingDirection, true, kind);
		}
		/// <summary>
		/// The direction follows the sign of duration, and only a zero duration uses
		/// shiftingDirection; matching is greedy only when the two agree. For example, +2h with
		/// Backward shifting runs forward non-greedily, so a result that reaches the end of a
		/// working interval stops there instead of jumping to the next one.
		/// </summary>
		public DateTime AddDuration(DateTime dateTime, TimeSpan duration, TimeDirection shiftingDirection, bool shiftIfDurationIsZero = true, DurationKind kind = DurationKind.WithoutHolidaysAndNonworkingTime) {
			if (!shiftIfDurationIsZero && duration == TimeSpan.Zero)
				return dateTime;
			var direction = duration > TimeSpan.Zero? TimeDirection.Forward : duration < TimeSpan.Zero ? TimeDirection.Backward : shiftingDirection;
			return AddDurationCore(dateTime, duration, direction, shiftingDirection == direction, kind);
		}
		/// <summary>
		/// A zero duration runs forward. With isGreedy, an amount that exactly uses up a working
		/// interval ends at the start of the next working interval rather than at the end of that
		/// one.
		/// </summary>
		public DateTime AddDuration(DateTime dateTime, TimeSpan duration, bool isGreedy = true, DurationKind kind = DurationKind.WithoutHolidaysAndNonworkingTime) {
			var direction = duration < TimeSpan.Zero? TimeDirection.Backward : TimeDirection.Forward;
			return AddDurationCore(dateTime, duration, direction, isGreedy, kind);
		}
		/// <summary>
		/// The kind that counts everything is plain calendar arithmetic and touches no cache.
		/// Otherwise matching starts at position zero with the whole duration left, and the
		/// position it reaches is added to start.
		/// </summary>
		DateTime AddDurationCore(DateTime start, TimeSpan duration, TimeDirection direction, bool isGreedy, DurationKind kind) {
			if (kind == DurationKind.WithHolidaysAndNonworkingTime)
				return start.AddSafe(duration);
			if (!isGreedy && duration == TimeSpan.Zero)
				return start;
			var matching = Match(start, DurationMatching.NewIncomplete(TimeSpan.Zero, duration), direction, kind, isGreedy);
			return start.AddSafe(matching.TimeLinePosition);
		}
		/// <summary>
		/// Consumes the remaining duration walking from start: first the rest of a partial day,
		/// then the rest of a partial 256-day block, then whole blocks until the amount runs out.
		/// Backward, the current day number acts as an exclusive upper bound, so it is not
		/// incremented after the partial day and whole blocks are decremented before use. Forward,
		/// counters advance after each finished piece.
		/// </summary>
		DurationMatching Match(DateTime start, DurationMatching matching, TimeDirection direction, DurationKind kind, bool isGreedy) {
			TimeSpan timeOfDay;
			int day = start.DaysAndTimeOfDay(out timeOfDay);
			if (timeOfDay != TimeSpan.Zero) {
				matching = MatchDayPart(GetDay(day), timeOfDay, matching, direction, kind, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					day++;
			}

			// Example: day 600 gives block 2 and day 88 within it; a nonzero remainder means the
			// block is entered midway and only its remaining days are matched.
			int days256 = Math.DivRem(day, 256, out day);
			if (day != 0) {
				int index = InitDays256s(days256, days256 + 1);
				matching = MatchDays256Part(Days256.GetDays16s(days256s, index), day, matching, direction, kind, days256 * 256, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					days256++;
			}

			for (;;) {
				if (direction == TimeDirection.Backward)
					days256--;
				// The block's totals must be cached before MatchDays256 compares the remaining
				// amount against them.
				FillDays256sDurations(days256, days256 + 1);
				matching = MatchDays256(InitDays256s(days256, days256 + 1), matching, direction, kind, days256 * 256, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					days256++;
			}
		}
		/// <summary>
		/// Skips the whole 256-day block when the remaining amount reaches its cached total for
		/// this kind (or exceeds it when not greedy), advancing 256 days. Otherwise it descends
		/// into the block's 16-day blocks from the edge facing the direction.
		/// </summary>
		DurationMatching MatchDays256(int days256Index, DurationMatching matching, TimeDirection direction, DurationKind kind, int baseDate, bool isGreedy) {
			var duration = days256s[days256Index].DurationByKind[(int)kind];
			if (isGreedy ? matching.Duration.Abs() >= duration : matching.Duration.Abs() > duration)
				return matching.Incomplete(new TimeSpan(256, 0, 0, 0).Signed(direction), matching.Duration - duration.Signed(direction));
			return MatchDays256Part(Days256.GetDays16s(days256s, days256Index), direction == TimeDirection.Backward ? 256 : 0, matching, direction, kind, baseDate, isGreedy);
		}
		/// <summary>
		/// startDayOfDays256 is the first day going forward or the exclusive end going backward. A
		/// remainder inside a 16-day block is matched day by day before whole 16-day blocks are
		/// tried. An incomplete result means this block is used up and the caller moves on.
		/// </summary>
		DurationMatching MatchDays256Part(Days16[] days16s, int startDayOfDays256, DurationMatching matching, TimeDirection direction, DurationKind kind, int baseDate, bool isGreedy) {
			int days16 = Math.DivRem(startDayOfDays256, 16, out startDayOfDays256);
			if (startDayOfDays256 != 0) {
				matching = MatchDays16Part(Days16.GetDays(days16s, days16), startDayOfDays256, matching, direction, kind, baseDate + days16 * 16, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					days16++;
			}
			while (direction == TimeDirection.Forward ? days16 < 16 : days16 > 0) {
				if (direction == TimeDirection.Backward)
					days16--;
				// DurationByKind is null for an unfilled block, so it is filled here before
				// MatchDays16 reads it.
				FillDays16Duration(days16s, days16, baseDate);
				matching = MatchDays16(days16s, days16, matching, direction, kind, baseDate + days16 * 16, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					days16++;
			}
			return matching;
		}
		DurationMatching MatchDays16(Days16[] days16s, int days16, DurationMatching matching, TimeDirection direction, DurationKind kind, int baseDate, bool isGreedy) {
			var duration = days16s[days16].DurationByKind[(int)kind];
			if (isGreedy ? matching.Duration.Abs() >= duration : matching.Duration.Abs() > duration)
				return matching.Incomplete(new TimeSpan(16, 0, 0, 0).Signed(direction), matching.Duration - duration.Signed(direction));
			return MatchDays16Part(Days16.GetDays(days16s, days16), direction == TimeDirection.Backward ? 16 : 0, matching, direction, kind, baseDate, isGreedy);
		}
		/// <summary>
		/// Matches single days from startDayOfDays16 (an exclusive end when going backward),
		/// resolving each day's rules on demand.
		/// </summary>
		DurationMatching MatchDays16Part(Day[] days16Days, int startDayOfDays16, DurationMatching matching, TimeDirection direction, DurationKind kind, int baseDate, bool isGreedy) {
			while (direction == TimeDirection.Forward ? startDayOfDays16 < 16 : startDayOfDays16 > 0) {
				if (direction == TimeDirection.Backward)
					startDayOfDays16--;
				Day day = GetDay(days16Days, startDayOfDays16, baseDate);
				matching = MatchDay(day, matching, direction, kind, isGreedy);
				if (matching.IsComplete)
					return matching;
				if (direction == TimeDirection.Forward)
					startDayOfDays16++;
			}
			return matching;
		}
		/// <summary>
		/// A day whose countable duration the remaining amount reaches is skipped whole. Otherwise
		/// the match finishes inside it, scanned from midnight going forward or from the next
		/// midnight going backward.
		/// </summary>
		DurationMatching MatchDay(Day day, DurationMatching matching, TimeDirection direction, DurationKind kind, bool isGreedy) {
			var duration = DayDuration(day, kind);
			if (isGreedy ? matching.Duration.Abs() >= duration : matching.Duration.Abs() > duration)
				return matching.Incomplete(new TimeSpan(1, 0, 0, 0).Signed(direction), matching.Duration - duration.Signed(direction));
			return MatchDayPart(day,  direction == TimeDirection.Backward ? TimeSpanExtensions.OneDay : TimeSpan.Zero, matching, direction, kind, isGreedy);
		}
		/// <summary>
		/// start is a time of day: forward covers start to midnight, backward covers midnight to
		/// start. A non-workday not counted under this kind is crossed with the remaining amount
		/// unchanged. When every moment counts, the amount is compared with the length of that part
		/// only.
		/// </summary>
		DurationMatching MatchDayPart(Day day, TimeSpan start, DurationMatching matching, TimeDirection direction, DurationKind kind, bool isGreedy) {
			if ((kind & DurationKind.WithHolidays) == 0 && !day.IsWorkday)
				return matching.Incomplete(direction == TimeDirection.Backward ? -start : TimeSpanExtensions.OneDay - start, matching.Duration);
			var offset = direction == TimeDirection.Backward ? start : TimeSpanExtensions.OneDay - start;
			var signedOffset = offset.Signed(direction);

			if ((kind & DurationKind.WithNonWorkingTime) != 0 || day.WorkingTime == 0) {
				if (isGreedy ? matching.Duration.Abs() >= offset : matching.Duration.Abs() > offset)
					return matching.Incomplete(signedOffset, matching.Duration - signedOffset);
				return matching.Complete(matching.Duration);
			}

			var duration = matching.Duration.Abs();
			var durationLine = workingTimes[day.WorkingTime - 1].Timeline;
			var range = direction == TimeDirection.Backward ? new Range<TimeSpan>(TimeSpan.Zero, start) : new Range<TimeSpan>(start, TimeSpanExtensions.OneDay);
			// Scans the schedule's working intervals in the given direction. Example: forward from
			// 8:00 with 9:00–12:00 and 13:00–17:00 and 4h left, the first interval leaves 1h and
			// the second completes at 13:00 − 8:00 + 1h, giving 14:00. With exactly 3h left,
			// greedy reaches 13:00, while non-greedy stops at 12:00.
			foreach (var interval in durationLine.Scan(range, direction).Where(x => x.Data)) {
				var newDuration = interval.Range.Delta();
				if (isGreedy ? newDuration > duration : newDuration >= duration)
					return matching.Complete((direction == TimeDirection.Backward ? interval.Range.End : interval.Range.Start) - start + duration.Signed(direction));
				duration -= newDuration;
			}
			// The part ran out before the amount did. The whole part is crossed, and the leftover,
			// signed by direction, is what later days must cover.
			return matching.Incomplete(signedOffset, duration.Signed(direction));
		}
		/// <summary>
		/// Reversed bounds are swapped and the sum negated, so Duration(b, a) equals -Duration(a,
		/// b) for every kind.
		/// </summary>
		public TimeSpan Duration(DateTime start, DateTime end, DurationKind kind = DurationKind.WithoutHolidaysAndNonworkingTime) {
			if (kind == DurationKind.WithHolidaysAndNonworkingTime)
				return end - start;
			var negative = start > end;
			if (negative) {
				var date = start;
				start = end;
				end = date;
			}
			// Each piece from Ranges reports its own share: whole blocks from cached totals,
			// partial days from the day's schedule.
			var result = Ranges(start, end).Aggregate(TimeSpan.Zero, (duration, range) => duration + range.Duration(kind, this));
			return negative ? -result : result;
		}
		IEnumerable<DateTimeRange> NonworkingTimeIntervalsCore(DateTimeRange range, TimeIntervalKind kind) {
			// Empty when the kind asks for neither holidays nor non-working time, or when IsRange
			// is false for the range.
			return (kind & (TimeIntervalKind.WithHolidays | TimeIntervalKind.WithNonWorkingTime)) == 0 || !range.IsRange() ? EmptyArray<DateTimeRange>.Instance :
				Ranges(range.Start, range.End).SelectMany(x => x.NonworkingTimeIntervals(kind, this));
		}
		/// <summary>
		/// Joins intervals that touch across piece boundaries. For example, a holiday ending at
		/// midnight followed by off-hours from midnight to 9:00 comes out as one interval. Only an
		/// end exactly equal to the next start is joined.
		/// </summary>
		public IEnumerable<DateTimeRange> NonworkingTimeIntervals(DateTimeRange range, TimeIntervalKind kind) {
			DateTimeRange? pending = null;
			foreach (var interval in NonworkingTimeIntervalsCore(range, kind))
				if (pending != null) {
					if (interval.Start == pending.Value.End)
						pending = new DateTimeRange(pending.Value.Start, interval.End);
					else {
						yield return pending.Value;
						pending = interval;
					}
				} else
					pending = interval;
			if (pending != null)
				yield return pending.Value;
		}
		/// <summary>
		/// Finds the nearest working moment on each side, always ignoring holidays and off-hours
		/// for the search, then picks the side that is closer when measured by durationKind. A
		/// forward result at DateTime.MaxValue or past limits.End loses first, then a backward
		/// result at DateTime.MinValue or before limits.Start. Equal distances go to
		/// shiftingDirectionIfDurationIsZero.
		/// </summary>
		public DateTime RoundDateTimeToWorkingTime(DateTime dateTime, TimeDirection shiftingDirectionIfDurationIsZero, DurationKind durationKind, DateTimeRange limits) {
			DateTime backward = SkipNonworkingTime(dateTime, TimeDirection.Backward, DurationKind.WithoutHolidaysAndNonworkingTime);
			DateTime forward = SkipNonworkingTime(dateTime, TimeDirection.Forward, DurationKind.WithoutHolidaysAndNonworkingTime);
			if (forward == DateTime.MaxValue || forward > limits.End)
				return backward;
			if (backward == DateTime.MinValue || backward < limits.Start)
				return forward;
			var backwardDuration = Duration(backward, dateTime, durationKind);
			var forwardDuration = Duration(dateTime, forward, durationKind);
			if (backwardDuration == forwardDuration) {
				if (shiftingDirectionIfDurationIsZero == TimeDirection.Forward)
					return forward;
				return backward;
			}
			if (backwardDuration < forwardDuration)
				return backward;
			return forward;
		}

		/// <summary>
		/// Splits start to end into a leading partial day, a run of whole days and a trailing
		/// partial day. Example: day 10 at 6:00 to day 12 at 3:00 gives day 10 from 6:00 to
		/// midnight, day 11 whole, and day 12 until 3:00. When both fall in one day,
		/// DaysCeiling(start) exceeds endDay and one part is produced; a start at midnight gives no
		/// leading part.
		/// </summary>
		IEnumerable<Range> Ranges(DateTime start, DateTime end) {
			int startDay = DateTimeExtensions.DaysAndTimeOfDay(start, out TimeSpan startTimeOfDay);
			int endDay = DateTimeExtensions.DaysAndTimeOfDay(end, out TimeSpan endTimeOfDay);
			if (DateTimeExtensions.DaysCeiling(start) <= endDay) {
				if (DateTimeExtensions.DaysCeiling(start) != startDay)
					yield return DayPartRange(startDay, startTimeOfDay, TimeSpanExtensions.OneDay);
				if (endDay != DateTimeExtensions.DaysCeiling(start))
					foreach (var range in DaysRanges(DateTimeExtensions.DaysCeiling(start), endDay))
						yield return range;
				if (endTimeOfDay != TimeSpan.Zero)
					yield return DayPartRange(endDay, TimeSpan.Zero, endTimeOfDay);
			} else
				yield return DayPartRange(startDay, startTimeOfDay, endTimeOfDay);
		}
		/// <summary>
		/// Resolves a day number through the block tree to its cached rules and wraps the part of
		/// that day from start to end.
		/// </summary>
		DayPart DayPartRange(int day, TimeSpan start, TimeSpan end) {
			int days256 = Math.DivRem(day, 256, out int dayOfDays256);
			int days16 = Math.DivRem(dayOfDays256, 16, out int dayOfDays16);
			var days256Index = InitDays256s(days256, days256 + 1);
			var dayInfo = GetDay(Days16.GetDays(Days256.GetDays16s(days256s, days256Index), days16), dayOfDays16, days256 * 256 + days16 * 16);
			return new DayPart(day, dayInfo, start, end);
		}
		/// <summary>
		/// endDay is exclusive. Example: days 300 to 1000 give block 1 days 44 to 256, then block 2
		/// whole as Days256s, then block 3 days 0 to 232. Days 300 to 400 instead stay within block
		/// 1, because 400 / 256 is below the rounded-up start block 2.
		/// </summary>
		IEnumerable<Range> DaysRanges(int startDay, int endDay) {
			int days256 = Math.DivRem(startDay, 256, out int startDayOfDays256);
			int days256End = (startDay + 255) / 256;
			int days256EndOfDays256 = Math.DivRem(endDay, 256, out int endDayOfDays256);
			if (days256EndOfDays256 < days256End) {  // range within one days256
				int days256Index = InitDays256s(days256, days256 + 1);
				foreach (var x in RangesWithinDays256(Days256.GetDays16s(days256s, days256Index), startDayOfDays256, endDayOfDays256, days256 * 256))
					yield return x;
				yield break;
			}
			if (days256 != days256End) {
				int days256Index = InitDays256s(days256, days256 + 1);
				foreach (var x in RangesWithinDays256(Days256.GetDays16s(days256s, days256Index), startDayOfDays256, 256, days256 * 256))
					yield return x;
			}
			if (days256EndOfDays256 != days256End)
				yield return new Days256s(days256End, days256EndOfDays256);
			if (endDayOfDays256 != 0) {
				int days256Index = InitDays256s(days256EndOfDays256, days256EndOfDays256 + 1);
				foreach (var x in RangesWithinDays256(Days256.GetDays16s(days256s, days256Index), 0, endDayOfDays256, days256EndOfDays256 * 256))
					yield return x;
			}
		}
		/// <summary>
		/// The same split inside one 256-day block at 16-day granularity, with baseDate as the
		/// block's first absolute day. Whole 16-day blocks become one Days16s, and partial ones
		/// become Days.
		/// </summary>
		IEnumerable<Range> RangesWithinDays256(Days16[] days16s, int startDayOfDays256, int endDayOfDays256, int baseDate) {
			int days16 = Math.DivRem(startDayOfDays256, 16, out int startDayOfDays16);
			int days16End = (startDayOfDays256 + 15) / 16;
			int days16EndOfDays256 = Math.DivRem(endDayOfDays256, 16, out int endDayOfDays16);
			if (days16EndOfDays256 < days16End) {  // range within one days16
				yield return new Days(Days16.GetDays(days16s, days16), startDayOfDays16, endDayOfDays16, baseDate + days16 * 16);
				yield break;
			}
			if (days16 != days16End)
				yield return new Days(Days16.GetDays(days16s, days16), startDayOfDays16, 16, baseDate + days16 * 16);
			if (days16EndOfDays256 != days16End)
				yield return new Days16s(days16s, days16End, days16EndOfDays256, baseDate);
			if (endDayOfDays16 != 0)
				yield return new Days(Days16.GetDays(days16s, days16EndOfDays256), 0, endDayOfDays16, baseDate + days16EndOfDays256 * 16);
		}
		/// <summary>
		/// A non-workday counted as a holiday yields the whole requested part as one interval. A
		/// day without a schedule, or a kind without non-working time, yields none. Otherwise the
		/// gaps between working intervals from start to end are returned.
		/// </summary>
		IEnumerable<DateTimeRange> DayNonworkingTimeIntervals(int day, Day dayInfo, TimeIntervalKind kind, TimeSpan start, TimeSpan end) {
			if ((kind & TimeIntervalKind.WithHolidays) != 0 && !dayInfo.IsWorkday) {
				var date = DateTimeExtensions.DaysToDate(day);
				return new[] { new DateTimeRange(date + start, date + end) };
			}
			if ((kind & TimeIntervalKind.WithNonWorkingTime) == 0 || dayInfo.WorkingTime == 0)
				return EmptyArray<DateTimeRange>.Instance;
			var dateTime = DateTimeExtensions.DaysToDate(day);
			return workingTimes[dayInfo.WorkingTime - 1].Timeline.Scan(new Range<TimeSpan>(start, end), TimeDirection.Forward)
				.Where(x => !x.Data)
				.Select(x => new DateTimeRange(dateTime + x.Range.Start, dateTime + x.Range.End));
		}
		/// <summary>
		/// Countable length of a whole day for kind: zero for an excluded non-workday, the
		/// schedule's total when off-hours are excluded, otherwise 24 hours.
		/// </summary>
		TimeSpan DayDuration(Day day, DurationKind kind) {
			if ((kind & DurationKind.WithHolidays) == 0 && !day.IsWorkday)
				return TimeSpan.Zero;
			if ((kind & DurationKind.WithNonWorkingTime) == 0 && day.WorkingTime != 0)
				return workingTimes[day.WorkingTime - 1].Duration;
			return TimeSpanExtensions.OneDay;
		}
		/// <summary>
		/// Slot 0 adds the schedule total of workdays, slot 1 a full day per workday, and slot 2
		/// the schedule total of every day; a day without a schedule counts 24 hours in both
		/// totals. The slots are read by (int)kind, so their order must match the DurationKind
		/// values. The array is stored before the loop, and a non-null array marks the block as
		/// done.
		/// </summary>
		void FillDays16Duration(Days16[] days16s, int days16, int baseDate) {
			if (days16s[days16].DurationByKind != null)
				return;
			baseDate += days16 * 16;
			var durationByKind = new TimeSpan[3];
			days16s[days16].DurationByKind = durationByKind;
			for (int day = 0; day < 16; day++) {
				var d = GetDay(Days16.GetDays(days16s, days16), day, baseDate);
				var duration = d.WorkingTime == 0 ? TimeSpanExtensions.OneDay : workingTimes[d.WorkingTime - 1].Duration;
				durationByKind[2] += duration;
				if (d.IsWorkday) {
					durationByKind[0] += duration;
					durationByKind[1] += TimeSpanExtensions.OneDay;
				}
			}
		}
		/// <summary>
		/// Resolves an absolute day number through the block tree, growing days256s when the day
		/// lies outside it.
		/// </summary>
		Day GetDay(int day) {
			int days256 = Math.DivRem(day, 256, out day);
			int days16 = Math.DivRem(day, 16, out day);
			var days256Index = InitDays256s(days256, days256 + 1);
			return GetDay(Days16.GetDays(Days256.GetDays16s(days256s, days256Index), days16), day, days256 * 256 + days16 * 16);
		}
		/// <summary>
		/// Computes and caches a day on first request. The day is a workday unless a matching rule
		/// says otherwise, and its schedule index is 0 unless a rule matches; with several matching
		/// rules the last one in the list wins. Example: a rule making weekends non-working
		/// followed by one making a given Saturday working leaves that Saturday a workday.
		/// </summary>
		Day GetDay(Day[] days, int day, int baseDate) {
			var result = days[day];
			if (result != null)
				return result;
			int date = baseDate + day;
			result = new Day(workdayRules.Aggregate(true, (isWorkday, rule) => rule.Recurrence.ContainsDay(date) ? rule.IsWorkday : isWorkday),
				workingTimeRules.Aggregate(0, (workingTimeIndex, rule) => rule.Recurrence.ContainsDay(date) ? rule.WorkingTimeIndex : workingTimeIndex));
			days[day] = result;
			return result;
		}
		/// <summary>
		/// start and end are absolute block numbers with end exclusive; they are turned into array
		/// indexes after the array grows. Filling a block resolves all 256 of its days.
		/// </summary>
		void FillDays256sDurations(int start, int end) {
			int count = end - start;
			start = InitDays256s(start, end);
			end = start + count;
			for (int i = start; i < end; i++) {
				if (days256s[i].DurationByKind == null) {
					var durationByKind = new TimeSpan[3];
					days256s[i].DurationByKind = durationByKind;
					var days16s = Days256.GetDays16s(days256s, i);
					int baseDate = (days256sBase + i) * 256;
					for (int j = 0; j < 16; j++) {
						FillDays16Duration(days16s, j, baseDate);
						var days16Info = days16s[j];
						for (int k = 0; k < 3; k++)
							durationByKind[k] += days16Info.DurationByKind[k];
					}
				}
			}
		}
		/// <summary>
		/// Ensures days256s covers blocks start to end (end exclusive) and returns the index of
		/// start. Growing at the front shifts the existing elements and lowers days256sBase; the
		/// copied elements keep their already allocated sub-blocks. Example: base 5 with length 2,
		/// asked for block 3, gives a length-4 array with base 3 and returns 0.
		/// </summary>
		int InitDays256s(int start, int end) {
			int count = end - start;
			if (days256s == null) {
				days256sBase = start;
				days256s = new Days256[count];
				return 0;
			}
			int result = start - days256sBase;
			int insertAtStart = Math.Max(0, -result);
			int insertAtEnd = Math.Max(0, end - days256sBase - days256s.Length);
			if (insertAtStart != 0 || insertAtEnd != 0) {
				var days256s = new Days256[this.days256s.Length + insertAtStart + insertAtEnd];
				this.days256s.CopyTo(days256s, insertAtStart);
				this.days256s = days256s;
				days256sBase -= insertAtStart;
				result += insertAtStart;
			}
			return result;
		}
		struct WorkdayRuleInfo {
			public RecurrenceBase Recurrence;
			public bool IsWorkday;
		}
		struct WorkingTimeRuleInfo {
			public RecurrenceBase Recurrence;
			public int WorkingTimeIndex;
		}
		/// <summary>
		/// Duration is the total working time of the timeline, cached so whole-day totals need no
		/// scan.
		/// </summary>
		struct WorkingTimeInfo {
			public DataLine<TimeSpan, bool> Timeline;
			public TimeSpan Duration;
		}
		/// <summary>
		/// One piece of a span split by Ranges, able to report its countable duration and its
		/// non-working intervals.
		/// </summary>
		abstract class Range {
			public abstract TimeSpan Duration(DurationKind kind, DurationCalculator calculator);
			public abstract IEnumerable<DateTimeRange> NonworkingTimeIntervals(TimeIntervalKind kind, DurationCalculator calculator);
		}
		sealed class DayPart : Range {
			public readonly Day DayInfo;
			public readonly int Day;
			public readonly TimeSpan Start, End;
			public DayPart(int day, Day dayInfo, TimeSpan start, TimeSpan end) {
				Day = day;
				DayInfo = dayInfo;
				Start = start;
				End = end;
			}
			/// <summary>
			/// When off-hours are excluded and a schedule applies, only working time between Start
			/// and End counts. Otherwise the whole part counts, or nothing for an excluded
			/// non-workday.
			/// </summary>
			public override TimeSpan Duration(DurationKind kind, DurationCalculator calculator) {
				if ((kind & DurationKind.WithHolidays) == 0 && !DayInfo.IsWorkday)
					return TimeSpan.Zero;
				if ((kind & DurationKind.WithNonWorkingTime) != 0 || DayInfo.WorkingTime == 0)
					return End - Start;
				return TimeLineCalculator.Duration(calculator.workingTimes[DayInfo.WorkingTime - 1].Timeline.Scan(new Range<TimeSpan>(Start, End), TimeDirection.Forward));
			}
			public override IEnumerable<DateTimeRange> NonworkingTimeIntervals(TimeIntervalKind kind, DurationCalculator calculator) {
				return calculator.DayNonworkingTimeIntervals(Day, DayInfo, kind, Start, End);
			}
		}
		struct Day_DayInfo {
			public readonly int Day;
			public readonly Day DayInfo;
			public Day_DayInfo(int day, Day dayInfo) {
				Day = day;
				DayInfo = dayInfo;
			}
		}
		/// <summary>
		/// Pieces made of whole days, whose non-working intervals are collected day by day over the
		/// full 24 hours.
		/// </summary>
		abstract class DaysRange : Range {
			public abstract IEnumerable<Day_DayInfo> EnumerateDays(DurationCalculator calculator);
			public sealed override IEnumerable<DateTimeRange> NonworkingTimeIntervals(TimeIntervalKind kind, DurationCalculator calculator) {
				return EnumerateDays(calculator).SelectMany(x => calculator.DayNonworkingTimeIntervals(x.Day, x.DayInfo, kind, TimeSpan.Zero, TimeSpanExtensions.OneDay));
			}
		}
		/// <summary>
		/// Whole 256-day blocks; Start and End are absolute block numbers, with End exclusive.
		/// </summary>
		sealed class Days256s : DaysRange {
			public readonly int Start, End;
			public Days256s(int start, int end) {
				Start = start;
				End = end;
			}
			public override TimeSpan Duration(DurationKind kind, DurationCalculator calculator) {
				var result = TimeSpan.Zero;
				calculator.FillDays256sDurations(Start, End);
				// The index is fetched after filling, when the array needs no more growth, so it
				// stays valid for the loop.
				int start = calculator.InitDays256s(Start, End);
				int end = start + (End - Start);
				for (int i = start; i < end; i++)
					result += calculator.days256s[i].DurationByKind[(int)kind];
				return result;
			}
			/// <summary>
			/// Each block becomes a Days16s over all 16 sub-blocks, with its first day taken from
			/// the absolute block number.
			/// </summary>
			public override IEnumerable<Day_DayInfo> EnumerateDays(DurationCalculator calculator) {
				int start = calculator.InitDays256s(Start, End);
				return Enumerable.Range(start, End - Start)
					.Select((x, i) => new Days16s(Days256.GetDays16s(calculator.days256s, x), 0, 16, (Start + i) * 256))
					.SelectMany(x => x.EnumerateDays(calculator));
			}
		}
		/// <summary>
		/// Whole 16-day blocks from Start to End (End exclusive) inside one 256-day block whose
		/// first day is BaseDate.
		/// </summary>
		sealed class Days16s : DaysRange {
			public readonly Days16[] Days256;
			public readonly int Start, End;
			public readonly int BaseDate;
			public Days16s(Days16[] days256, int start, int end, int baseDate) {
				this.Days256 = days256;
				Start = start;
				End = end;
				BaseDate = baseDate;
			}
			public override TimeSpan Duration(DurationKind kind, DurationCalculator calculator) {
				var result = TimeSpan.Zero;
				for (int i = Start; i < End; i++) {
					// Fills each sub-block's totals if needed before reading the slot for kind.
					calculator.FillDays16Duration(Days256, i, BaseDate);
					var days16Info = Days256[i];
					result += days16Info.DurationByKind[(int)kind];
				}
				return result;
			}
			public override IEnumerable<Day_DayInfo> EnumerateDays(DurationCalculator calculator) {
				for (int i = Start; i < End; i++) {
					var days = Days16.GetDays(Days256, i);
					for (int j = 0; j < 16; j++) {
						var day = calculator.GetDay(days, j, BaseDate + 16 * i);
						yield return new Day_DayInfo(BaseDate + 16 * i + j, day);
					}
				}
			}
		}
		/// <summary>
		/// Single days from Start to End (End exclusive) of one 16-day block whose first day is
		/// BaseDate; each day is resolved on demand.
		/// </summary>
		sealed class Days : DaysRange {
			public readonly Day[] Days16;
			public readonly int Start, End;
			public readonly int BaseDate;
			public Days(Day[] days16, int start, int end, int baseDate) {
				this.Days16 = days16;
				Start = start;
				End = end;
				BaseDate = baseDate;
			}
			public override TimeSpan Duration(DurationKind kind, DurationCalculator calculator) {
				var result = TimeSpan.Zero;
				for (int i = Start; i < End; i++) {
					var day = calculator.GetDay(Days16, i, BaseDate);
					result += calculator.DayDuration(day, kind);
				}
				return result;
			}
			public override IEnumerable<Day_DayInfo> EnumerateDays(DurationCalculator calculator) {
				for (int i = Start; i < End; i++) {
					var day = calculator.GetDay(Days16, i, BaseDate);
					yield return new Day_DayInfo(BaseDate + i, day);
				}
			}
		}
	}
}
