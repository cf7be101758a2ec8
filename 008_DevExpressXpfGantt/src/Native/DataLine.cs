/*
 * Stores a value for every point of an ordered key space as a sorted list of breakpoints called
 * hangers: each hanger's data holds from its start up to the next hanger's start, and the default
 * holds before the first one. Set and Change edit a span by first pinning its end and then its
 * start, so values outside the span keep their old data. Scan walks the breakpoints over a span in
 * either direction and yields one segment per constant run. The extension class adds a lazy
 * projection and Flatten, which merges several lines into one new DataLine through repeated Change
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Gantt.Native {
	/// <summary>
	/// An in-memory data structure for storing ranges with mapped data values.
	/// Data are spread over the ranges without holes.
	/// Acts as a very limited replacement for <see cref="SortedDictionary"></see>.
	/// </summary>
	internal sealed class DataLine<TRange, TData> : IDataLine<TRange, TData> where TRange : struct {
		/// <summary>
		/// Value for points before the first hanger, and the only value while the list is empty.
		/// </summary>
		readonly TData defaultValue;
		readonly IComparer<TRange> comparer;
		readonly HangerStartComparer hangerStartComparer;
		/// <summary>
		/// Kept sorted by Start with no duplicate starts, because every insert uses the index that
		/// BinarySearch returns.
		/// </summary>
		readonly List<Hanger> hangers;
		public DataLine(TData defaultValue, IComparer<TRange>? comparer = null, int capacity = 4) {
			// Room for two hangers per span, since each Set or Change adds at most two.
			this.hangers = new List<Hanger>(2 * capacity);
			this.defaultValue = defaultValue;
			this.comparer = comparer ?? Comparer<TRange>.Default;
			this.hangerStartComparer = new(this.comparer);
		}
		public DataLine(SortedDictionary<TRange, TData> dictionary)
			: this(dictionary.First().Value, dictionary.Comparer, dictionary.Count) {
			TRange start = dictionary.First().Key;
			foreach (KeyValuePair<TRange, TData> pair in dictionary.Skip(1))
			{
				// Each pair's value is set over the span from the preceding key up to that pair's
				// key.
				Set(new(start, pair.Key), pair.Value);
				start = pair.Key;
			}
		}
		/// <summary>
		/// Converts the hanger count back to spans, two hangers per span: 5 hangers give (5+1)/2 =
		/// 3.
		/// </summary>
		public int Capacity => (this.hangers.Count + 1) / 2;
		public override string ToString() {
			// The delegate formats the elements of nested enumerables through toString.Value, so
			// collections inside collections print recursively.
			Func<object?, string> dataToString = LinqExtensions.WithReturnValue<Func<object?, string>>((Lazy<Func<object?, string>> toString) => {
				return delegate (object? data)
				{
					if (data == null)
					{
						return "NULL";
					}
					if (data is IEnumerable enumerable)
					{
						return "{ " + string.Join(", ", enumerable.Cast<object>().Select(toString.Value)) + " }";
					}
					return data.ToString()!;
				};
			});
			return string.Join(", ", from x in this.hangers
									 select x.Start.ToString() + ": " + dataToString(x.Data));
		}
		public void Set(Range<TRange> range, TData data) {
			// Empty or reversed spans change nothing.
			if (this.comparer.Compare(range.End, range.Start) <= 0) {
				return;
			}
			// The end is pinned first and keeps the value that held there before, so points from
			// range.End onward are not affected. Example: an empty line with default D and
			// Set([10,20), A) inserts 20:D here, then 10:A below, giving [10:A, 20:D].
			Hanger h1 = new Hanger { Start = range.End };
			int index = this.hangers.BinarySearch(h1, this.hangerStartComparer);
			if (index < 0) {
				index = ~index;
				if (index == 0)
					h1.Data = this.defaultValue;
				else
					h1.Data = this.hangers[index - 1].Data;
				this.hangers.Insert(index, h1);
			}
			Hanger h2 = new Hanger { Start = range.Start, Data = data };
			int first = this.hangers.BinarySearch(h2, this.hangerStartComparer);
			if (first >= 0) {
				this.hangers[first] = h2;
			}
			else {
				first = ~first;
				this.hangers.Insert(first, h2);
				// Inserting at or before the end hanger shifts it one place to the right.
				++index;
			}
			// Drops the hangers strictly between the new start and the end, whose values the span
			// has just overwritten.
			this.hangers.RemoveRange(first + 1, index - first - 1);
		}
		public void Change(Range<TRange> range, Func<TData, TData> data) {
			if (this.comparer.Compare(range.End, range.Start) <= 0) {
				return;
			}
			Hanger h1 = new Hanger { Start = range.End };
			int index = this.hangers.BinarySearch(h1, this.hangerStartComparer);
			if (index < 0) {
				index = ~index;
				if (index == 0)
					h1.Data = this.defaultValue;
				else
					h1.Data = this.hangers[index - 1].Data;
				this.hangers.Insert(index, h1);
			}
			// Unlike Set, the new start hanger first copies the value that held there, so the
			// function sees each old value in place.
			Hanger h2 = new Hanger { Start = range.Start };
			int first = this.hangers.BinarySearch(h2, this.hangerStartComparer);
			if (first < 0) {
				first = ~first;
				if (first == 0)
					h2.Data = this.defaultValue;
				else
					h2.Data = this.hangers[first - 1].Data;
				this.hangers.Insert(first, h2);
				++index;
			}
			// Applies the function once for each constant run inside the span, from the start
			// hanger up to but not including the end hanger.
			for (int i = first; i < index; ++i) {
				Hanger current = this.hangers[i];
				this.hangers[i] = new Hanger { Start = current.Start, Data = data(current.Data) };
			}
		}
		public IEnumerable<DataLineSegment<TRange, TData>> Scan(out Range<TRange>? range, out TData defaultValue,
			TimeDirection direction = TimeDirection.Forward) {
			defaultValue = this.defaultValue;
			if (this.hangers.Count == 0) {
				range = null;
				return EmptyArray<DataLineSegment<TRange, TData>>.Instance;
			}
			// Covers only the first to the last hanger start, so a line with a single hanger scans
			// as an empty span and yields nothing.
			range = new Range<TRange>(this.hangers[0].Start, this.hangers[this.hangers.Count - 1].Start);
			return Scan(range.Value, direction);
		}
		public IEnumerable<DataLineSegment<TRange, TData>> Scan(Range<TRange> range, TimeDirection direction = TimeDirection.Forward) {
			if (this.comparer.Compare(range.End, range.Start) <= 0) {
				yield break;
			}
			if (this.hangers.Count == 0) {
				yield return new DataLineSegment<TRange, TData>(range, this.defaultValue);
			}
			else {
				int index;
				if (direction == TimeDirection.Backward) {
					TRange end = range.End;
					var hanger = new Hanger { Start = end };
					// End is exclusive, so on an exact match the hanger at End is skipped by the
					// first decrement.
					index = this.hangers.BinarySearch(hanger, this.hangerStartComparer);
					if (index < 0)
						index = ~index;
					for (;;) {
						--index;
						TData data = index < 0 ? this.defaultValue : this.hangers[index].Data;
						if (index < 0 || this.comparer.Compare(this.hangers[index].Start, range.Start) <= 0) {
							// The final segment is cut at range.Start; it takes the default when
							// no hanger lies at or before it.
							yield return new DataLineSegment<TRange, TData>(new Range<TRange>(range.Start, end), data);
							break;
						}
						TRange tmp = this.hangers[index].Start;
						yield return new DataLineSegment<TRange, TData>(new Range<TRange>(tmp, end), data);
						end = tmp;
					}
				}
				else {
					TRange start = range.Start;
					var hanger = new Hanger { Start = start };
					// Example: hangers [10:A, 20:D] and span [5,25) yield [5,10) default, [10,20)
					// A, [20,25) D.
					index = this.hangers.BinarySearch(hanger, this.hangerStartComparer);
					TData data;
					if (index >= 0) {
						data = this.hangers[index].Data;
						++index;
					}
					else {
						index = ~index;
						data = index == 0 ? this.defaultValue : this.hangers[index - 1].Data;
					}
					for (;;) {
						// Hangers at or after range.End end the walk, and so does the end of the
						// list; the last segment always reaches range.End.
						if (index >= this.hangers.Count || this.comparer.Compare(this.hangers[index].Start, range.End) >= 0) {
							yield return new DataLineSegment<TRange, TData>(new Range<TRange>(start, range.End), data);
							break;
						}
						TRange tmp = this.hangers[index].Start;
						yield return new DataLineSegment<TRange, TData>(new Range<TRange>(start, tmp), data);
						start = tmp;
						data = this.hangers[index].Data;
						++index;
					}
				}
			}
		}
		public TData Peek(TRange point) {
			if (this.hangers.Count == 0) {
				return this.defaultValue;
			}
			// An exact match is returned directly: a point equal to a
			// hanger's start reads that hanger's data, because the start is inclusive.
			int index = this.hangers.BinarySearch(new Hanger { Start = point }, this.hangerStartComparer);
			if (index >= 0)
				return this.hangers[index].Data;
			index = ~index;
			if (index == 0) {
				return this.defaultValue;
			}
			return this.hangers[index - 1].Data;
		}
		sealed class HangerStartComparer : IComparer<Hanger> {
			readonly IComparer<TRange> comparer;
			public HangerStartComparer(IComparer<TRange> comparer) {
				this.comparer = comparer;
			}
			int IComparer<Hanger>.Compare(Hanger x, Hanger y) {
				return this.comparer.Compare(x.Start, y.Start);
			}
		}
		/// <summary>
		/// Start is inclusive; the data holds until the next hanger's start.
		/// </summary>
		struct Hanger {
			public TRange Start;
			public TData Data;
		}
	}
	static class DataLineExtensions {
		/// <summary>
		/// Lazy view: the selector runs again on every enumeration and nothing is copied.
		/// </summary>
		public static IDataLine<TRange, TResult> Select<TRange, TData, TResult>(this IDataLine<TRange, TData> dataLine,
			Func<TData, TResult> selector) where TRange : struct {
			return new Selector<TRange, TData, TResult>(dataLine, selector);
		}
		public static DataLine<TRange, TResult> Flatten<TRange, TData, TResult>(this IEnumerable<IDataLine<TRange, TData>> dataLines,
			TResult defaultValue, Func<TData, bool> isEmpty, Func<TResult, TData, TResult> combine, IComparer<TRange>? comparer = null)
			where TRange : struct {
			int capacity = 0;
			// ToArray runs every Scan and adds up the capacities before the target line is built.
			var data = dataLines.Select((dataLine) => {
				capacity += dataLine.Capacity;
				Range<TRange>? range;
				TData defaultValue;
				var segments = dataLine.Scan(out range, out defaultValue, TimeDirection.Forward);
				return (segments, range, defaultValue);
			}).ToArray();
			// Target default is the combination of every non-empty line default, folded onto
			// defaultValue in input order.
			var target = new DataLine<TRange, TResult>(data.Select(x => x.defaultValue).Where(x => !isEmpty(x)).Aggregate(defaultValue, combine), comparer, capacity);
			foreach (var (segments, _, _) in data)
			{
				foreach (DataLineSegment<TRange, TData> segment in segments)
				{
					var item = segment.Data;
					// Empty segments are skipped, so their spans keep whatever the other lines
					// contribute.
					if (isEmpty(item)) {
						continue;
					}
					// Each item is captured separately, so every segment combines its own data
					// into all runs it overlaps.
					target.Change(segment.Range, (list) => combine(list, item));
				}
			}
			return target;
		}
		sealed class Selector<TRange, TData, TResult> : IDataLine<TRange, TResult> where TRange : struct {
			readonly IDataLine<TRange, TData> @base;
			readonly Func<TData, TResult> selector;
			public Selector(IDataLine<TRange, TData> @base, Func<TData, TResult> selector) {
				this.@base = @base;
				this.selector = selector;
			}
			int IDataLine<TRange, TResult>.Capacity => this.@base.Capacity;
			IEnumerable<DataLineSegment<TRange, TResult>> IDataLine<TRange, TResult>.Scan(out Range<TRange>? range, out TResult defaultValue,
				TimeDirection direction) {
				var segments = this.@base.Scan(out range, out TData dv, direction).Select(x => new DataLineSegment<TRange, TResult>(x.Range, this.selector(x.Data)));
				defaultValue = this.selector(dv);
				return segments;
			}
			IEnumerable<DataLineSegment<TRange, TResult>> IDataLine<TRange, TResult>.Scan(Range<TRange> range,
				TimeDirection direction) {
				return this.@base.Scan(range, direction).Select(x => new DataLineSegment<TRange, TResult>(x.Range, this.selector(x.Data)));
			}
		}
	}
}
