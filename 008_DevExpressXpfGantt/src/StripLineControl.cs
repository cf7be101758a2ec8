/*
 * Displays one strip-line interval inside a StripLinesControl. Setting StripLineRange copies its
 * start, end and duration into read-only properties for templates to bind to, and triggers a new
 * measure and a parent arrange. Measuring takes the width from the StripLineInterval data context.
 * Mouse enter and leave are forwarded to the owning items control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gantt.Native;
namespace DevExpress.Xpf.Gantt {
	public class StripLineControl : ContentControl {
		public static readonly DependencyProperty OffsetProperty;
		public static readonly DependencyProperty StripLineProperty;
		public static readonly DependencyProperty StripLineRangeProperty;
		public static readonly DependencyProperty StripLineStartProperty;
		static readonly DependencyPropertyKey StripLineStartPropertyKey;
		public static readonly DependencyProperty StripLineEndProperty;
		static readonly DependencyPropertyKey StripLineEndPropertyKey;
		public static readonly DependencyProperty StripLineDurationProperty;
		static readonly DependencyPropertyKey StripLineDurationPropertyKey;
		static StripLineControl() {
			DependencyPropertyRegistrator<StripLineControl>.New()
				.OverrideDefaultStyleKey()
				.Register(nameof(Offset), out OffsetProperty, 0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange)
				.Register(nameof(StripLine), out StripLineProperty, (StripLineBase)null)
				.Register(nameof(StripLineRange), out StripLineRangeProperty, default(Mvvm.DateTimeRange), x => x.OnStripLineRangeChanged(), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange)
				.RegisterReadOnly(nameof(StripLineStart), out StripLineStartPropertyKey, out StripLineStartProperty, default(DateTime))
				.RegisterReadOnly(nameof(StripLineEnd), out StripLineEndPropertyKey, out StripLineEndProperty, default(DateTime))
				.RegisterReadOnly(nameof(StripLineDuration), out StripLineDurationPropertyKey, out StripLineDurationProperty, default(TimeSpan));
		}
		public StripLineControl() {
			GanttView.SetHitTestVisibility(this, GanttViewHitTestVisibility.RowTransparent);
		}
		internal StripLineInterval Interval => (StripLineInterval)DataContext;
		/// <summary>
		/// Keeps the three read-only values in step with StripLineRange on each change; until the
		/// first change they hold their registered defaults.
		/// </summary>
		void OnStripLineRangeChanged() {
			StripLineStart = StripLineRange.Start;
			StripLineEnd = StripLineRange.End;
			StripLineDuration = StripLineRange.Duration;
		}
		/// <summary>
		/// The base desired height is kept, but the width is forced to the interval's width so
		/// content cannot widen the strip; with a null data context, the content's own width is
		/// used.
		/// </summary>
		protected override Size MeasureOverride(Size constraint) {
			var baseSize = base.MeasureOverride(constraint);
			if(Interval != null)
				baseSize.Width = Interval.Width;
			return baseSize;
		}
		StripLinesControl Owner {
			// Null when the control is not an item container of an items control; the cast expects
			// that items control to be a StripLinesControl.
			get => (StripLinesControl)ItemsControl.ItemsControlFromItemContainer(this);
		}
		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
			base.OnMouseEnter(e);
			Owner?.OnMouseEnter(this);
		}
		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
			// The reverse of OnMouseEnter's order: the owner hears of the leave before the base
			// handler runs.
			Owner?.OnMouseLeave(this);
			base.OnMouseLeave(e);
		}
		#region static properties
		public double Offset {
			get { return (double)GetValue(OffsetProperty); }
			set { SetValue(OffsetProperty, value); }
		}
		public StripLineBase StripLine {
			get { return (StripLineBase)GetValue(StripLineProperty); }
			set { SetValue(StripLineProperty, value); }
		}
		public Mvvm.DateTimeRange StripLineRange {
			get { return (Mvvm.DateTimeRange)GetValue(StripLineRangeProperty); }
			set { SetValue(StripLineRangeProperty, value); }
		}
		public DateTime StripLineStart {
			get { return (DateTime)GetValue(StripLineStartProperty); }
			private set { SetValue(StripLineStartPropertyKey, value); }
		}
		public DateTime StripLineEnd {
			get { return (DateTime)GetValue(StripLineEndProperty); }
			private set { SetValue(StripLineEndPropertyKey, value); }
		}
		public TimeSpan StripLineDuration {
			get { return (TimeSpan)GetValue(StripLineDurationProperty); }
			private set { SetValue(StripLineDurationPropertyKey, value); }
		}
		#endregion
	}
}
