/*
 * Items control that shows strip line intervals, wrapping each in a StripLineControl whose offset,
 * strip line, range, style and z-order are bound to the interval. The style comes from the strip
 * line's ControlStyle, or from PrintControlStyle while IsPrinting is set. Mouse enter and leave on
 * containers are forwarded to the owning Gantt view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Mvvm.UI.Native;
namespace DevExpress.Xpf.Gantt.Native {
	public class StripLinesControl : ItemsControl {
		[DPAccessModifier(MemberVisibility.ReadWrite, MemberVisibility.ReadWrite, false, NonBrowsable = true)]
		public static readonly DependencyProperty IsPrintingProperty;
		static StripLinesControl() {
			DependencyPropertyRegistrator<StripLinesControl>.New()
				.Register(x => x.IsPrinting, out IsPrintingProperty, false)
				;
		}
		GanttView View => this.View();
		protected override DependencyObject GetContainerForItemOverride() {
			return new StripLineControl();
		}
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return item is StripLineControl;
		}
		protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
			base.ClearContainerForItemOverride(element, item);
			var child = element as StripLineControl;
			if (child != null) {
				// Before a container is released, the view is told the mouse left it, and its
				// bindings are cleared so it stops tracking the old interval.
				View?.StripLineMouseLeave(child);
				BindingOperations.ClearAllBindings(child);
			}
		}
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			base.PrepareContainerForItemOverride(element, item);
			var child = element as StripLineControl;
			var interval = item as StripLineInterval;
			// Items that are not intervals get no bindings.
			if (interval == null) return;
			child.SetBinding(StripLineControl.OffsetProperty, "Offset");
			child.SetBinding(StripLineControl.StripLineProperty, "StripLine");
			child.SetBinding(StripLineControl.StripLineRangeProperty, "StripLineRange");
			child.SetBinding(StyleProperty, CreateStripLineStyleBindingPath());
			child.SetBinding(Panel.ZIndexProperty, "Index");
		}
		string CreateStripLineStyleBindingPath() {
			// The path is chosen when a container is prepared, so changing IsPrinting later does
			// not restyle containers that already exist.
			string styleSelector = IsPrinting ? "PrintControlStyle" : "ControlStyle";
			return string.Join(".", new string[] { "StripLine", styleSelector });
		}
		internal void OnMouseEnter(StripLineControl stripLineControl) {
			View.StripLineMouseEnter(stripLineControl);
		}
		internal void OnMouseLeave(StripLineControl stripLineControl) {
			View.StripLineMouseLeave(stripLineControl);
		}
		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool IsPrinting {
			get { return (bool)GetValue(IsPrintingProperty); }
			set { SetValue(IsPrintingProperty, value); }
		}
	}
}
