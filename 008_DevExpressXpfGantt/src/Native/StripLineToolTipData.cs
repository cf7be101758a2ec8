/*
 * Immutable tooltip payload for a strip line. The tooltip content and template are read from the
 * strip line on each access, while start, end and duration come from the range captured at
 * construction.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Utils;
namespace DevExpress.Xpf.Gantt.Native {
	public sealed class StripLineToolTipData : ImmutableObject {
		public StripLineBase StripLine { get; }
		public object ToolTip => StripLine.ToolTip;
		public System.Windows.DataTemplate ToolTipTemplate => StripLine.ToolTipTemplate;
		public DateTime Start => StripLineRange.Start;
		public DateTime End => StripLineRange.End;
		public TimeSpan Duration => StripLineRange.Duration;
		internal DateTimeRange StripLineRange { get; }
		internal StripLineToolTipData(StripLineBase stripLine, DateTimeRange stripLineRange) {
			StripLine = stripLine;
			StripLineRange = stripLineRange;
		}
	}
}
