/*
 * Handles progress editing on a task bar. The drag position is clamped to the task's dates and
 * turned into a fraction of the task length. That fraction feeds the preview and tooltip during
 * the drag and becomes the committed progress, and the view raises its progress events along the
 * way.
 */
namespace DevExpress.Xpf.Gantt.Native {
	using System;
	sealed class ProgressEditingStrategy : GanttEditingStrategyBase<double> {
		public static IGanttEditingStrategy Instance = new ProgressEditingStrategy();
		ProgressEditingStrategy() { }
		System.DateTime CalculateDragDate(EditInfo editInfo) {
			return DateTimeExtensions.Max(DateTimeExtensions.Min(editInfo.DragDate(), editInfo.FinishDate()), editInfo.StartDate());
		}
		double CalculateProgress(EditInfo editInfo, System.DateTime dragDate, double taskLength) {
			var actualDistance = editInfo.DistanceToStart(dragDate);
			// The result is clamped to [0, 1] and rounded to two places; e.g. distance 37 over
			// length 120 gives 0.3083, stored as 0.31.
			return Math.Round(Math.Max(0d, Math.Min(1d, actualDistance / taskLength)), 2);
		}
		protected override TaskEditViewInfo CalculateViewInfo(EditInfo editInfo) {
			var taskLength = editInfo.TaskLength();
			if (!taskLength.HasValue)
				return TaskEditViewInfo.Empty;
			var dragDate = CalculateDragDate(editInfo);
			var offset = editInfo.CalculateScrollOffset(dragDate);
			var progress = CalculateProgress(editInfo, editInfo.CorrectDateTime(dragDate, offset), taskLength.Value);
			// Handlers may change progress by ref, and the preview and tooltip then use the
			// changed value.
			editInfo.View.RaiseProgressMoving(editInfo.Node, ref progress);
			// A negative offset shrinks the preview to the completed part; e.g. length 200 at
			// progress 0.7 gives −60.
			var maxPreviewOffset = (progress - 1) * taskLength.Value;
			return new TaskEditViewInfo(0d, maxPreviewOffset, offset, progress, System.Windows.HorizontalAlignment.Right);
		}
		protected override void RaiseBeginValueEdit(EditInfo editInfo) {
			editInfo.View.RaiseBeginProgressMove(editInfo.Node);
		}
		protected override double CalculateEditValue(EditInfo editInfo) {
			var length = editInfo.TaskLength();
			// Without a task length, the node's current progress is kept.
			if (!length.HasValue)
				return editInfo.Node.Progress;
			var dragDate = CalculateDragDate(editInfo);
			return CalculateProgress(editInfo, editInfo.CoerceDateTimeByVisibleRange(dragDate), length.Value);
		}
		protected override void EditValue(GanttView view, double value) {
			view.ChangeCurrentTaskProgress(value);
		}
		protected override void RaiseValueEdited(EditInfo editInfo, ref double value, ref bool cancel) {
			editInfo.View.RaiseProgressMoved(editInfo.Node, ref value, ref cancel);
		}
		protected override void RaiseCancelEdit(GanttView view, GanttNode node) {
			view.RaiseProgressMoveCanceled(node);
		}
	}
}
