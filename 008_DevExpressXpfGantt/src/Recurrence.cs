/*
 * Defines recurrence rules for the Gantt control (weekly, monthly on a day number, monthly on the
 * nth weekday) and XAML markup extensions that build them. Each rule copies its
 * dependency-property values into cached Actual fields through change callbacks, coercing them on
 * the way. It then answers two queries over integer day numbers: ContainsDayCore tests one day,
 * and EnumerateDaysCore yields occurrences inside a half-open range. Both count whole periods from
 * a starting period and pass that count to MatchIntervalAndCount or cap it by ActualCount, so the
 * interval and count rules stay alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gantt.Native;
namespace DevExpress.Xpf.Gantt {
    public sealed class Weekly : DayBasedRecurrence {
        static Weekly() {
            // The change callback keeps ActualDayOfWeek equal to the property, so the recurrence
            // logic reads a plain field. The default value selects no days, and then
            // ContainsDayCore returns false for every day.
            DependencyPropertyRegistrator<Weekly>.New().Register<DaysOfWeek>("DayOfWeek", out DayOfWeekProperty, default, (d, _, v) => d.ActualDayOfWeek = v)
                .Attributes(Native.Attributes.DXDescription);
        }
        /// <summary>
        /// Freezable cloning needs a fresh instance of the concrete type.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new Weekly();
        internal override int IntervalUnitPerActualIntervalUnit() => 7;
        internal override void UpdateCoercedActualStart() { }
        /// <summary>
        /// Yields day offsets within a period of periodLength days, starting each weekday's index
        /// modulo ActualInterval and stepping by ActualInterval. For example, periodLength 14,
        /// ActualInterval 7 and weekday index 2 give 2 and 9.
        /// </summary>
        internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength) {
            if (ActualInterval > periodLength) yield break;
            foreach(int dayOfWeekIndex in DayOfWeek.Indexes()) {
                int d = dayOfWeekIndex % ActualInterval;
                while(d < periodLength) {
                    yield return d;
                    d += ActualInterval;
                }
            }
        }
        internal override bool ContainsDayCore(int day) {
            int dayOfWeekIndex = day % 7;
            // Relies on day % 7 being the weekday index of a day number, the same indexing that
            // IndexToDaysOfWeek maps to a flag.
            if((ActualDayOfWeek & dayOfWeekIndex.IndexToDaysOfWeek()) == default) return false;
            // First day on or after ActualStart with this weekday. For example, a start weekday
            // index of 1 and a tested index of 4 give ActualStart + 3; MatchIntervalAndCount then
            // judges the distance from it.
            int start = ActualStart + MathHelper.Mod(dayOfWeekIndex - ActualStartDayOfWeekIndex, 7);
            return MatchIntervalAndCount(day - start);
        }
        internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange) {
            // Occurrences come out grouped by weekday, not in date order.
            foreach (int dayOfWeekIndex in ActualDayOfWeek.Indexes()) {
                int start = ActualStart + MathHelper.Mod(dayOfWeekIndex - ActualStartDayOfWeekIndex, 7);
                // Ceiling division gives the first occurrence at or after the range start. With
                // start 10, ActualInterval 7 and range [20, 40): (20 - 10 + 6) / 7 = 2, so the
                // first day is 24.
                int startInterval = (Math.Max(visibleRange.Start, start) - start + (ActualInterval - 1)) / ActualInterval;
                if(ActualCount != default && startInterval >= ActualCount) continue;
                // Counts the occurrences up to End - 1. In the same example, (39 - 10) / 7 + 1 =
                // 5, so end is 45 and the loop yields 24, 31 and 38.
                int endInterval = (visibleRange.End - 1 - start) / ActualInterval + 1;
                if(ActualCount != default) endInterval = Math.Min(endInterval, ActualCount);
                int end = start + endInterval * ActualInterval;
                for (int day = start + startInterval * ActualInterval; day < end; day += ActualInterval) yield return day;
            }
        }
        /// <summary>
        /// Three hours per day of a week, so 21 hours.
        /// </summary>
        internal override TimeSpan MinVisibleScale() => TimeSpan.FromHours(3).MultiplyExact(7);
        public static readonly DependencyProperty DayOfWeekProperty;
        [DXDescription("DevExpress.Xpf.Gantt.Weekly,DayOfWeek")]
        public DaysOfWeek DayOfWeek { get => (DaysOfWeek)GetValue(DayOfWeekProperty); set => SetValue(DayOfWeekProperty, value); }
        internal DaysOfWeek ActualDayOfWeek;
    }
}
namespace DevExpress.Xpf.Gantt {
    [MarkupExtensionReturnType(typeof(Monthly))]
    public sealed class MonthlyExtension : RecurrenceExtension {
        public int Day { get; set; } = 1;
        /// <summary>
        /// Only Day is forwarded; the created Monthly keeps default values for everything else.
        /// </summary>
        internal override Recurrence ProvideValueOverride() => new Monthly { Day = Day };
    }
    public sealed class Monthly : Recurrence {
        static Monthly() {
            DependencyPropertyRegistrator<Monthly>.New().Register<int>("Day", out DayProperty, 1, (d, _, v) => {
                // Maps Day to ActualDayOfMonth. Values 1 to 30 stay as they are. Day 0 and values
                // below -30 become 1. Values above 30 become 0. Day -1 becomes 0 and -30 becomes
                // -29. A result of 0 or less means "that many days before the month's last day",
                // so Day = -1 and Day = 31 both mean the last day.
                d.ActualDayOfMonth = v < -30 ? 1 : v < 0 ? v + 1 : v < 1 ? 1 : v > 30 ? 0 : v;
                d.UpdateCoercedActualStart();
            }).Attributes(Native.Attributes.DXDescription);
        }
        internal override void UpdateCoercedActualStart() {
            int monthDays = DateTime.DaysInMonth(ActualStartYear, ActualStartMonth);
            // Resolves the rule for the start month: non-positive values count back from the
            // month's length (at least day 1), and positive values are clamped to it, so 30 in a
            // 28-day month gives 28.
            int actualDayOfMonth = ActualDayOfMonth <= 0 ? Math.Max(1, monthDays + ActualDayOfMonth) : Math.Min(monthDays, ActualDayOfMonth);
            // If the start date already falls past this month's occurrence, counting begins with
            // the next month.
            CoercedActualStartTotalMonth = ActualStartDayOfMonth > actualDayOfMonth ? ActualStartTotalMonth + 1 : ActualStartTotalMonth;
        }
        protected override Freezable CreateInstanceCore() => new Monthly();
        internal override int IntervalUnitPerActualIntervalUnit() => 1;
        internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength) => EmptyArray<int>.Instance;
        internal override bool ContainsDayCore(int day) {
            day.DaysToYearMonthDay(out int year, out int month, out int dayOfMonth);
            int monthDays = DateTime.DaysInMonth(year, month);
            // Same resolution as UpdateCoercedActualStart, but for the month that contains the
            // tested day.
            int actualDayOfMonth = ActualDayOfMonth <= 0 ? Math.Max(1, monthDays + ActualDayOfMonth) : Math.Min(monthDays, ActualDayOfMonth);
            // The month offset from the coerced first month goes to MatchIntervalAndCount.
            return dayOfMonth == actualDayOfMonth && MatchIntervalAndCount(year.YearMonthToTotalMonth(month) - CoercedActualStartTotalMonth);
        }
        internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange) {
            visibleRange.Start.DaysToTotalMonthDay(out int startTotalMonth, out _);
            (visibleRange.End - 1).DaysToTotalMonthDay(out int endTotalMonth, out _);
            // Same ceiling and floor interval arithmetic as Weekly, applied to total month indices
            // instead of day numbers.
            int startInterval = (Math.Max(startTotalMonth, CoercedActualStartTotalMonth) - CoercedActualStartTotalMonth + (ActualInterval - 1)) / ActualInterval;
            if(ActualCount != default && startInterval >= ActualCount) yield break;
            int endInterval = (endTotalMonth - CoercedActualStartTotalMonth) / ActualInterval + 1;
            if (ActualCount != default)
                endInterval = Math.Min(endInterval, ActualCount);
            int start = CoercedActualStartTotalMonth + startInterval * ActualInterval;
            int end = CoercedActualStartTotalMonth + endInterval * ActualInterval;
            for (int a = start; a < end; a += ActualInterval) {
                a.TotalMonthToYearMonth(out int year, out int month);
                int monthDays = DateTime.DaysInMonth(year, month);
                int actualDayOfMonth = ActualDayOfMonth <= 0 ? Math.Max(1, monthDays + ActualDayOfMonth) : Math.Min(monthDays, ActualDayOfMonth);
                // Each chosen month contributes one date: its resolved day of month, converted
                // back to a day number.
                yield return new DateTime(year, month, actualDayOfMonth).DaysFloor();
            }
        }
        /// <summary>
        /// One occurrence per month; the scale is ten days.
        /// </summary>
        internal override TimeSpan MinVisibleScale() => TimeSpan.FromDays(10);
        public static readonly DependencyProperty DayProperty;
        [DXDescription("DevExpress.Xpf.Gantt.Monthly,Day")]
        public int Day { get => (int)GetValue(DayProperty); set => SetValue(DayProperty, value); }
        internal int ActualDayOfMonth = 1;
        internal int CoercedActualStartTotalMonth;
    }
    public abstract class RecurrenceByDayOfWeekExtension : RecurrenceExtension {
        public DaysOfWeek DayOfWeek { get; set; }
        public int Week { get; set; } = 1;
        /// <summary>
        /// Subclasses only create the instance; DayOfWeek and Week are copied here so every
        /// subclass gets them.
        /// </summary>
        internal sealed override Recurrence ProvideValueOverride() {
            var r = ProvideValueOverrideCore();
            r.DayOfWeek = DayOfWeek;
            r.Week = Week;
            return r;
        }
        internal abstract RecurrenceByDayOfWeek ProvideValueOverrideCore();
    }
    public abstract class RecurrenceByDayOfWeek : Recurrence {
        static RecurrenceByDayOfWeek() {
            DependencyPropertyRegistrator<RecurrenceByDayOfWeek>.New()
                .Register<DaysOfWeek>("DayOfWeek", out DayOfWeekProperty, default, (d, _, v) => d.ActualDayOfWeek = v)
                .Attributes(Native.Attributes.DXDescription)
                .Register<int>("Week", out WeekProperty, 1, (d, _, v) => {
                    // Maps Week the same way Monthly maps Day, with a range of 4. Values 1 to 4
                    // stay. 0 and values below -4 become 1. Values above 4 and -1 become 0,
                    // meaning the last week. -2 to -4 count further back.
                    d.ActualWeek = v < -4 ? 1 : v < 0 ? v + 1 : v < 1 ? 1 : v > 4 ? 0 : v;
                    d.UpdateCoercedActualStart();
                })
                .Attributes(Native.Attributes.DXDescription);
        }
        /// <summary>
        /// Day number where the chosen week begins in the start month. Backward weeks start 7 *
        /// ActualWeek days from the month's last day; forward weeks start 7 * (ActualWeek - 1) days
        /// after its first day.
        /// </summary>
        internal override void UpdateCoercedActualStart() => CoercedActualStartBase = ActualWeek <= 0 ?
            ActualStartMonthLastDay + 7 * ActualWeek : ActualStartMonthFirstDay + 7 * (ActualWeek - 1);
        internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength) => EmptyArray<int>.Instance;
        /// <summary>
        /// Finds this weekday's occurrence in the start month and reports whether ActualStart is
        /// already past it. For example, if the first day has weekday index 3 and the target has
        /// index 5, week 2 gives first day + 9; a start on first day + 10 skips the month.
        /// </summary>
        internal bool SkipStartMonth(int dayOfWeekIndex) {
            int actualDayOfMonth = ActualWeek <= 0 ? CoercedActualStartBase - MathHelper.Mod(ActualStartMonthLastDay - dayOfWeekIndex, 7) :
                CoercedActualStartBase + MathHelper.Mod(dayOfWeekIndex - ActualStartMonthFirstDay, 7);
            return ActualStart > actualDayOfMonth;
        }
        public static readonly DependencyProperty DayOfWeekProperty;
        [DXDescription("DevExpress.Xpf.Gantt.RecurrenceByDayOfWeek,DayOfWeek")]
        public DaysOfWeek DayOfWeek { get => (DaysOfWeek)GetValue(DayOfWeekProperty); set => SetValue(DayOfWeekProperty, value); }
        internal DaysOfWeek ActualDayOfWeek;
        public static readonly DependencyProperty WeekProperty;
        [DXDescription("DevExpress.Xpf.Gantt.RecurrenceByDayOfWeek,Week")]
        public int Week { get => (int)GetValue(WeekProperty); set => SetValue(WeekProperty, value); }
        internal int ActualWeek = 1;
        internal int CoercedActualStartBase;
    }
    [MarkupExtensionReturnType(typeof(MonthlyByDayOfWeek))]
    public sealed class MonthlyByDayOfWeekExtension : RecurrenceByDayOfWeekExtension {
        internal override RecurrenceByDayOfWeek ProvideValueOverrideCore() => new MonthlyByDayOfWeek();
    }
    public sealed class MonthlyByDayOfWeek : RecurrenceByDayOfWeek {
        protected override Freezable CreateInstanceCore() => new MonthlyByDayOfWeek();
        internal override int IntervalUnitPerActualIntervalUnit() => 1;
        internal override bool ContainsDayCore(int day) {
            day.DaysToYearMonthDay(out int year, out int month, out int dayOfMonth);
            // Checks the week before the weekday. Forward weeks use (dayOfMonth + 6) / 7, so days
            // 8 to 14 are week 2. Backward weeks use the days remaining to month end, so week 0
            // covers the last seven days.
            if (ActualWeek <= 0 ? (DateTime.DaysInMonth(year, month) - dayOfMonth) / 7 != -ActualWeek : (dayOfMonth + 6) / 7 != ActualWeek)
                return false;
            int dayOfWeekIndex = day % 7;
            if((ActualDayOfWeek & dayOfWeekIndex.IndexToDaysOfWeek()) == default) return false;
            // Each weekday can begin counting in a different month, because SkipStartMonth depends
            // on where that weekday falls.
            int actualStartTotalMonth = SkipStartMonth(dayOfWeekIndex) ? ActualStartTotalMonth + 1 : ActualStartTotalMonth;
            return MatchIntervalAndCount(year.YearMonthToTotalMonth(month) - actualStartTotalMonth);
        }
        internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange) {
            visibleRange.Start.DaysToTotalMonthDay(out int startTotalMonth, out _);
            (visibleRange.End - 1).DaysToTotalMonthDay(out int endTotalMonth, out _);
            foreach(int dayOfWeekIndex in ActualDayOfWeek.Indexes()) {
                int actualStartTotalMonth = SkipStartMonth(dayOfWeekIndex) ? ActualStartTotalMonth + 1 : ActualStartTotalMonth;
                int startInterval = (Math.Max(startTotalMonth, actualStartTotalMonth) - actualStartTotalMonth + (ActualInterval - 1)) / ActualInterval;
                if(ActualCount != default && startInterval >= ActualCount) continue;
                int endInterval = (endTotalMonth - actualStartTotalMonth) / ActualInterval + 1;
                if(ActualCount != default) endInterval = Math.Min(endInterval, ActualCount);
                int start = actualStartTotalMonth + startInterval * ActualInterval;
                int end = actualStartTotalMonth + endInterval * ActualInterval;
                for (int a = start; a < end; a += ActualInterval) {
                    a.TotalMonthToYearMonth(out int year, out int month);
                    if (ActualWeek <= 0) {
                        int monthDays = DateTime.DaysInMonth(year, month);
                        // Backward case: steps back from the anchor day to the nearest earlier
                        // target weekday, using the month's last-day weekday.
                        int actualDayOfMonth = monthDays + 7 * ActualWeek;
                        int dayOfWeekIndex2 = new DateTime(year, month, monthDays).DayOfWeek.Index();
                        int day = actualDayOfMonth - MathHelper.Mod(dayOfWeekIndex2 - dayOfWeekIndex, 7);
                        // Guard that keeps the computed day inside the month before a DateTime is
                        // built.
                        if (day <= 0)
                            continue;
                        yield return new DateTime(year, month, day).DaysFloor();
                    } else {
                        int actualDayOfMonth = 1 + 7 * (ActualWeek - 1);
                        int dayOfWeekIndex1 = new DateTime(year, month, 1).DayOfWeek.Index();
                        // Forward case: moves from the first day of the chosen week ahead to the
                        // target weekday. Days past the month's length are skipped below.
                        int actualDayOfWeekIndex = actualDayOfMonth + MathHelper.Mod(dayOfWeekIndex - dayOfWeekIndex1, 7);
                        if (actualDayOfWeekIndex > DateTime.DaysInMonth(year, month))
                            continue;
                        yield return new DateTime(year, month, actualDayOfWeekIndex).DaysFloor();
                    }
                }
            }
        }
        /// <summary>
        /// At most one occurrence per selected weekday in each month; the scale is 90 days.
        /// </summary>
        internal override TimeSpan MinVisibleScale() => TimeSpan.FromDays(90);
    }
    [MarkupExtensionReturnType(typeof(YearlyByDayOfWeek))]
    public sealed class YearlyByDayOfWeekExtension : RecurrenceByDayOfWeekExtension {
        public int Month { get; set; } = 1;
        /// <summary>
        /// Only Month is set here; DayOfWeek and Week are applied by the base ProvideValueOverride.
        /// </summary>
        internal override RecurrenceByDayOfWeek ProvideValueOverrideCore() => new YearlyByDayOfWeek { Month = Month };
    }
}
