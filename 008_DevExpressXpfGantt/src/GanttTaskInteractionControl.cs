/*
 * Hosts a task's content and two adorner layers. The interaction adorner holds the drag thumbs and
 * is created or removed as ShowInteractionAdorner changes. The preview adorner is shown, updated
 * and hidden through the internal methods while a value is edited. Thumb events bubbling out of
 * the interaction adorner are caught here, marked handled and forwarded to the view as begin,
 * changing and finish calls, with the thumb and this control passed on at begin. Both adorners
 * take their height from an attachment target inside the content, and the preview's horizontal
 * extent and tooltip come from a TaskEditViewInfo.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Gantt.Localization;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Gantt {
	public class GanttTaskInteractionControl : ContentPresenter, ILogicalChildrenContainer {
		public static readonly DependencyProperty ShowInteractionAdornerProperty;

		static GanttTaskInteractionControl() {
			DependencyPropertyRegistrator<GanttTaskInteractionControl>.New()
				.Register(d => d.ShowInteractionAdorner, out ShowInteractionAdornerProperty, false, d => d.ShowInteractionAdornerChanged);
		}

		public GanttTaskInteractionControl() {
			this.previewAdornerContainer = new GanttAdornerContainer<GanttTaskInteractionControl, TaskPreviewControlBase>(this);
			this.interactionAdorner = new GanttAdornerContainer<GanttTaskInteractionControl, GanttTaskInteractionAdornerControl>(this);
		}

		readonly GanttAdornerContainer<GanttTaskInteractionControl, TaskPreviewControlBase> previewAdornerContainer;
		readonly GanttAdornerContainer<GanttTaskInteractionControl, GanttTaskInteractionAdornerControl> interactionAdorner;
		internal void ShowPreviewAdorner(TaskEditViewInfo viewInfo, TaskEditKind valueKind, GanttNode node) {
			// The preview control is created from the edit kind for this node, and the tooltip
			// content and layout are recomputed from the same viewInfo.
			previewAdornerContainer.Show(() => valueKind.CreatePreviewControl(node), true, null, control => CreateToolTipContent(control, viewInfo, valueKind, node), AdornerZOrder.Middle, finalSize => CalculatePreviewLayout(finalSize, viewInfo));
		}

		double GetAttachmentTargetHeight() {
			// Uses the element found that is flagged as a connector attachment target, and falls
			// back to this control's own rendered height when there is none.
			var border = LayoutHelper.FindElement(this, x => GanttConnector.GetIsAttachmentTarget(x));
			return border.Return(x => x.RenderSize.Height, () => RenderSize.Height);
		}

		Rect CalculatePreviewLayout(Size finalSize, TaskEditViewInfo viewInfo) {
			var height = GetAttachmentTargetHeight();
			// The preview starts at PreviewMinOffset and its width adds PreviewMaxOffset, floored
			// at zero; e.g. width 200, min 0 and max −60 give a rect starting at 0 that is 140
			// wide.
			return new Rect(viewInfo.PreviewMinOffset, 0, Math.Max(0, finalSize.Width - viewInfo.PreviewMinOffset + viewInfo.PreviewMaxOffset), height);
		}

		internal void UpdatePreviewAdorner(TaskEditViewInfo viewInfo, TaskEditKind valueKind, GanttNode node) {
			// The child update action is empty, so only the tooltip and layout are refreshed.
			previewAdornerContainer.Update((child) => { }, control => CreateToolTipContent(control, viewInfo, valueKind, node), finalSize => CalculatePreviewLayout(finalSize, viewInfo));
		}
		internal void HidePreviewAdorner() {
			previewAdornerContainer.Hide();
		}
		void BeginTaskValueEdit(object sender, TaskValueChangingEventArgs e) {
			// Marking the event handled stops the bubbling here, so ancestors do not also see the
			// same drag.
			e.Handled = true;
			this.View().TaskValueBeginEdit((GanttTaskDragThumb)e.OriginalSource, this, e.Value);
		}
		void TaskValueChanging(object sender, TaskValueChangingEventArgs e) {
			e.Handled = true;
			this.View().TaskValueChanging(e.Value);
		}
		void FinishTaskValueEdit(object sender, TaskValueChangingEventArgs e) {
			e.Handled = true;
			this.View().TaskValueFinishEdit(e.Value);
		}
		void SubscribeDragThumbEvents(GanttTaskInteractionAdornerControl eventsSource) {
			eventsSource.AddHandler(GanttTaskDragThumb.TaskValueChangingEvent, (TaskValueChangingEventHandler)TaskValueChanging);
			eventsSource.AddHandler(GanttTaskDragThumb.TaskValueBeginEditEvent, (TaskValueChangingEventHandler)BeginTaskValueEdit);
			eventsSource.AddHandler(GanttTaskDragThumb.TaskValueFinishEditEvent, (TaskValueChangingEventHandler)FinishTaskValueEdit);

			// Hooks the adorner to the first visual child of this presenter, or to null when it
			// has none.
			EventsSubscribe.Subscribe(eventsSource, VisualChildrenCount > 0 ? GetVisualChild(0) as FrameworkElement : null);
		}

		GanttTaskEditToolTipInfo CreateToolTipContent(System.Windows.UIElement visualChild, TaskEditViewInfo viewInfo, TaskEditKind editKind, GanttNode node) {
			// An empty node shows the localized new-task text instead of a name.
			var text = node.IsEmpty() ? GanttControlLocalizer.GetString(GanttControlStringId.NewTaskCreating) : node.Name;
			return new GanttTaskEditToolTipInfo(viewInfo.ToolTipContent, node, editKind, viewInfo.ToolTipHorizontalAlignment, visualChild, text, viewInfo.ToolTipHorizontalOffset);
		}

		void ShowInteractionAdornerChanged(bool show) {
			// On creation the adorner control gets its row handle and thumb subscriptions; its
			// height follows the attachment target and its width the full final size.
			this.interactionAdorner.UpdateVisibility(show, () => new GanttTaskInteractionAdornerControl(), true, (parent, child) => {
				parent.ProvideRowHandleForElement(child);
				parent.SubscribeDragThumbEvents(child);
			}, null, finalSize => new Rect(default(Point), new Size(finalSize.Width, GetAttachmentTargetHeight())));
		}

		internal void ProvideRowHandleForChild() {
			// Re-applies the row handle to the existing interaction adorner child and leaves the
			// tooltip and layout untouched.
			this.interactionAdorner.Update(x => this.ProvideRowHandleForElement(x), null, null);
		}

		/// <summary>
		/// These explicit implementations expose the protected logical child methods through the
		/// interface.
		/// </summary>
		void ILogicalChildrenContainer.AddLogicalChild(object child) {
			base.AddLogicalChild(child);
		}
		void ILogicalChildrenContainer.RemoveLogicalChild(object child) {
			base.RemoveLogicalChild(child);
		}
		public bool ShowInteractionAdorner
		{
			get { return (bool)GetValue(ShowInteractionAdornerProperty); }
			set { SetValue(ShowInteractionAdornerProperty, value); }
		}
	}

	/// <summary>
	/// Immutable description of one edit preview update: horizontal offsets for the preview rect, a
	/// scroll step, tooltip content and its placement.
	/// </summary>
	class TaskEditViewInfo {
		static public TaskEditViewInfo Empty
		{
			get
			{
				// Each read returns a new instance with zero offsets and scroll step, an empty
				// string as tooltip and left alignment.
				return new TaskEditViewInfo(0, 0, 0, string.Empty, System.Windows.HorizontalAlignment.Left);
			}
		}
		public double PreviewMinOffset { get; }
		public double PreviewMaxOffset { get; }
		public double ScrollStep { get; }
		public object ToolTipContent { get; }
		public System.Windows.HorizontalAlignment ToolTipHorizontalAlignment { get; }
		public double ToolTipHorizontalOffset { get; }

		public TaskEditViewInfo(double previewMinOffset, double previewMaxOffset, double scrollStep, object toolTipContent, System.Windows.HorizontalAlignment toolTipHorizontalAlignment, double toolTipHorizontalOffset = 0) {
			PreviewMinOffset = previewMinOffset;
			PreviewMaxOffset = previewMaxOffset;
			ScrollStep = scrollStep;
			ToolTipContent = toolTipContent;
			ToolTipHorizontalAlignment = toolTipHorizontalAlignment;
			ToolTipHorizontalOffset = toolTipHorizontalOffset;
		}
	}

	public class GanttTaskInteractionAdornerControl : Control<GanttTaskInteractionAdornerControl>  {
		public GanttTaskInteractionAdornerControl() {

		}
	}

	public class GanttConnectorInteractionAdornerControl : Control<GanttConnectorInteractionAdornerControl> {
		public GanttConnectorInteractionAdornerControl() {
		}
	}
}
