/*
 * Turns mouse input on a thumb into three bubbling routed events: begin edit on left button down,
 * changing on each mouse move and finish edit on left button up. Each event carries the pointer's
 * X coordinate in the thumb's visual parent. GanttTaskInteractionControl handles these events to
 * drive the view's task edit. Losing mouse capture is reported straight to the view.
 */
using System.Windows;
using System.Windows.Input;

using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.Gantt
{
	/// <summary>
	/// Value is a horizontal pixel position relative to the thumb's visual parent, not a task
	/// value.
	/// </summary>
	public sealed class TaskValueChangingEventArgs : RoutedEventArgs
	{
		public double Value { get; }
		internal TaskValueChangingEventArgs(RoutedEvent routedEvent, object source, double value)
			: base(routedEvent, source) {
			Value = value;
		}
	}
	public class GanttTaskDragThumb : EventsTarget
	{
		/// <summary>
		/// All three events share TaskValueChangingEventHandler and bubble, so one ancestor can
		/// handle them for any thumb below it.
		/// </summary>
		public static readonly RoutedEvent TaskValueChangingEvent
			=  EventManager.RegisterRoutedEvent("TaskValueChanging", RoutingStrategy.Bubble, typeof(TaskValueChangingEventHandler), typeof(GanttTaskDragThumb));
		public static readonly RoutedEvent TaskValueBeginEditEvent
			=  EventManager.RegisterRoutedEvent("TaskValueBeginEdit", RoutingStrategy.Bubble, typeof(TaskValueChangingEventHandler), typeof(GanttTaskDragThumb));
		public static readonly RoutedEvent TaskValueFinishEditEvent
			=  EventManager.RegisterRoutedEvent("TaskValueFinishEdit", RoutingStrategy.Bubble, typeof(TaskValueChangingEventHandler), typeof(GanttTaskDragThumb));

		public static readonly DependencyProperty ThumbKindProperty;

		static GanttTaskDragThumb() {
			var registrator = DependencyPropertyRegistrator<GanttTaskDragThumb>.New()
				.Register(d => d.ThumbKind, out ThumbKindProperty, null);

			registrator.OverrideDefaultStyleKey();
		}

		public GanttTaskDragThumb() {

		}

		public event TaskValueChangingEventHandler TaskValueChanging
		{
			add { AddHandler(TaskValueChangingEvent, value); }
			remove { RemoveHandler(TaskValueChangingEvent, value); }
		}

		public event TaskValueChangingEventHandler TaskValueBeginEdit
		{
			add { AddHandler(TaskValueBeginEditEvent, value); }
			remove { RemoveHandler(TaskValueBeginEditEvent, value); }
		}

		public event TaskValueChangingEventHandler TaskValueFinishEdit
		{
			add { AddHandler(TaskValueFinishEditEvent, value); }
			remove { RemoveHandler(TaskValueFinishEditEvent, value); }
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseDown(e);
			RaiseDragDeltaEvent(TaskValueBeginEditEvent, e);
		}
		void RaiseDragDeltaEvent(RoutedEvent routedEvent, MouseEventArgs mouseEventArgs) {
			// VisualParent must be a UIElement; positions are taken relative to it, so all thumbs
			// in one panel report in the same coordinates.
			RaiseEvent(new TaskValueChangingEventArgs(routedEvent, this, mouseEventArgs.GetPosition((UIElement)VisualParent).X));
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			RaiseDragDeltaEvent(TaskValueChangingEvent, e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			base.OnMouseUp(e);
			RaiseDragDeltaEvent(TaskValueFinishEditEvent, e);
		}

		protected override void OnLostMouseCapture(MouseEventArgs e) {
			base.OnLostMouseCapture(e);
			// Passes the left button state on; when no view is found, nothing is done.
			this.View()?.ViewLostMouseCapture(e.LeftButton);
		}

		public TaskEditKind ThumbKind
		{
			get { return (TaskEditKind)GetValue(ThumbKindProperty); }
			set { SetValue(ThumbKindProperty, value); }
		}
	}
}
