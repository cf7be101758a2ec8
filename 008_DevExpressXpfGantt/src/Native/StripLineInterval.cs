/*
 * Describes one strip line's horizontal span as an offset and a width, with change notification so
 * that bound controls follow updates. Equality and hashing use only the strip line and its date
 * range, not the geometry. An interval recomputed at a new position therefore matches its old
 * counterpart, and Assign can copy the new geometry onto it.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Utils;
namespace DevExpress.Xpf.Gantt.Native {
	public sealed class StripLineInterval : BindableBase {
		StripLineBase stripLine;
		DateTimeRange stripLineRange;
		public double Offset {
			get { return GetValue<double>(); }
			private set {
				SetValue(value);
			}
		}
		public double Width {
			get { return GetValue<double>(); }
			private set {
				SetValue(value);
			}
		}
		/// <summary>
		/// ToString prints this as a half-open range, so Offset 10 and Width 5 give [10, 15).
		/// </summary>
		internal double End {
			get { return Offset + Width; }
		}
		public int Index {
			get { return GetValue<int>(); }
			private set {
				SetValue(value);
			}
		}
		public StripLineBase StripLine {
			get { return stripLine; }
			private set {
				if (stripLine != value) {
					stripLine = value;
					RaisePropertyChanged(nameof(StripLine));
				}
			}
		}
		public DateTimeRange StripLineRange {
			get { return stripLineRange; }
			private set {
				if (stripLineRange != value) {
					stripLineRange = value;
					RaisePropertyChanged(nameof(StripLineRange));
				}
			}
		}
		/// <summary>
		/// Width is end minus start. A missing range becomes DateTimeRange.Empty, and the strip
		/// line fields bypass their setters, so no change notification is raised for them.
		/// </summary>
		internal StripLineInterval(double start, double end, StripLineBase stripLine = null, DateTimeRange? stripLineRange = null) {
			this.Offset = start;
			this.Width = end - start;
			this.stripLine = stripLine;
			this.stripLineRange = stripLineRange ?? DateTimeRange.Empty;
		}
		public override string ToString() {
			return string.Format("[{0}, {1})", Offset, End);
		}
		internal void Assign(StripLineInterval interval) {
			this.StripLine = interval.StripLine;
			this.StripLineRange = interval.StripLineRange;
			this.Offset = interval.Offset;
			this.Width = interval.Width;
		}
		public override bool Equals(object obj) {
			StripLineInterval otherInterval = obj as StripLineInterval;
			if (otherInterval == null)
				return false;
			return otherInterval.StripLine == StripLine && otherInterval.StripLineRange == StripLineRange;
		}
		public override int GetHashCode() {
			// StripLine defaults to null, and a null strip line hashes as zero.
			return HashCodeHelper.Calculate(StripLine?.GetHashCode() ?? 0, StripLineRange.GetHashCode());
		}
		public void SetZIndex(int index) {
			Index = index;
		}
	}
}
