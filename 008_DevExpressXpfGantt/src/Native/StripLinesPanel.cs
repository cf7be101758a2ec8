/*
 * Lays strip line controls along the chart. Each control is measured to its interval's width,
 * placed at its own offset and stretched to the panel's full height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI.Native;
namespace DevExpress.Xpf.Gantt.Native {
	public class StripLinesPanel : Panel {
		public static readonly DependencyProperty FirstVisibleDateProperty;
		public static readonly DependencyProperty ZoomProperty;
		static StripLinesPanel() {
			// A change of FirstVisibleDate triggers a new arrange, and a change of Zoom triggers a
			// new measure.
			DependencyPropertyRegistrator<StripLinesPanel>.New()
				.Register(x => x.FirstVisibleDate, out FirstVisibleDateProperty, default(DateTime), FrameworkPropertyMetadataOptions.AffectsArrange)
				.Register(x => x.Zoom, out ZoomProperty, default(TimeSpan), FrameworkPropertyMetadataOptions.AffectsMeasure);
		}
		protected override Size MeasureOverride(Size availableSize) {
			foreach (StripLineControl item in Children)
			{
				// A control without an interval is measured to the full available width.
				item.Measure(new Size(item.Interval?.Width ?? availableSize.Width, availableSize.Height));
			}
			return base.MeasureOverride(availableSize);
		}
		protected override Size ArrangeOverride(Size finalSize) {
			foreach (StripLineControl child in Children) {
				// Offset rounds to even and width rounds away from zero at device pixels. Width is
				// at least 1, so a zero-width strip still shows one unit wide.
				child.Arrange(new Rect(
					DpiUtils.RoundToDpi(child.Offset, MidpointRounding.ToEven),
					0d,
					DpiUtils.RoundToDpi(Math.Max(1d, child.DesiredSize.Width), MidpointRounding.AwayFromZero),
					finalSize.Height));
			}
			return finalSize;
		}
		public DateTime FirstVisibleDate {
			get { return (DateTime)GetValue(FirstVisibleDateProperty); }
			set { SetValue(FirstVisibleDateProperty, value); }
		}
		public TimeSpan Zoom {
			get { return (TimeSpan)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}
	}
}
