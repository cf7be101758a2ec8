/*
 * Renders one row of a Gantt timescale: for each date range that TimescaleCalculator yields over
 * the visible span, it draws a tick at the range's start and the range's label, fitted to its
 * width. The dependency properties are owners of the TimescaleRulerControl properties. Tick brush
 * and width changes drop the cached pen, and other changes mark the element for re-render or
 * re-measure. The GanttView comes from the ActiveView property and is needed for both
 * date-to-pixel conversion and the end date. The items control builds TimescaleRulerControl
 * containers and binds each one's scale to its own DataContext and its start date to the owning
 * TimescaleControl.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core.Native;
using System;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Gantt.Native {
	public class TimescaleRulerPresenter : FrameworkElement {
		public static readonly DependencyProperty TimescaleProperty;
		public static readonly DependencyProperty StartDateProperty;
		public static readonly DependencyProperty TextAlignmentProperty;
		public static readonly DependencyProperty TextMarginProperty;
		public static readonly DependencyProperty ShowTicksProperty;
		public static readonly DependencyProperty TickBrushProperty;
		public static readonly DependencyProperty TickWidthProperty;
		public static readonly DependencyProperty TickHeightProperty;

		GanttView view;
		private FormattedTextCache textCache;
		private Pen pen;
		public TimescaleRuler Timescale {
			get { return (TimescaleRuler)GetValue(TimescaleProperty); }
			set { SetValue(TimescaleProperty, value); }
		}
		public DateTime StartDate {
			get { return (DateTime)GetValue(StartDateProperty); }
			set { SetValue(StartDateProperty, value); }
		}
		public TextAlignment TextAlignment {
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}
		public Thickness TextMargin {
			get { return (Thickness)GetValue(TextMarginProperty); }
			set { SetValue(TextMarginProperty, value); }
		}
		public bool ShowTicks {
			get { return (bool)GetValue(ShowTicksProperty); }
			set { SetValue(ShowTicksProperty, value); }
		}
		public Brush TickBrush {
			get { return (Brush)GetValue(TickBrushProperty); }
			set { SetValue(TickBrushProperty, value); }
		}
		public int TickWidth {
			get { return (int)GetValue(TickWidthProperty); }
			set { SetValue(TickWidthProperty, value); }
		}
		public double TickHeight {
			get { return (double)GetValue(TickHeightProperty); }
			set { SetValue(TickHeightProperty, value); }
		}
		static TimescaleRulerPresenter() {
			var dProp = DependencyPropertyRegistrator<TimescaleRulerPresenter>.New();
			dProp.AddOwner(ref TimescaleProperty, TimescaleRulerControl.TimescaleProperty, (TimescaleRuler)null, FrameworkPropertyMetadataOptions.AffectsRender);
			dProp.AddOwner(ref StartDateProperty, TimescaleControl.StartDateProperty, default(DateTime), FrameworkPropertyMetadataOptions.AffectsRender);
			Action<TimescaleRulerPresenter> invalidateTickPen = (x) => x.InvalidateTickPen();
			dProp.AddOwner(ref TextAlignmentProperty, TimescaleRulerControl.TextAlignmentProperty, default(TextAlignment), FrameworkPropertyMetadataOptions.AffectsRender);
			dProp.AddOwner(ref TextMarginProperty, TimescaleRulerControl.TextMarginProperty, default(Thickness), FrameworkPropertyMetadataOptions.AffectsMeasure);
			dProp.AddOwner(ref ShowTicksProperty, TimescaleRulerControl.ShowTicksProperty, true, FrameworkPropertyMetadataOptions.AffectsRender);
			dProp.AddOwner(ref TickBrushProperty, TimescaleRulerControl.TickBrushProperty, (Brush)null, invalidateTickPen);
			dProp.AddOwner(ref TickWidthProperty, TimescaleRulerControl.TickWidthProperty, 0, invalidateTickPen);
			dProp.AddOwner(ref TickHeightProperty, TimescaleRulerControl.TickHeightProperty, 0.0, FrameworkPropertyMetadataOptions.AffectsRender);
			// Caches the active view as a GanttView; any other view leaves the field null and
			// OnRender draws nothing.
			dProp.OverrideMetadata<DevExpress.Xpf.Grid.DataViewBase>(DevExpress.Xpf.Grid.DataControlBase.ActiveViewProperty, null, (x, oldValue, newValue) => x.view = newValue as GanttView, FrameworkPropertyMetadataOptions.AffectsRender);
			FormattedTextCache.Register(dProp, (x) => x.textCache.Invalidate());
		}
		/// <summary>
		/// Built lazily and frozen when possible, which lets the pen be reused across renders;
		/// InvalidateTickPen clears it.
		/// </summary>
		public Pen Pen {
			get {
				if (this.pen == null) {
					this.pen = new Pen(TickBrush, TickWidth);
					if (this.pen.CanFreeze)
						this.pen.Freeze();
				}
				return this.pen;
			}
		}
		public TimescaleRulerPresenter() {
			this.textCache = new FormattedTextCache(this);
		}
		protected override Size MeasureOverride(Size availableSize) {
			// The sample text has a tall and a descending glyph, so the height fits any label;
			// width is left to the layout.
			FormattedText text = this.textCache.Get("Wg");
			return new Size(0, text.Height + TextMargin.Top + TextMargin.Bottom);
		}
		protected override void OnRender(DrawingContext drawingContext) {
			base.OnRender(drawingContext);
			if (view == null) return;
			Thickness margin = TextMargin;
			double margins = margin.Left + margin.Right;
			double maxTextHeight = Math.Max(0, ActualHeight - margin.Top - margin.Bottom);
			Pen tickPen = ShowTicks ? Pen : null;
			// Odd pen widths shift the tick by half a pixel so the line stays sharp: thickness 1
			// gives 0.5, thickness 2 gives 0.
			double tickTransformValue = ShowTicks ? (tickPen.Thickness % 2) / 2 : 0;
			DateTimeRange visibleRange = new DateTimeRange(StartDate, CalculateEndDate(ActualWidth));
			var timescaleRanges = TimescaleCalculator.CalculateTimescaleRanges(view, Timescale, visibleRange);
			foreach (var range in timescaleRanges) {
				double rangeStartOffset = CalcRangeWidth(new DateTimeRange(StartDate, range.Start));
				double rangeWidth = CalcRangeWidth(range);
				// No tick is drawn where a range starts at or before StartDate, the left edge of
				// the row.
				if (range.Start > StartDate) {//draw Tick
					double tickOffset = DpiUtils.RoundToDpi(rangeStartOffset, MidpointRounding.ToEven) + tickTransformValue;
					drawingContext.DrawLine(tickPen, new Point(tickOffset, ActualHeight - TickHeight), new Point(tickOffset, ActualHeight));
				}
				double maxTextWidth = rangeWidth - margins;
				FormattedText text = this.textCache.Get(Timescale.GetDisplayText(range));
				// The tick is already drawn; only a label that cannot fit even at its minimum
				// width is skipped.
				if (maxTextWidth < text.MinWidth) continue;
				text.SetTextAlignment(TextAlignment);
				text.SetMaxTextHeight(maxTextHeight);
				// A range that starts left of the view keeps its label in the visible part.
				// Example: width 100, margins 10, offset -40 and text width 30 give textOffset 50,
				// so the label is placed at 0 and is 50 wide. With text width 70 the offset
				// becomes -20, and the label's right end stays at the end of the range.
				if (rangeStartOffset < 0) {
					double textOffset = maxTextWidth + rangeStartOffset;
					maxTextWidth = Math.Max(text.Width, textOffset);
					rangeStartOffset = Math.Min(0, textOffset - text.Width);
				} else if (rangeStartOffset + rangeWidth >= ActualWidth)
					maxTextWidth = Math.Max(text.Width, ActualWidth - rangeStartOffset);
				text.SetMaxTextWidth(Math.Min(maxTextWidth, ActualWidth));
				DrawText(drawingContext, text, new Point(margin.Left + rangeStartOffset, (ActualHeight - text.Height) / 2));
			};
		}
		static void DrawText(DrawingContext drawingContext, FormattedText formattedText, Point point) {
			MatrixTransform rtlMatrixTransform = null;
			if (formattedText.FlowDirection == FlowDirection.RightToLeft) {
				// Mirrors x around the text's maximum width and negates the point, so
				// right-to-left text lands in the same box; Pop removes the mirror before the next
				// drawing.
				rtlMatrixTransform = new MatrixTransform(-1, 0, 0, 1, formattedText.MaxTextWidth, 0);
				point = new Point(-point.X, point.Y);
				drawingContext.PushTransform(rtlMatrixTransform);
			}
			drawingContext.DrawText(formattedText, point);
			if (rtlMatrixTransform != null)
				drawingContext.Pop();
		}
		void InvalidateTickPen() {
			// Dropping the pen lets the Pen getter rebuild it from the current brush and width on
			// the next render.
			this.pen = null;
			InvalidateVisual();
		}
		double CalcRangeWidth(DateTimeRange range) {
			GanttView view = this.view;
			if (view == null)
				return range.GetRangeWidth(Scale);
			else
				return view.DateTimeRangeToScreenOffsets(range).Delta();
		}
		DateTime CalculateEndDate(double actualWidth) {
			// Converts the element's pixel width into a duration using the controller's Scale;
			// with a view, the end date then comes from the view's AddDuration rather than plain
			// date addition.
			var delta = Scale.MultiplyExact(actualWidth);
			GanttView view = this.view;
			if (view == null)
				return StartDate + delta;
			else
				return view.AddDuration(StartDate, delta, true);
		}
		TimeSpan Scale {
			get { return this.view.TimescaleController.Scale; }
		}
	}
	public class GanttSummaryTaskBracketBorder : DevExpress.Xpf.Core.DXBorder {
		/// <summary>
		/// Reports zero width when the available width is unbounded, keeping only the height from
		/// the base measure.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize) {
			Size size = base.MeasureOverride(availableSize);
			if (double.IsInfinity(availableSize.Width))
				return new Size(0, size.Height);
			return size;
		}
	}
	public class TimescaleItemsControl : System.Windows.Controls.ItemsControl {
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			// Read before the base call; it is the StartDate source for every ruler container.
			TimescaleControl ownerTimescaleControl = TemplatedParent as TimescaleControl;
			base.PrepareContainerForItemOverride(element, item);
			var timescaleRulerControl = element as TimescaleRulerControl;
			if (timescaleRulerControl == null)
				return;
			// The item is also the container's DataContext, so Timescale follows that item.
			timescaleRulerControl.SetBinding(TimescaleRulerControl.TimescaleProperty, new System.Windows.Data.Binding(nameof(DataContext)) { Source = timescaleRulerControl });
			timescaleRulerControl.SetBinding(TimescaleRulerControl.StartDateProperty, new System.Windows.Data.Binding(nameof(TimescaleControl.StartDate)) { Source = ownerTimescaleControl });
		}
		protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
			// Both bindings are removed before the base clear, so a container that is reused for a
			// new item starts unbound.
			System.Windows.Data.BindingOperations.ClearBinding(element, TimescaleRulerControl.StartDateProperty);
			System.Windows.Data.BindingOperations.ClearBinding(element, TimescaleRulerControl.TimescaleProperty);
			base.ClearContainerForItemOverride(element, item);
		}
		protected override DependencyObject GetContainerForItemOverride() {
			return new TimescaleRulerControl();
		}
		protected override bool IsItemItsOwnContainerOverride(object item) {
			// Items that are already TimescaleRulerControl are used as they are, and
			// PrepareContainerForItemOverride still binds them.
			return item is TimescaleRulerControl;
		}
	}
}
