/*
 * Tick-level TimeSpan arithmetic: day and tick conversions behind the day counts in
 * DateTimeExtensions, clamping, sign and ratio helpers, and a multiply that keeps integer
 * multiples exact.
 */
using System;
using DevExpress.Mvvm;

namespace DevExpress.Xpf.Gantt.Native {
	static class TimeSpanExtensions {
		public static long DaysToTicks(int days) => (long)days * TimeSpan.TicksPerDay;
		public static int TicksToDaysAndTicks(long ticks, out long dayTicks) => (int)Math.DivRem(ticks, TimeSpan.TicksPerDay, out dayTicks);
		/// <summary>
		/// Division truncates toward zero, so this is a floor only for non-negative ticks, as
		/// DateTime ticks are.
		/// </summary>
		public static int TicksToDaysFloor(long ticks) => (int)(ticks / TimeSpan.TicksPerDay);
		public static int TicksToDaysCeiling(long ticks) {
			// Adds one day less a tick before dividing: 1 tick gives 1, and exactly one day gives
			// 1.
			return (int)((ticks + TimeSpan.TicksPerDay - 1L) / TimeSpan.TicksPerDay);
		}
		public static TimeSpan DaysToTimeSpan(int days) => new TimeSpan(DaysToTicks(days));
		public static readonly TimeSpan OneDay = new TimeSpan(1, 0, 0, 0);
		/// <summary>
		/// The whole part of the multiplier is applied in exact long arithmetic and only the
		/// fraction in double, rounded to 15 minus its log10 digits (kept within 0 to 15, which
		/// Math.Round accepts); 10 ticks times 2.5 gives 20 + 5 = 25 ticks. Multipliers in [0, 1)
		/// go straight through double.
		/// </summary>
		public static TimeSpan MultiplyExact(this TimeSpan ts, double multiplier) {
			var multiplierFloor = Math.Floor(multiplier);
			if(multiplierFloor == 0D)
				return TimeSpan.FromTicks((long)(multiplier * ts.Ticks));
			int roundDigits = Math.Max(0, 15 - (int)Math.Log(Math.Abs(multiplierFloor), 10));
			var fractionMultiplier = Math.Round(multiplier - multiplierFloor, roundDigits);
			return TimeSpan.FromTicks(ts.Ticks * (long)multiplierFloor + (long)(fractionMultiplier * ts.Ticks));
		}
		public static TimeSpan Mod(TimeSpan v, TimeSpan divisor) => new TimeSpan(MathHelper.Mod(v.Ticks, divisor.Ticks));
		public static double Divide(this TimeSpan ts, TimeSpan divider) => (double)ts.Ticks / divider.Ticks;
		public static TimeSpan Divide(this TimeSpan ts, double divider) => TimeSpan.FromTicks((long)(ts.Ticks / divider));
		public static TimeSpan Min(this TimeSpan ts, TimeSpan compareTo) => ts.Ticks < compareTo.Ticks ? ts : compareTo;
		public static TimeSpan Max(this TimeSpan ts, TimeSpan compareTo) => ts.Ticks > compareTo.Ticks ? ts : compareTo;
		public static TimeSpan Abs(this TimeSpan ts) => TimeSpan.FromTicks(Math.Abs(ts.Ticks));
		public static TimeSpan Signed(this TimeSpan ts, TimeDirection direction) => direction != TimeDirection.Backward ? ts : ts.Negate();
		public static TimeSpan GreaterThanZero(this TimeSpan ts) => ts.Max(TimeSpan.FromTicks(1L));
	}
}
