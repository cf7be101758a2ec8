/*
 * Control for one timescale ruler row that shows itself only when a ruler is set and the active
 * Gantt view reports that ruler as visible. Text alignment and start date reuse the TextBlock and
 * TimescaleControl properties through AddOwner. The tick and text-margin settings are plain
 * properties with defaults.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
namespace DevExpress.Xpf.Gantt.Native {
	public class TimescaleRulerControl : Control<TimescaleRulerControl> {
		public static readonly DependencyProperty TextAlignmentProperty;
		public static readonly DependencyProperty StartDateProperty;
		public static readonly DependencyProperty TextMarginProperty;
		public static readonly DependencyProperty TimescaleProperty;
		public static readonly DependencyProperty ShowTicksProperty;
		public static readonly DependencyProperty TickBrushProperty;
		public static readonly DependencyProperty TickWidthProperty;
		public static readonly DependencyProperty TickHeightProperty;
		/// <summary>
		/// Cached from the active view only when that view is a GanttView; otherwise it is null,
		/// which keeps the control collapsed.
		/// </summary>
		GanttView view;
		public TextAlignment TextAlignment {
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}
		public DateTime StartDate {
			get { return (DateTime)GetValue(StartDateProperty); }
			set { SetValue(StartDateProperty, value); }
		}
		public Thickness TextMargin {
			get { return (Thickness)GetValue(TextMarginProperty); }
			set { SetValue(TextMarginProperty, value); }
		}
		public TimescaleRuler Timescale {
			get { return (TimescaleRuler)GetValue(TimescaleProperty); }
			set { SetValue(TimescaleProperty, value); }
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
		static TimescaleRulerControl() {
			// Changing Timescale reruns the visibility check. The grid's ActiveView metadata is
			// overridden so that each new view is cached and visibility is recomputed.
			DependencyPropertyRegistrator<TimescaleRulerControl>.New()
				.AddOwner(ref TextAlignmentProperty, TextBlock.TextAlignmentProperty)
				.AddOwner(ref StartDateProperty, TimescaleControl.StartDateProperty)
				.Register(x => x.TextMargin, out TextMarginProperty)
				.Register(x => x.Timescale, out TimescaleProperty, null, x => x.UpdateVisibility())
				.Register(x => x.ShowTicks, out ShowTicksProperty, true)
				.Register(x => x.TickBrush, out TickBrushProperty, null)
				.Register(x => x.TickWidth, out TickWidthProperty, 0)
				.Register(x => x.TickHeight, out TickHeightProperty, 0d)
				.OverrideMetadata(DataControlBase.ActiveViewProperty, (TimescaleRulerControl x, DataViewBase a, DataViewBase newValue) => x.OnActiveViewChanged(newValue))
				;
		}
		void OnActiveViewChanged(DataViewBase newValue) {
			this.view = newValue as GanttView;
			UpdateVisibility();
		}
		void UpdateVisibility() {
			Visibility = GetVisibility();
		}
		/// <summary>
		/// Visibility needs both inputs: with no ruler or no Gantt view the control collapses;
		/// otherwise the ruler's GetIsVisible for that view decides. Both change handlers call
		/// this, so the result holds whichever of the two is set last.
		/// </summary>
		Visibility GetVisibility() {
			if(Timescale == null)
				return Visibility.Collapsed;
			return view != null ? Timescale.GetIsVisible(view).ToVisibility() : Visibility.Collapsed;
		}
	}
}
