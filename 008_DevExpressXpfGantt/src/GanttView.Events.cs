/*
 * Exposes the Gantt view's public routed events and lets internal view code raise them and read
 * back what handlers changed. For each event, the public accessor adds or removes handlers through
 * the view's routed-event store, a protected virtual On method raises the event with RaiseEvent,
 * and an internal Raise method builds the arguments from its parameters, calls the On method, and
 * then copies the editable argument values back into its ref parameters. The Raise methods return
 * Handled when a handler set Handled on the arguments and Proceed otherwise, so a caller decides
 * what to do from that result together with the updated ref values. The drag-related events come
 * in groups of begin, in-progress, finished and canceled for start date, finish date, progress and
 * new-task drawing. The file also maps three fixed unbound column field names to resource binding
 * sources and wraps the ResourceMappings dependency property.
 */
namespace DevExpress.Xpf.Gantt {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Xaml;
    using DevExpress.Mvvm.Gantt;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Grid.Native;
    using DevExpress.Xpf.Gantt.Native;

    public partial class GanttView : TreeListView {
        /// <summary>
        /// Compares fieldName exactly and case-sensitively against three fixed unbound column names
        /// and returns the matching GanttRColumnBindingSource. Any other name falls to default and
        /// yields null, and a null fieldName matches no case either. Callers must therefore treat a
        /// null result as "not one of these resource columns" rather than as an error.
        /// </summary>
        internal static GanttRColumnBindingSource? GetRMappingByUnboundColumnFieldName(string fieldName) {
            switch(fieldName) {
                case "DX$GanttRName": return GanttRColumnBindingSource.Name;
                case "DX$GanttRKey": return GanttRColumnBindingSource.Key;
                case "DX$GanttRColor": return GanttRColumnBindingSource.Color;
                default: return null;
            }
        }
        /// <summary>
        /// CLR wrapper over ResourceMappingsProperty. WPF bindings, styles and XAML set a
        /// dependency property through SetValue directly and never pass through this setter, so
        /// code that must react to every change cannot live in these accessors. The attributes only
        /// supply the description key and category that property grids show.
        /// </summary>
        [
        Description("DevExpress.Xpf.Gantt.GanttView,ResourceMappings"),
        Category("Options Behavior")
        ]
        public GanttResourceMappings ResourceMappings {
            // If the stored value is null, the cast returns null without throwing, so readers must
            // allow for a missing mappings object.
            get { return (GanttResourceMappings)GetValue(ResourceMappingsProperty); }
            set { SetValue(ResourceMappingsProperty, value); }
        }

