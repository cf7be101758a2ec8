/*
 * Decides which whole days, as integer day numbers from DaysFloor, a Gantt recurrence covers.
 * SpecificDays mirrors an explicit, possibly observable, date collection in a HashMultiset.
 * Recurrence stores Start, Until, Count and Interval as dependency properties, and their change
 * callbacks cache derived Actual* fields that subclasses read. ContainsDay and EnumerateDays first
 * clamp to the half-open range from ActualStart to ActualUntil, then defer to each subclass's core
 * methods. Markup extensions create a concrete Recurrence and copy Start, Until and Interval onto
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;using System.Diagnostics;
namespace DevExpress.Xpf.Gantt {
	public sealed class SpecificDays : RecurrenceBase {
		public static readonly DependencyProperty DaysProperty;
		static SpecificDays() {
			DependencyPropertyRegistrator<SpecificDays>.New()
			.Register(nameof(Days), out DaysProperty, default(IEnumerable<DateTime>), (d, o, n) => d.OnDaysChanged(o, n))
			.Attributes(Attributes.DXDescription, Attributes.TypeConverter(typeof(DateTimeList.DateTimeListTypeConverter)))
			;
		}
		[DXDescription("DevExpress.Xpf.Gantt.SpecificDays,Days")]
		[TypeConverter(typeof(DateTimeList.DateTimeListTypeConverter))]
		public IEnumerable<DateTime> Days {
			get { return (IEnumerable<DateTime>)GetValue(DaysProperty); }
			set { SetValue(DaysProperty, value); }
		}
		protected override Freezable CreateInstanceCore() {
			return new SpecificDays();
		}
		/// <summary>
		/// The handler is detached from the old collection so its later edits stop touching days,
		/// attached to the new one, and then a synthetic Reset rebuilds days from the new value.
		/// </summary>
		void OnDaysChanged(IEnumerable<DateTime> oldValue, IEnumerable<DateTime> newValue) {
			(oldValue as INotifyCollectionChanged).Do(x => x.CollectionChanged -= OnDaysCollectionChanged);
			(newValue as INotifyCollectionChanged).Do(x => x.CollectionChanged += OnDaysCollectionChanged);
			OnDaysCollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
		void OnDaysCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// WritePreamble checks that this Freezable may be written, and WritePostscript raises
			// its change notification, so every edit of days is bracketed by them.
			WritePreamble();
			switch(e.Action) {
				// Reset rebuilds from the whole current Days, treating null as empty; each date is
				// reduced by DaysFloor, so two times on one day give the same day number.
				case NotifyCollectionChangedAction.Reset: days = new HashMultiset<int>(((IEnumerable<DateTime>)Days ?? EmptyArray<DateTime>.Instance).Select(x => x.DaysFloor())); break;
				case NotifyCollectionChangedAction.Add: foreach(var date in e.NewItems.Cast<DateTime>().Select(x => x.DaysFloor())) { days.Add(date); } break;
				case NotifyCollectionChangedAction.Remove: foreach(var date in e.OldItems.Cast<DateTime>().Select(x => x.DaysFloor())) { days.Remove(date); } break;
				// Old items are removed before new ones are added, so replacing a date with one on
				// the same day leaves that day present.
				case NotifyCollectionChangedAction.Replace: foreach(var date in e.OldItems.Cast<DateTime>().Select(x => x.DaysFloor())) { days.Remove(date); } foreach(var date in e.NewItems.Cast<DateTime>().Select(x => x.DaysFloor())) { days.Add(date); } break;
				default: break;
			}
			WritePostscript();
		}
		/// <summary>
		/// Backing store read by ContainsDay and EnumerateDays; it is kept in step with Days only
		/// through OnDaysCollectionChanged.
		/// </summary>
		HashMultiset<int> days = new HashMultiset<int>();
		internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength) {
			return EmptyArray<int>.Instance;
		}
		internal override bool ContainsDay(int day) {
			return days.Contains(day);
		}
		internal override IEnumerable<int> EnumerateDays(Range<int> visibleRange) {
			// Half-open filter: Start is included and End is excluded.
			return days.Where(x => x >= visibleRange.Start && x < visibleRange.End);
		}
		internal override TimeSpan MinVisibleScale() {
			return TimeSpan.FromTicks(1);
		}
	}
	public abstract class Recurrence : RecurrenceBase {
		public static readonly DependencyProperty StartProperty;
		public static readonly DependencyProperty UntilProperty;
		public static readonly DependencyProperty CountProperty;
		public static readonly DependencyProperty IntervalProperty;
		/// <summary>
		/// Cached values filled by the Start callback; the initializers here apply until Start is
		/// first set.
		/// </summary>
		internal int ActualStart = 0;
		internal int ActualStartMonthFirstDay = 0;
		internal int ActualStartDayOfWeekIndex = 0;
		internal int ActualStartDayOfYear = 1;
		internal int ActualStartDayOfMonth = 1;
		internal int ActualStartMonth = 1;
		internal int ActualStartMonthLastDay = 30;
		internal int ActualStartYear = 1;
		internal int ActualStartTotalMonth = 1;
		/// <summary>
		/// Exclusive bound, one day past the day of Until, so the Until day itself is included.
		/// </summary>
		internal int ActualUntil = DateTime.MaxValue.DaysFloor() + 1;
		/// <summary>
		/// Zero means no occurrence limit.
		/// </summary>
		internal int ActualCount = 0;
		/// <summary>
		/// Interval expressed in the subclass's own unit: Interval times
		/// IntervalUnitPerActualIntervalUnit.
		/// </summary>
		internal int ActualInterval = 0;
		static Recurrence() {
			DependencyPropertyRegistrator<Recurrence>.New()
			.Register(nameof(Start), out StartProperty, DateTime.MinValue, (d, _, v) => {
				d.ActualStart = v.DaysFloor();
				d.ActualStartDayOfYear = v.DayOfYear;
				d.ActualStartDayOfWeekIndex = v.DayOfWeek.Index();
				d.ActualStartDayOfMonth = v.Day;
				d.ActualStartMonth = v.Month;
				d.ActualStartYear = v.Year;
				d.ActualStartTotalMonth = DateTimeExtensions.YearMonthToTotalMonth(d.ActualStartYear, d.ActualStartMonth);
				// For a 29-day month, the last day is the first day plus 28.
				d.ActualStartMonthFirstDay = new DateTime(d.ActualStartYear, d.ActualStartMonth, 1).DaysFloor();
				d.ActualStartMonthLastDay = d.ActualStartMonthFirstDay + DateTime.DaysInMonth(d.ActualStartYear, d.ActualStartMonth) - 1;
				// Runs after all cached start fields are set, because subclasses derive their
				// coerced start from them.
				d.UpdateCoercedActualStart();
			})
			.Attributes(Attributes.DXDescription)
			.Register(nameof(Until), out UntilProperty, DateTime.MaxValue.Date, (d, _, v) => d.ActualUntil = v.DaysFloor() + 1)
			.Attributes(Attributes.DXDescription)
			.Register(nameof(Count), out CountProperty, 0, (d, _, v) => d.ActualCount = v <= 0 ? 0 : v)
			.Attributes(Attributes.DXDescription)
			.Register(nameof(Interval), out IntervalProperty, 1, (d, _, v) => d.ActualInterval = (v <= 1 ? 1 : v) * d.IntervalUnitPerActualIntervalUnit())
			.Attributes(Attributes.DXDescription)
			;
		}
		[DXDescription("DevExpress.Xpf.Gantt.Recurrence,Start")]
		public DateTime Start {
			get { return (DateTime)GetValue(StartProperty); }
			set { SetValue(StartProperty, value); }
		}
		[DXDescription("DevExpress.Xpf.Gantt.Recurrence,Until")]
		public DateTime Until {
			get { return (DateTime)GetValue(UntilProperty); }
			set { SetValue(UntilProperty, value); }
		}
		[DXDescription("DevExpress.Xpf.Gantt.Recurrence,Count")]
		public int Count {
			get { return (int)GetValue(CountProperty); }
			set { SetValue(CountProperty, value); }
		}
		[DXDescription("DevExpress.Xpf.Gantt.Recurrence,Interval")]
		public int Interval {
			get { return (int)GetValue(IntervalProperty); }
			set { SetValue(IntervalProperty, value); }
		}
		public Recurrence() {
			UpdateCoercedActualStart();
			// The Interval callback does not run for the default value, so ActualInterval is
			// seeded here for an Interval of 1.
			ActualInterval = IntervalUnitPerActualIntervalUnit();
		}
		internal sealed override bool ContainsDay(int day) {
			return day >= ActualStart && day < ActualUntil && ContainsDayCore(day);
		}
		internal bool MatchIntervalAndCount(int actualIntervalUnitsCount) {
			// The argument counts interval units since the start. With ActualInterval 2 and
			// ActualCount 3, units 0, 2 and 4 match, but 6 fails because 6 / 2 = 3 is not below 3.
			return actualIntervalUnitsCount % ActualInterval == 0 && (ActualCount == 0 || actualIntervalUnitsCount / ActualInterval < ActualCount);
		}
		internal sealed override IEnumerable<int> EnumerateDays(Range<int> visibleRange) {
			// The visible range is intersected with the active range; an empty intersection
			// returns nothing, and a non-empty one is filtered again in case the core yields days
			// outside it.
			var coercedRange = Range.Create(Math.Max(ActualStart, visibleRange.Start), Math.Min(ActualUntil, visibleRange.End));
			return coercedRange.End <= coercedRange.Start ? EmptyArray<int>.Instance : EnumerateDaysCore(coercedRange).Where(day => coercedRange.Start <= day && day < coercedRange.End);
		}
		internal abstract int IntervalUnitPerActualIntervalUnit();
		internal abstract void UpdateCoercedActualStart();
		internal abstract bool ContainsDayCore(int day);
		internal abstract IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange);
	}
	public abstract class RecurrenceExtension : DevExpress.Xpf.DXBinding.DXMarkupExtensionBase {
		internal abstract Recurrence ProvideValueOverride();
		public DateTime Start { get; set; }
		public DateTime Until { get; set; } = DateTime.MaxValue.Date;
		public int Interval { get; set; }
		/// <summary>
		/// Properties are copied after creation; an unset Interval of 0 is raised to 1 by the
		/// Interval callback.
		/// </summary>
		protected sealed override object ProvideValueCore() {
			var result = ProvideValueOverride();
			result.Start = Start;
			result.Until = Until;
			result.Interval = Interval;
			return result;
		}
	}
	[MarkupExtensionReturnType(typeof(Daily))]
	public sealed class DailyExtension : RecurrenceExtension {
		internal override Recurrence ProvideValueOverride() {
			return new Daily();
		}
	}
	public abstract class DayBasedRecurrence : Recurrence { }
	public sealed class Daily : DayBasedRecurrence {
		protected override Freezable CreateInstanceCore() {
			return new Daily();
		}
		internal override IEnumerable<int> DaysInPeriodHeuristic(int periodLength) {
			// Yields offsets within one period that share the start's remainder modulo the
			// interval. With start 10, interval 3 and period 7, it yields 1 and 4, and nothing if
			// the interval exceeds the period.
			if(ActualInterval > periodLength) yield break;
			for(var day = ActualStart % ActualInterval; day < periodLength; day = day + ActualInterval) {
				yield return day;
			}
		}
		internal override int IntervalUnitPerActualIntervalUnit() {
			return 1;
		}
		internal override void UpdateCoercedActualStart() { }
		internal override bool ContainsDayCore(int day) {
			return MatchIntervalAndCount(day - ActualStart);
		}
		internal override IEnumerable<int> EnumerateDaysCore(Range<int> visibleRange) {
			// Index of the first occurrence at or after the range start, using ceiling division.
			// With ActualStart 100, interval 3 and range 105 to 120, (5 + 2) / 3 = 2, which is day
			// 106.
			int minObjectCount = (Math.Max(visibleRange.Start, ActualStart) - ActualStart + ActualInterval - 1) / ActualInterval;
			// The first visible occurrence already lies past the Count limit.
			if(ActualCount != 0 && minObjectCount >= ActualCount) yield break;
			// One past the index of the last occurrence before End; in the example, (119 - 100) /
			// 3 + 1 = 7, giving days 106, 109, 112, 115 and 118.
			int maxObjectCount = (visibleRange.End - 1 - ActualStart) / ActualInterval + 1;
			// A Count of 5 would lower the bound to 5, leaving 106, 109 and 112.
			if(ActualCount != 0) maxObjectCount = Math.Min(maxObjectCount, ActualCount);
			var startObject = ActualStart + minObjectCount * ActualInterval;
			var endObject = ActualStart + maxObjectCount * ActualInterval;
			for(var day = startObject; day < endObject; day = day + ActualInterval) {
				yield return day;
			}
		}
		internal override TimeSpan MinVisibleScale() {
			return TimeSpan.FromHours(8);
		}
	}
	[MarkupExtensionReturnType(typeof(Weekly))]
	public sealed class WeeklyExtension : RecurrenceExtension {
		/// <summary>
		/// Passed to the created Weekly.
		/// </summary>
		public DaysOfWeek DayOfWeek { get; set; }
		internal override Recurrence ProvideValueOverride() {
			return new Weekly() { DayOfWeek = DayOfWeek };
		}
	}
}
