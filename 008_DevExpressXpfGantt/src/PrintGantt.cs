/*
 * Provides print-time controls for gantt rows, headers and pages. Row and header controls share a
 * base that, once its template is applied, gives the first visual child the view of the
 * RowDataBase data context as its active view. The row control also accepts a style through
 * UserStyle and reports the bounds of its geometry template part.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
namespace DevExpress.Xpf.Gantt {
	public abstract class PrintGanttItemControlBase<TControl> : Mvvm.UI.Native.Control<TControl>
		where TControl : Mvvm.UI.Native.Control<TControl> {
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			var rowData = DataContext as RowDataBase;
			if(rowData == null)
				return;
			// Skipped when the template produced no visual child, since GetVisualChild(0) needs at
			// least one.
			if(VisualChildrenCount > 0)
				DataControlBase.SetActiveView(GetVisualChild(0), rowData.View);
		}
	}
	[TemplatePart(Name = "PART_GeometryPresenter", Type = typeof(FrameworkElement))]
	public class PrintGanttRowControl : PrintGanttItemControlBase<PrintGanttRowControl> {
		[Mvvm.UI.Native.DPAccessModifier(NonBrowsable = true)]
		public static readonly DependencyProperty UserStyleProperty;
		const string PARTGeometryPresenter = "PART_GeometryPresenter";
		static PrintGanttRowControl() {
			Mvvm.UI.Native.DependencyPropertyRegistrator<PrintGanttRowControl>.New()
				.Register<Style>("UserStyle", out UserStyleProperty, null, c => c.UpdateStyle());
		}
		/// <summary>
		/// A null UserStyle clears the local Style so the default style applies again, instead of
		/// leaving the last user style in place.
		/// </summary>
		void UpdateStyle() {
			if(UserStyle == null)
				ClearValue(StyleProperty);
			else
				Style = UserStyle;
		}
		internal Rect GetTaskElementBounds() {
			return this.FindChildAttachmentTargetBounds(GetTemplateChild(PARTGeometryPresenter) as FrameworkElement);
		}
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Style UserStyle { get { return (Style)GetValue(UserStyleProperty); } set { SetValue(UserStyleProperty, value); } }
	}
	public class PrintGanttHeaderControl : PrintGanttItemControlBase<PrintGanttHeaderControl> {
	}
	public class PrintGanttPageControl : Mvvm.UI.Native.Control<PrintGanttPageControl> {
	}
}
