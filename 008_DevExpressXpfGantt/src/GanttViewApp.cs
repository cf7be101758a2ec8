/*
 * Routes a Gantt node's resource-link reads and writes to helper types, passing this view along,
 * and defines an immutable record of a node's schedule, baseline and progress values.
 */
namespace DevExpress.Xpf.Gantt {
    using System;
    using System.Windows;
    using DevExpress.Data.TreeList;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.Native;
    using DevExpress.Xpf.Gantt.Native;
    using DevExpress.Xpf.Grid;

    public partial class GanttView : TreeListView {
        /// <summary>
        /// Returns nothing: reading here means asking the processor to refresh the node's links
        /// source.
        /// </summary>
        void ReadActualResourceLinks(GanttNode x) {
            ResourceLinksProcessor.UpdateNodeLinksSource(x);
        }
        /// <summary>
        /// The editable value comes from the editing helper, which receives this view as well as
        /// the node.
        /// </summary>
        object ReadEditableResourceLinks(GanttNode x) {
            return GanttViewEditingActions.GetEditableResourceLinks(this, x);
        }
        /// <summary>
        /// Counterpart of the editable read, handing the value back through the same helper.
        /// </summary>
        void WriteEditableResourceLinks(GanttNode node, object value) {
            GanttViewEditingActions.SetEditableResourceLinks(this, node, value);
        }
        /// <summary>
        /// Every field is readonly and set only in the constructor, so an instance cannot change
        /// after creation. Dates may be null, while durations and progress always hold a value.
        /// </summary>
        private sealed class NodeRollbackData {
            public readonly DateTime? StartDate;
            public readonly DateTime? FinishDate;
            public readonly TimeSpan Duration;
            public readonly DateTime? BaselineStartDate;
            public readonly DateTime? BaselineFinishDate;
            public readonly TimeSpan BaselineDuration;
            public readonly Double Progress;
            public NodeRollbackData(DateTime? startDate, DateTime? finishDate, TimeSpan duration, DateTime? baselineStartDate, DateTime? baselineFinishDate, TimeSpan baselineDuration, Double progress) {
                this.StartDate = startDate;
                this.FinishDate = finishDate;
                this.Duration = duration;
                this.BaselineStartDate = baselineStartDate;
                this.BaselineFinishDate = baselineFinishDate;
                this.BaselineDuration = baselineDuration;
                this.Progress = progress;
            }
        }
    }
}