        #region +timescale
        /// <summary>
        /// Subscriptions go through AddHandler and RemoveHandler, so handlers are kept per routed
        /// event on this element rather than in a delegate field. The event can therefore be raised
        /// only through RaiseEvent, and every event in this file follows the same pattern.
        /// </summary>
        public event EventHandler<RequestTimescaleRulersEventArgs> RequestTimescaleRulers {
            add { AddHandler(RequestTimescaleRulersEvent, value); }
            remove { RemoveHandler(RequestTimescaleRulersEvent, value); }
        }
        /// <summary>
        /// Extension point for derived views. Each RaiseRequestTimescaleRulers call runs it before
        /// reading results back, so an override that skips the base call keeps handlers from
        /// running and leaves the arguments as they were built.
        /// </summary>
        [Api]
        protected virtual void OnRequestTimescaleRulers(RequestTimescaleRulersEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Hands the current rulers, both nonworking visibilities and the zoom span to handlers,
        /// then overwrites all three ref parameters with what the arguments hold afterward. zoom is
        /// input only. If no handler touches the arguments, the caller's variables end up with the
        /// values the arguments were built from.
        /// </summary>
        internal HandledEventResult RaiseRequestTimescaleRulers(ref List<TimescaleRuler> timescaleRulers, ref Visibility nonworkingDayVisibility, ref Visibility nonworkingTimeVisibility, TimeSpan zoom) {
            RequestTimescaleRulersEventArgs eventArgs = new RequestTimescaleRulersEventArgs(this, timescaleRulers, nonworkingDayVisibility, nonworkingTimeVisibility, zoom);
            OnRequestTimescaleRulers(eventArgs);
            timescaleRulers = eventArgs.TimescaleRulers;
            nonworkingDayVisibility = eventArgs.NonworkingDayVisibility;
            nonworkingTimeVisibility = eventArgs.NonworkingTimeVisibility;
            // Handled maps to HandledEventResult.Handled and anything else to Proceed. The
            // copy-back above runs in both cases, so callers see a handler's changes even when
            // that handler also marked the event handled.
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion
        #region +AddingNewPredecessorLink
        public event EventHandler<AddingNewPredecessorLinkEventArgs> AddingNewPredecessorLink {
            add { AddHandler(AddingNewPredecessorLinkEvent, value); }
            remove { RemoveHandler(AddingNewPredecessorLinkEvent, value); }
        }
        [Api]
        protected virtual void OnAddingNewPredecessorLink(AddingNewPredecessorLinkEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// newPredecessorLink goes in as the candidate link object and comes back as whatever
        /// NewPredecessorLink holds after handlers ran, so a replacement object set on the
        /// arguments reaches the caller. task, predecessorTask and linkType are inputs only and are
        /// not read back.
        /// </summary>
        internal HandledEventResult RaiseAddingNewPredecessorLink(ref object newPredecessorLink, object task, object predecessorTask, PredecessorLinkType linkType) {
            AddingNewPredecessorLinkEventArgs eventArgs = new AddingNewPredecessorLinkEventArgs(this, newPredecessorLink, task, predecessorTask, linkType);
            OnAddingNewPredecessorLink(eventArgs);
            newPredecessorLink = eventArgs.NewPredecessorLink;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion
        #region +AddingNewResourceLink
        public event EventHandler<AddingNewResourceLinkEventArgs> AddingNewResourceLink {
            add { AddHandler(AddingNewResourceLinkEvent, value); }
            remove { RemoveHandler(AddingNewResourceLinkEvent, value); }
        }
        [Api]
        protected virtual void OnAddingNewResourceLink(AddingNewResourceLinkEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Same shape as the predecessor-link version: newResourceLink is read back after handlers
        /// run. task, resource and allocationPercentage are inputs only, so a handler cannot change
        /// the percentage the caller uses through this call.
        /// </summary>
        internal HandledEventResult RaiseAddingNewResourceLink(ref object newResourceLink, object task, object resource, double allocationPercentage) {
            AddingNewResourceLinkEventArgs eventArgs = new AddingNewResourceLinkEventArgs(this, newResourceLink, task, resource, allocationPercentage);
            OnAddingNewResourceLink(eventArgs);
            newResourceLink = eventArgs.NewResourceLink;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion
        #region +TasksScheduled
        public event EventHandler<TasksScheduledEventArgs> TasksScheduled {
            add { AddHandler(TasksScheduledEvent, value); }
            remove { RemoveHandler(TasksScheduledEvent, value); }
        }
        [Api]
        protected virtual void OnTasksScheduled(TasksScheduledEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// The invalid predecessor links are passed as a ReadOnlyCollection, so handlers can
        /// inspect them but cannot add or remove items through it. rollbackChanges is the only
        /// value read back, and it is read independently of Handled, so a handler may request a
        /// rollback and mark the event handled at the same time.
        /// </summary>
        internal HandledEventResult RaiseTasksScheduled(ReadOnlyCollection<object> invalidPredecessorLinks, ref bool rollbackChanges) {
            TasksScheduledEventArgs eventArgs = new TasksScheduledEventArgs(this, invalidPredecessorLinks, rollbackChanges);
            OnTasksScheduled(eventArgs);
            rollbackChanges = eventArgs.RollbackChanges;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion
        #region +CalculateSummaryTaskProgress && CalculateSummaryTaskStartDate && CalculateSummaryTaskFinishDate
        public event EventHandler<CalculateSummaryTaskProgressEventArgs> CalculateSummaryTaskProgress {
            add { AddHandler(CalculateSummaryTaskProgressEvent, value); }
            remove { RemoveHandler(CalculateSummaryTaskProgressEvent, value); }
        }
        [Api]
        protected virtual void OnCalculateSummaryTaskProgress(CalculateSummaryTaskProgressEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// progress is both the starting value and the result. Whatever Progress holds after
        /// handlers run is written back, and the return value separately tells the caller whether a
        /// handler claimed the calculation.
        /// </summary>
        internal HandledEventResult RaiseCalculateSummaryTaskProgress(TreeListNode node, ref double progress) {
            CalculateSummaryTaskProgressEventArgs eventArgs = new CalculateSummaryTaskProgressEventArgs(this, node, progress);
            OnCalculateSummaryTaskProgress(eventArgs);
            progress = eventArgs.Progress;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        /// <summary>
        /// Summary bounds use their own event, separate from summary progress, so a handler can
        /// customize dates without touching progress.
        /// </summary>
        public event EventHandler<CalculateSummaryTaskBoundsEventArgs> CalculateSummaryTaskBounds {
            add { AddHandler(CalculateSummaryTaskBoundsEvent, value); }
            remove { RemoveHandler(CalculateSummaryTaskBoundsEvent, value); }
        }
        [Api]
        protected virtual void OnCalculateSummaryTaskBounds(CalculateSummaryTaskBoundsEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Both dates are read back after handlers run, each independently of the other. A handler
        /// may change only the finish date and leave the start date as it arrived.
        /// </summary>
        internal HandledEventResult RaiseCalculateSummaryTaskBounds(TreeListNode node, ref DateTime startDate, ref DateTime finishDate) {
            CalculateSummaryTaskBoundsEventArgs eventArgs = new CalculateSummaryTaskBoundsEventArgs(this, node, startDate, finishDate);
            OnCalculateSummaryTaskBounds(eventArgs);
            startDate = eventArgs.StartDate;
            finishDate = eventArgs.FinishDate;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion
        #region QueryKeepTasksLinked
        public event EventHandler<QueryKeepTasksLinkedEventArgs> QueryKeepTasksLinked {
            add { AddHandler(QueryKeepTasksLinkedEvent, value); }
            remove { RemoveHandler(QueryKeepTasksLinkedEvent, value); }
        }
        [Api]
        protected virtual void OnQueryKeepTasksLinked(QueryKeepTasksLinkedEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// predecessorLink, predecessor and successor are inputs only; keepLinked is the single
        /// value read back. The caller's initial keepLinked is the answer when no handler changes
        /// it.
        /// </summary>
        internal HandledEventResult RaiseQueryKeepTasksLinked(object predecessorLink, TreeListNode predecessor, TreeListNode successor, ref bool keepLinked) {
            QueryKeepTasksLinkedEventArgs eventArgs = new QueryKeepTasksLinkedEventArgs(this, predecessorLink, predecessor, successor, keepLinked);
            OnQueryKeepTasksLinked(eventArgs);
            keepLinked = eventArgs.KeepLinked;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion QueryKeepTasksLinked
        #region QueryAllowScheduleTask
        public event EventHandler<QueryAllowScheduleTaskEventArgs> QueryAllowScheduleTask {
            add { AddHandler(QueryAllowScheduleTaskEvent, value); }
            remove { RemoveHandler(QueryAllowScheduleTaskEvent, value); }
        }
        [Api]
        protected virtual void OnQueryAllowScheduleTask(QueryAllowScheduleTaskEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// allowSchedule arrives with the caller's default and is overwritten with the argument's
        /// value after handlers run, so leaving it untouched keeps the default.
        /// </summary>
        internal HandledEventResult RaiseQueryAllowScheduleTask(TreeListNode node, ref bool allowSchedule) {
            QueryAllowScheduleTaskEventArgs eventArgs = new QueryAllowScheduleTaskEventArgs(this, node, allowSchedule);
            OnQueryAllowScheduleTask(eventArgs);
            allowSchedule = eventArgs.AllowSchedule;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion QueryAllowScheduleTask
        #region QueryAllowPredecessorLinkEdit
        public event EventHandler<QueryAllowPredecessorLinkEditEventArgs> QueryAllowPredecessorLinkEdit {
            add { AddHandler(QueryAllowPredecessorLinkEditEvent, value); }
            remove { RemoveHandler(QueryAllowPredecessorLinkEditEvent, value); }
        }
        [Api]
        protected virtual void OnQueryAllowPredecessorLinkEdit(QueryAllowPredecessorLinkEditEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// The link, both nodes and the link type are inputs. allowEdit and allowDelete are read
        /// back as two separate flags, so a handler can, for example, allow editing but forbid
        /// deleting by setting AllowEdit to true and AllowDelete to false.
        /// </summary>
        internal HandledEventResult RaiseQueryAllowPredecessorLinkEdit(object predecessorLink, TreeListNode predecessor, TreeListNode successor, PredecessorLinkType linkType, ref bool allowEdit, ref bool allowDelete) {
            QueryAllowPredecessorLinkEditEventArgs eventArgs = new QueryAllowPredecessorLinkEditEventArgs(this, predecessorLink, predecessor, successor, linkType, allowEdit, allowDelete);
            OnQueryAllowPredecessorLinkEdit(eventArgs);
            allowEdit = eventArgs.AllowEdit;
            allowDelete = eventArgs.AllowDelete;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion QueryAllowPredecessorLinkEdit
        #region QueryAllowPredecessorEdit
        public event EventHandler<QueryAllowPredecessorEditEventArgs> QueryAllowPredecessorEdit {
            add { AddHandler(QueryAllowPredecessorEditEvent, value); }
            remove { RemoveHandler(QueryAllowPredecessorEditEvent, value); }
        }
        [Api]
        protected virtual void OnQueryAllowPredecessorEdit(QueryAllowPredecessorEditEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// visibleConnectorThumbKind is passed in and read back, so the caller uses whatever
        /// ConnectorThumbKind a handler leaves on the arguments.
        /// </summary>
        internal HandledEventResult RaiseQueryAllowPredecessorEdit(TreeListNode node, TreeListNode predecessor, ref ConnectorThumbKind visibleConnectorThumbKind) {
            QueryAllowPredecessorEditEventArgs eventArgs = new QueryAllowPredecessorEditEventArgs(this, node, predecessor, visibleConnectorThumbKind);
            OnQueryAllowPredecessorEdit(eventArgs);
            visibleConnectorThumbKind = eventArgs.VisibleConnectorThumbKind;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion QueryAllowPredecessorEdit
        #region TaskMove
        public event EventHandler<BeginTaskMoveEventArgs> BeginTaskMove {
            add { AddHandler(BeginTaskMoveEvent, value); }
            remove { RemoveHandler(BeginTaskMoveEvent, value); }
        }
        [Api]
        protected virtual void OnBeginTaskMove(BeginTaskMoveEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// The begin events carry only the node and read nothing back. Their only output is the
        /// Handled or Proceed result.
        /// </summary>
        internal HandledEventResult RaiseBeginTaskMove(TreeListNode node) {
            BeginTaskMoveEventArgs eventArgs = new BeginTaskMoveEventArgs(this, node);
            OnBeginTaskMove(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskMovingEventArgs> TaskMoving {
            add { AddHandler(TaskMovingEvent, value); }
            remove { RemoveHandler(TaskMovingEvent, value); }
        }
        [Api]
        protected virtual void OnTaskMoving(TaskMovingEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// startDate is in-out. For example, a caller passing 9:00 whose handler sets StartDate to
        /// 10:00 gets 10:00 back in startDate, with Proceed unless Handled was also set.
        /// </summary>
        internal HandledEventResult RaiseTaskMoving(TreeListNode node, ref DateTime startDate) {
            TaskMovingEventArgs eventArgs = new TaskMovingEventArgs(this, node, startDate);
            OnTaskMoving(eventArgs);
            startDate = eventArgs.StartDate;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskMovedEventArgs> TaskMoved {
            add { AddHandler(TaskMovedEvent, value); }
            remove { RemoveHandler(TaskMovedEvent, value); }
        }
        [Api]
        protected virtual void OnTaskMoved(TaskMovedEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Both startDate and cancel are read back. cancel is separate from Handled, so the caller
        /// must check both: a handler can cancel the move without marking the event handled, or the
        /// reverse.
        /// </summary>
        internal HandledEventResult RaiseTaskMoved(TreeListNode node, ref DateTime startDate, ref bool cancel) {
            TaskMovedEventArgs eventArgs = new TaskMovedEventArgs(this, node, startDate, cancel);
            OnTaskMoved(eventArgs);
            startDate = eventArgs.StartDate;
            cancel = eventArgs.Cancel;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskMoveCanceledEventArgs> TaskMoveCanceled {
            add { AddHandler(TaskMoveCanceledEvent, value); }
            remove { RemoveHandler(TaskMoveCanceledEvent, value); }
        }
        [Api]
        protected virtual void OnTaskMoveCanceled(TaskMoveCanceledEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Carries only the node and reads nothing back; the result reflects only whether a handler
        /// set Handled.
        /// </summary>
        internal HandledEventResult RaiseTaskMoveCanceled(TreeListNode node) {
            TaskMoveCanceledEventArgs eventArgs = new TaskMoveCanceledEventArgs(this, node);
            OnTaskMoveCanceled(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion TaskMove
        #region TaskFinishDateMove
        public event EventHandler<BeginTaskFinishDateMoveEventArgs> BeginTaskFinishDateMove {
            add { AddHandler(BeginTaskFinishDateMoveEvent, value); }
            remove { RemoveHandler(BeginTaskFinishDateMoveEvent, value); }
        }
        [Api]
        protected virtual void OnBeginTaskFinishDateMove(BeginTaskFinishDateMoveEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Finish-date counterpart of RaiseBeginTaskMove, with the node as its only input.
        /// </summary>
        internal HandledEventResult RaiseBeginTaskFinishDateMove(TreeListNode node) {
            BeginTaskFinishDateMoveEventArgs eventArgs = new BeginTaskFinishDateMoveEventArgs(this, node);
            OnBeginTaskFinishDateMove(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskFinishDateMovingEventArgs> TaskFinishDateMoving {
            add { AddHandler(TaskFinishDateMovingEvent, value); }
            remove { RemoveHandler(TaskFinishDateMovingEvent, value); }
        }
        [Api]
        protected virtual void OnTaskFinishDateMoving(TaskFinishDateMovingEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// finishDate is in-out in the same way startDate is for RaiseTaskMoving.
        /// </summary>
        internal HandledEventResult RaiseTaskFinishDateMoving(TreeListNode node, ref DateTime finishDate) {
            TaskFinishDateMovingEventArgs eventArgs = new TaskFinishDateMovingEventArgs(this, node, finishDate);
            OnTaskFinishDateMoving(eventArgs);
            finishDate = eventArgs.FinishDate;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskFinishDateMovedEventArgs> TaskFinishDateMoved {
            add { AddHandler(TaskFinishDateMovedEvent, value); }
            remove { RemoveHandler(TaskFinishDateMovedEvent, value); }
        }
        [Api]
        protected virtual void OnTaskFinishDateMoved(TaskFinishDateMovedEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// finishDate and cancel are read back separately from Handled, as in RaiseTaskMoved.
        /// </summary>
        internal HandledEventResult RaiseTaskFinishDateMoved(TreeListNode node, ref DateTime finishDate, ref bool cancel) {
            TaskFinishDateMovedEventArgs eventArgs = new TaskFinishDateMovedEventArgs(this, node, finishDate, cancel);
            OnTaskFinishDateMoved(eventArgs);
            finishDate = eventArgs.FinishDate;
            cancel = eventArgs.Cancel;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<TaskFinishDateMoveCanceledEventArgs> TaskFinishDateMoveCanceled {
            add { AddHandler(TaskFinishDateMoveCanceledEvent, value); }
            remove { RemoveHandler(TaskFinishDateMoveCanceledEvent, value); }
        }
        [Api]
        protected virtual void OnTaskFinishDateMoveCanceled(TaskFinishDateMoveCanceledEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Reads nothing back; only Handled influences the result.
        /// </summary>
        internal HandledEventResult RaiseTaskFinishDateMoveCanceled(TreeListNode node) {
            TaskFinishDateMoveCanceledEventArgs eventArgs = new TaskFinishDateMoveCanceledEventArgs(this, node);
            OnTaskFinishDateMoveCanceled(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion TaskFinishDateMove
        #region Progress
        public event EventHandler<BeginProgressMoveEventArgs> BeginProgressMove {
            add { AddHandler(BeginProgressMoveEvent, value); }
            remove { RemoveHandler(BeginProgressMoveEvent, value); }
        }
        [Api]
        protected virtual void OnBeginProgressMove(BeginProgressMoveEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Progress counterpart of the begin events; the node is the only input.
        /// </summary>
        internal HandledEventResult RaiseBeginProgressMove(TreeListNode node) {
            BeginProgressMoveEventArgs eventArgs = new BeginProgressMoveEventArgs(this, node);
            OnBeginProgressMove(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<ProgressMovingEventArgs> ProgressMoving {
            add { AddHandler(ProgressMovingEvent, value); }
            remove { RemoveHandler(ProgressMovingEvent, value); }
        }
        [Api]
        protected virtual void OnProgressMoving(ProgressMovingEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// progress is in-out: the value on the arguments after handlers run replaces the caller's
        /// value, whether or not Handled was set.
        /// </summary>
        internal HandledEventResult RaiseProgressMoving(TreeListNode node, ref double progress) {
            ProgressMovingEventArgs eventArgs = new ProgressMovingEventArgs(this, node, progress);
            OnProgressMoving(eventArgs);
            progress = eventArgs.Progress;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<ProgressMovedEventArgs> ProgressMoved {
            add { AddHandler(ProgressMovedEvent, value); }
            remove { RemoveHandler(ProgressMovedEvent, value); }
        }
        [Api]
        protected virtual void OnProgressMoved(ProgressMovedEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// progress and cancel are both read back, and cancel is independent of the Handled result.
        /// </summary>
        internal HandledEventResult RaiseProgressMoved(TreeListNode node, ref double progress, ref bool cancel) {
            ProgressMovedEventArgs eventArgs = new ProgressMovedEventArgs(this, node, progress, cancel);
            OnProgressMoved(eventArgs);
            progress = eventArgs.Progress;
            cancel = eventArgs.Cancel;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<ProgressMoveCanceledEventArgs> ProgressMoveCanceled {
            add { AddHandler(ProgressMoveCanceledEvent, value); }
            remove { RemoveHandler(ProgressMoveCanceledEvent, value); }
        }
        [Api]
        protected virtual void OnProgressMoveCanceled(ProgressMoveCanceledEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Carries only the node; the return value is the sole output.
        /// </summary>
        internal HandledEventResult RaiseProgressMoveCanceled(TreeListNode node) {
            ProgressMoveCanceledEventArgs eventArgs = new ProgressMoveCanceledEventArgs(this, node);
            OnProgressMoveCanceled(eventArgs);
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }
        #endregion Progress
        #region NewTaskDrawing
        public event EventHandler<BeginNewTaskDrawEventArgs> BeginNewTaskDraw {
            add { AddHandler(BeginNewTaskDrawEvent, value); }
            remove { RemoveHandler(BeginNewTaskDrawEvent, value); }
        }
        [Api]
        protected virtual void OnBeginNewTaskDraw(BeginNewTaskDrawEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// Drawing a new task has no node yet, so only the proposed start date is passed. It is
        /// read back, which lets a handler move the start before drawing continues.
        /// </summary>
        internal HandledEventResult RaiseBeginNewTaskDraw(ref DateTime startDate) {
            BeginNewTaskDrawEventArgs eventArgs = new BeginNewTaskDrawEventArgs(this, startDate);
            OnBeginNewTaskDraw(eventArgs);
            startDate = eventArgs.StartDate;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<NewTaskDrawingEventArgs> NewTaskDrawing {
            add { AddHandler(NewTaskDrawingEvent, value); }
            remove { RemoveHandler(NewTaskDrawingEvent, value); }
        }
        [Api]
        protected virtual void OnNewTaskDrawing(NewTaskDrawingEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// startDate is input only at this stage, while finishDate is in-out, so handlers can
        /// adjust the end being drawn but not the start.
        /// </summary>
        internal HandledEventResult RaiseNewTaskDrawing(DateTime startDate, ref DateTime finishDate) {
            NewTaskDrawingEventArgs eventArgs = new NewTaskDrawingEventArgs(this, startDate, finishDate);
            OnNewTaskDrawing(eventArgs);
            finishDate = eventArgs.FinishDate;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<NewTaskDrawnEventArgs> NewTaskDrawn {
            add { AddHandler(NewTaskDrawnEvent, value); }
            remove { RemoveHandler(NewTaskDrawnEvent, value); }
        }
        [Api]
        protected virtual void OnNewTaskDrawn(NewTaskDrawnEventArgs e) {
            RaiseEvent(e);
        }
        /// <summary>
        /// finishDate and cancel are read back, and cancel is independent of Handled. startDate is
        /// again input only.
        /// </summary>
        internal HandledEventResult RaiseNewTaskDrawn(DateTime startDate, ref DateTime finishDate, ref bool cancel) {
            NewTaskDrawnEventArgs eventArgs = new NewTaskDrawnEventArgs(this, startDate, finishDate, cancel);
            OnNewTaskDrawn(eventArgs);
            finishDate = eventArgs.FinishDate;
            cancel = eventArgs.Cancel;
            return !eventArgs.Handled ? HandledEventResult.Proceed : HandledEventResult.Handled;
        }

        public event EventHandler<NewTaskDrawCanceledEventArgs> NewTaskDrawCanceled {
            add { AddHandler(NewTaskDrawCanceledEvent, value); }
            remove { RemoveHandler(NewTaskDrawCanceledEvent, value); }
        }
        /// <summary>
        /// Raises NewTaskDrawCanceled with the given arguments. Nothing is read back here, so any
        /// value a handler sets stays on e for whoever created it to inspect.
        /// </summary>
        [Api]
        protected virtual void OnNewTaskDrawCanceled(NewTaskDrawCanceledEventArgs e) {
            RaiseEvent(e);
        }
        #endregion NewTaskDrawing
    }
}
