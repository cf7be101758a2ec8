/*
 * Lays out drag thumbs across a task bar. Plain thumbs follow their HorizontalAlignment within the
 * panel width. A child marked with the attached IsProgressThumb flag is centred on the point
 * Progress × width and kept inside the panel. MeasureOverride gives each child unlimited space, so
 * DesiredSize is its natural size, and ArrangeOverride then picks a left and width for each child.
 * Every child gets the panel's full height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Mvvm.UI.Native;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Gantt
{
	public class GanttDragThumbPanel : Panel
	{
		public static readonly DependencyProperty ProgressProperty;
		public static readonly DependencyProperty IsProgressThumbProperty;

		static GanttDragThumbPanel() {
			var registrator = DependencyPropertyRegistrator<GanttDragThumbPanel>.New();
			// Both properties use AffectsArrange, so changing Progress or flipping a child's
			// IsProgressThumb re-runs ArrangeOverride; Progress defaults to 0 and is read as a
			// fraction of the width.
			registrator.Register(d => d.Progress, out ProgressProperty, 0d,
				FrameworkPropertyMetadataOptions.AffectsArrange);
			registrator.RegisterAttached(GetIsProgressThumb, out IsProgressThumbProperty, false,
				FrameworkPropertyMetadataOptions.AffectsArrange);
		}


		protected override Size MeasureOverride(Size availableSize) {
			Children.Cast<UIElement>().ForEach(x => x.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)));
			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// A non-stretched child keeps its desired width while it fits, and a stretched or too-wide
		/// child takes the panel width; e.g. in a 200-wide panel, desired 8 gives 8 and desired 300
		/// gives 200.
		/// </summary>
		double CalculateThumbWidth(FrameworkElement child, double finalWidth) {
			if (child.HorizontalAlignment != HorizontalAlignment.Stretch && !(finalWidth < child.DesiredSize.Width))
				return child.DesiredSize.Width;
			return finalWidth;
		}
		double CalculateThumbLeft(FrameworkElement child, double finalWidth) {
			switch (child.HorizontalAlignment) {
				case HorizontalAlignment.Center:
					// Example: panel width 200 and desired width 8 give 96; a child wider than the
					// panel gets a negative left here.
					return finalWidth / 2 - child.DesiredSize.Width / 2;
				case HorizontalAlignment.Right:
					return Math.Max(0, finalWidth - child.DesiredSize.Width);
				default:
					return 0;
			}
		}

		double CalculateProgressThumbWidth(FrameworkElement child, double finalWidth) {
			// The progress thumb is at most half the panel wide; e.g. desired 30 in a 40-wide
			// panel gives 20.
			return Math.Min(child.DesiredSize.Width, finalWidth / 2);
		}
		double CalculateProgressThumbLeft(FrameworkElement child, double finalWidth) {
			var progressThumbStart = finalWidth * Progress;
			var progressThumbWidth = CalculateProgressThumbWidth(child, finalWidth);
			// Centres the thumb on the progress point, then clamps it to [0, width − thumbWidth];
			// e.g. width 200 and thumb 20: Progress 0.5 gives 90, 0 gives 0 and 1 gives 180.
			return Math.Min(finalWidth - progressThumbWidth, Math.Max(0, progressThumbStart - progressThumbWidth / 2));
		}

		Rect CalculateArrangeRect(FrameworkElement child, Size finalSize, Func<FrameworkElement, double, double> calculateLeft, Func<FrameworkElement, double, double> calculateWidth) {
			return new Rect(calculateLeft(child, finalSize.Width), 0, calculateWidth(child, finalSize.Width), finalSize.Height);
		}

		Rect CalculateArrangeRect(FrameworkElement child, Size finalSize) {
			if (GetIsProgressThumb(child))
				return CalculateArrangeRect(child, finalSize, CalculateProgressThumbLeft, CalculateProgressThumbWidth);
			return CalculateArrangeRect(child, finalSize, CalculateThumbLeft, CalculateThumbWidth);

		}

		protected override Size ArrangeOverride(Size finalSize) {
			// Every child is cast to FrameworkElement, so any other UIElement child throws here.
			Children.Cast<FrameworkElement>().ForEach(x => x.Arrange(CalculateArrangeRect(x, finalSize)));
			return finalSize;
		}

		public double Progress
		{
			get { return (double)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}

		public static bool GetIsProgressThumb(FrameworkElement d) {
			return (bool)d.GetValue(IsProgressThumbProperty);
		}
		public static void SetIsProgressThumb(FrameworkElement d, bool value) {
			d.SetValue(IsProgressThumbProperty, value);
		}
	}
}
