/*
 * Holds a pair of double bounds, Start and End, compared by value; ToString writes them in the
 * half-open form [Start, End).
 */
namespace DevExpress.Xpf.Gantt
{
	using System;
	using DevExpress.Utils;

	public struct MarkedTimeInterval : IEquatable<MarkedTimeInterval>
	{

		public double Start { get; private set; }
		public double End { get; private set; }
		internal MarkedTimeInterval(double start, double end)
			: this() {
			Start = start;
			End = end;
		}
		public override string ToString() {
			return String.Format("[{0}, {1})", Start, End);
		}
		public override bool Equals(object obj) {
			return ((obj is MarkedTimeInterval) && Equals((MarkedTimeInterval)obj));
		}
		public override int GetHashCode() {
			return HashCodeHelper.Calculate(Start.GetHashCode(), End.GetHashCode());
		}
		/// <summary>
		/// Uses Double.Equals, so two NaN bounds count as equal, which stays consistent with
		/// GetHashCode.
		/// </summary>
		public bool Equals(MarkedTimeInterval other) {
			return Start.Equals(other.Start) && End.Equals(other.End);
		}
	}

}
