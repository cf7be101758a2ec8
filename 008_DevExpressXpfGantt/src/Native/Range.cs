/*
 * A plain pair of bounds, with extension methods over its long, int, double, DateTime and TimeSpan
 * forms and conversions from DateTimeRange and TimeSpanRange. Because Range is a struct, each
 * method works on a copy and returns new values.
 */
namespace DevExpress.Xpf.Gantt.Native {
    using System;
    using System.Linq;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.Native;

    internal struct Range<TValue> where TValue : struct {
        public TValue Start;
        public TValue End;

        public Range(TValue start, TValue end) {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Printed half-open, though Contains on doubles includes End.
        /// </summary>
        public override string ToString()
            => "[" + Start.ToString() + ", " + End.ToString() + ")";
    }

    internal static class Range {
        public static Range<TValue> Create<TValue>(TValue start, TValue end) where TValue : struct
            => new Range<TValue>(start, end);
        /// <summary>
        /// A range whose End equals its Start counts as valid.
        /// </summary>
        public static bool IsValid(this Range<long> range)
            => range.End >= range.Start;
        public static bool IsValid(this Range<int> range) 
            => range.End >= range.Start;
        public static bool IsValid(this Range<DateTime> range)
            => range.End >= range.Start;
        public static bool IsValid(this Range<TimeSpan> range)
            => range.End >= range.Start;
        /// <summary>
        /// Disjoint inputs give an inverted result: [0,5) with [7,9) yields Start 7 and End 5,
        /// which IsValid rejects.
        /// </summary>
        public static Range<long> Intersect(this Range<long> a, Range<long> b)
            => new Range<long>(Math.Max(a.Start, b.Start), Math.Min(a.End, b.End));
        public static Range<int> Intersect(this Range<int> a, Range<int> b) 
            => new Range<int>(Math.Max(a.Start, b.Start), Math.Min(a.End, b.End));
        public static Range<DateTime> Union(this Range<DateTime> x, Range<DateTime> y) 
            => new Range<DateTime>(DateTimeExtensions.Min(x.Start, y.Start), DateTimeExtensions.Max(x.End, y.End));
        /// <summary>
        /// A missing bound in b leaves a's bound unchanged; a present one can only widen it.
        /// </summary>
        public static Range<DateTime> Union(this Range<DateTime> a, Range<Option<DateTime>> b) 
            => new Range<DateTime>(
                b.Start.Match(x => DateTimeExtensions.Min(a.Start, x), () => a.Start), 
                b.End.Match(x => DateTimeExtensions.Max(a.End, x), () => a.End));
        public static double Delta(this Range<double> range) => range.End - range.Start;

        /// <summary>
        /// Return a positive nonzero delta value.
        /// </summary>
        public static double NonZeroDelta(this Range<double> range) => Math.Max(1, range.End - range.Start);
        public static long Delta(this Range<long> range) => range.End - range.Start;
        public static int Delta(this Range<int> range) => range.End - range.Start;

        /// <summary>
        /// Grows both ends: [2, 5] by 1 gives [1, 6]; a negative value shrinks it.
        /// </summary>
        public static Range<double> Inflate(this Range<double> range, double value)
            => new Range<double>(range.Start - value, range.End + value);
        public static Range<double> Offset(this Range<double> range, double value)
            => new Range<double>(range.Start + value, range.End + value);
        /// <summary>
        /// Clamps into the range: with [0, 10], 12 gives 10 and -3 gives 0.
        /// </summary>
        public static double Limit(this Range<double> range, double value) => Math.Min(range.End, Math.Max(value, range.Start));
        public static bool Contains(this Range<double> range, double value) => value >= range.Start && value <= range.End;
        public static TimeSpan Delta(this Range<TimeSpan> range) => range.End - range.Start;
        public static TimeSpan Duration(this Range<DateTime> range) => range.End - range.Start;
        public static Range<DateTime> ToRange(this DateTimeRange range) => new Range<DateTime>(range.Start, range.End);
        public static Range<TimeSpan> ToRange(this TimeSpanRange range) => new Range<TimeSpan>(range.Start, range.End);
    }
}
