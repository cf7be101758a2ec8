/*
 * Connects the view's rule and strip-line collections to item sources. It snapshots task values
 * when a row edit starts, so a failed commit can be rolled back, and turns cell edits into date
 * and duration updates. Scheduling and deletion requests go through
 * deleteAndScheduleAction.DoOrPostpone, and OnUpdateUnlocked later runs any pending end-of-update
 * action and then calls DoIfPostponed. It also converts between timeline pixels and dates, and
 * estimates a typical workday length from the working-time and workday rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Gantt {
	public partial class GanttView : TreeListView {
		/// <summary>
		/// Hands the new source to the generic items behavior. The factory lambda builds a plain
		/// WorkdayRule for each generated item, and the last argument passes the view's existing
		/// WorkdayRules collection.
		/// </summary>
		static void WorkdayRulesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, WorkdayRule>.OnItemsSourcePropertyChanged(d, e,
				WorkdayRulesAttachedBehaviorProperty, WorkdayRuleTemplateProperty, WorkdayRuleTemplateSelectorProperty, null,
				x => x.WorkdayRules,
				_ => new WorkdayRule(),
				null, null, ((GanttView)d).WorkdayRules);
		}
		static void WorkdayRuleTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, WorkdayRule>.OnItemsGeneratorTemplatePropertyChanged(d, e, WorkdayRulesAttachedBehaviorProperty);
		}

		static void WorkingTimeRulesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, WorkingTimeRule>.OnItemsSourcePropertyChanged(d, e,
				WorkingTimeRulesAttachedBehaviorProperty, WorkingTimeRuleTemplateProperty, WorkingTimeRuleTemplateSelectorProperty, null,
				x => x.WorkingTimeRules,
				_ => new WorkingTimeRule(),
				null, null, ((GanttView)d).WorkingTimeRules);
		}
		static void WorkingTimeRuleTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, WorkingTimeRule>.OnItemsGeneratorTemplatePropertyChanged(d, e, WorkingTimeRulesAttachedBehaviorProperty);
		}

		static void OnTaskTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			UpdateActualPrintTaskTemplate(d as GanttView);
		}
		/// <summary>
		/// The print template wins if one is set. If there is none and a print selector exists, the
		/// template is left null so the selector decides. Otherwise the task template is used. For
		/// example, with only PrintTaskContentTemplateSelector set, the template becomes null and
		/// the selector becomes the print selector.
		/// </summary>
		static void UpdateActualPrintTaskTemplate(GanttView view) {
			view.ActualPrintTaskContentTemplate = view.PrintTaskContentTemplate ?? (view.PrintTaskContentTemplateSelector == null ? view.TaskContentTemplate : null);
			view.ActualPrintTaskContentTemplateSelector = view.PrintTaskContentTemplateSelector ?? view.TaskContentTemplateSelector;
		}

		/// <summary>
		/// Unlike the rule sources, no existing collection is passed here, and the factory creates
		/// StripLine items for the StripLineBase collection.
		/// </summary>
		static void StripLinesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, StripLineBase>.OnItemsSourcePropertyChanged(d, e,
				StripLinesAttachedBehaviorProperty, StripLineTemplateProperty, StripLineTemplateSelectorProperty, null,
				x => x.StripLines,
				_ => new StripLine());
		}
		static void StripLineTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ItemsAttachedBehaviorCore<GanttView, StripLineBase>.OnItemsGeneratorTemplatePropertyChanged(d, e, StripLinesAttachedBehaviorProperty);
		}

		/// <summary>
		/// Durations are recalculated only when the new value is a RuleCollectionBase of the given
		/// item type that is not initializing. A null value, a different type or a collection that
		/// is still initializing leaves the durations as they are.
		/// </summary>
		static void RulesCollectionChanged<TCollectionItem>(DependencyObject d, DependencyPropertyChangedEventArgs e) where TCollectionItem : Freezable {
			RuleCollectionBase<TCollectionItem> collection = e.NewValue as RuleCollectionBase<TCollectionItem>;
			if(collection != null && collection.IsInitializing == false) {
				((GanttView)d).UpdateDurationCalculatorAndDurations();
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public MarkedTimeIntervalCollection MarkedTimeIntervals { get; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public StripLineIntervalCollection StripLineIntervals { get; }

		/// <summary>
		/// Any change to the strip-line collection refreshes the marked intervals that the
		/// timescale draws.
		/// </summary>
		static void OnStripLinesCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((GanttView)d).TimescaleController.UpdateMarkedTimeIntervals();
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GanttCursors Cursors { get; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ActualUseResourcesAsTaskContent {
			get {
				return actualUseResourcesAsTaskContent;
			}
			// The equality check keeps a repeated assignment of the same value from raising
			// PropertyChanged.
			internal set {
				if(this.actualUseResourcesAsTaskContent == value)
					return;
				this.actualUseResourcesAsTaskContent = value;
				RaisePropertyChanged("ActualUseResourcesAsTaskContent");
			}
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IList EditableResourceLinks {
			get {
				return editableResourceLinks;
			}
			// The comparison is by reference, so assigning a different list with the same contents
			// still raises the notification.
			internal set {
				if(editableResourceLinks == value)
					return;
				editableResourceLinks = value;
				RaisePropertyChanged("EditableResourceLinks");
			}
		}


		void OnResourcesSourceUpdate() {
			this.UpdateActualUseResourcesAsTaskContent();
		}

		void OnResourceLinksSourceUpdate() {
			this.UpdateActualUseResourcesAsTaskContent();
		}

		/// <summary>
		/// The invalid-connector pass runs only when the check reports that the connectors are out
		/// of date.
		/// </summary>
		void OnPredecessorLinksSourceUpdate() {
			if(this.InvalidConnectorsInvalidated())
				this.UpdateInvalidConnectors();
		}

		public event EventHandler<QueryAllowedTaskEditActionEventArgs> QueryAllowedTaskEditAction {
			add {
				AddHandler(QueryAllowedTaskEditActionEvent, value);
			}
			remove {
				RemoveHandler(QueryAllowedTaskEditActionEvent, value);
			}
		}


		[Api]
		protected virtual void OnQueryAllowedTaskEditAction(QueryAllowedTaskEditActionEventArgs e) {
			RaiseEvent(e);
		}

		/// <summary>
		/// The arguments carry this view, the node and the proposed actions; handlers receive them
		/// through the routed event raised in OnQueryAllowedTaskEditAction.
		/// </summary>
		internal void RaiseQueryAllowedTaskEditAction(GanttNode node, TaskEditActions actions) {
			OnQueryAllowedTaskEditAction(new QueryAllowedTaskEditActionEventArgs(this, node, actions));
		}


		/// <summary>
		/// Both the children-property update and the selector change rebuild the task child-node
		/// selector data, which ActualChildNodesPath and ActualChildNodesSelector then read.
		/// </summary>
		protected internal override void ChildrenPropertyUpdate() {
			UpdateActualTaskChildNodesSelector();
		}
		protected internal override void OnChildNodesSelectorChanged() {
			UpdateActualTaskChildNodesSelector();
		}
		internal override string ActualChildNodesPath() {
			return TaskChildNodesSelectorData.Path;
		}
		internal override IChildNodesSelector ActualChildNodesSelector() {
			return TaskChildNodesSelectorData.Selector;
		}

		internal override void OnKeyFieldNameChanged(string fieldName) {
			UpdateActualTaskKeyFieldName();
		}
		/// <summary>
		/// The task key mapping takes precedence; a null or empty mapped name falls back to
		/// SelfKeyFieldName.
		/// </summary>
		internal override string ActualKeyFieldName() {
			if(!string.IsNullOrEmpty(this.ActualTaskKeyFieldName()))
				return this.ActualTaskKeyFieldName();
			return SelfKeyFieldName;
		}
		internal override void OnParentFieldNameChanged(string fieldName) {
			UpdateActualTaskParentFieldName();
		}
		/// <summary>
		/// Unlike the key field, the parent field has no fallback and comes only from the task
		/// mapping.
		/// </summary>
		internal override string ActualParentFieldName() {
			return this.ActualTaskParentFieldName();
		}

		/// <summary>
		/// The task mappings are refreshed for the new derivation mode before the base handler
		/// runs.
		/// </summary>
		internal override void OnItemsSourceModeChanged() {
			this.UpdateAllMappingsOnTreeDerivationModeChanged();
			base.OnItemsSourceModeChanged();
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ScheduleDependentNodes(TreeListNode node) {
			ScheduleDependentTasks(node);
		}
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ScheduleNode(TreeListNode node) {
			ScheduleTask(node);
		}

		/// <summary>
		/// Does nothing when deletion is not allowed or no node has focus. Otherwise the deletion
		/// joins the queued delete-and-schedule data through DeleteTask.
		/// </summary>
		internal override void DeleteFocusedRowCommand() {
			if(!CanDeleteFocusedRow())
				return;
			TreeListNode node = FocusedNode;
			if(node != null)
				DeleteTask(node);
		}

		/// <summary>
		/// A null node throws in Guard, and a node that is not a GanttNode fails the cast. If the
		/// NodesToScheduleDependentNodes list is null, the request is dropped without an error.
		/// </summary>
		public void ScheduleDependentTasks(TreeListNode node) {
			Guard.ArgumentNotNull(node, "node");
			deleteAndScheduleAction.DoOrPostpone(data => {
				data.ScheduleData.NodesToScheduleDependentNodes?.Add((GanttNode)node);
				return data;
			});
		}
		public void ScheduleTask(TreeListNode node) {
			Guard.ArgumentNotNull(node, "node");
			deleteAndScheduleAction.DoOrPostpone(data => {
				data.ScheduleData.NodesToSchedule?.Add((GanttNode)node);
				return data;
			});
		}
		/// <summary>
		/// Replaces only the scheduling part with ScheduleActionData.All and carries the pending
		/// NodesToDelete into the new data.
		/// </summary>
		public void ScheduleAll() {
			deleteAndScheduleAction.DoOrPostpone(data => new DeleteAndScheduleActionData(ScheduleActionData.All, data.NodesToDelete));
		}
		/// <summary>
		/// Unlike the schedule lists, NodesToDelete is used without a null-conditional.
		/// </summary>
		public void DeleteTask(TreeListNode node) {
			deleteAndScheduleAction.DoOrPostpone(data => { data.NodesToDelete.Add((GanttNode)node);return data; });
		}

		/// <summary>
		/// The snapshot is taken once per edit session. Later calls while nodeRollbackData has a
		/// value keep the values from before the first edit. A new-item row stores the Default
		/// option instead of node values.
		/// </summary>
		internal void BeginCurrentRowEdit(GanttNode node, bool newItemRow) {
			if(!nodeRollbackData.HasValue) {
				NavigationController.BeginEdit();
				nodeRollbackData = newItemRow
					? Option<NodeRollbackData>.Default
					: new NodeRollbackData(node.StartDate, node.FinishDate, node.Duration, node.BaselineStartDate, node.BaselineFinishDate, node.BaselineDuration, node.Progress).AsOption();
			}
		}

		/// <summary>
		/// Runs the commit under rollbackLocker. When the commit reports failure, the row's
		/// rollback state is reset and false is returned.
		/// </summary>
		internal bool EndCurrentRowEdit(Func<bool> commitChanges) {
			return rollbackLocker.DoIfNotLocked(() => {
				if(commitChanges())
					return true;
				ResetCurrentRowRollback();
				return false;
			}, commitChanges);
		}
		/// <summary>
		/// The rollback snapshot is taken before any value is written. Each date or duration column
		/// updates the node, then calls the matching On*Edited handler with Actual or Baseline
		/// bounds. Progress needs no extra step. Any other column records its old value in
		/// customRollbackData.
		/// </summary>
		internal override void RaiseCellValueChanged(int rowHandle, ColumnBase columnBase, object newValue, object oldValue) {
			bool newNode = rowHandle == DataControlBase.NewItemRowHandle;
			GanttColumn column = (GanttColumn)columnBase;
			GanttNode node = (GanttNode)GetNodeByRowHandle(rowHandle);
			BeginCurrentRowEdit(node, newNode);
			switch(column.BindTo) {
				case GanttColumnBindingSource.Progress:
					break;
				case GanttColumnBindingSource.StartDate: {
					DateTime? startDate = newValue.ToDateTime();
					node.StartDate = startDate;
					this.OnStartDateEdited(TaskBoundsType.Actual, node, startDate);
					break;
				}
				case GanttColumnBindingSource.FinishDate: {
					DateTime? finishDate = newValue.ToDateTime();
					node.FinishDate = finishDate;
					this.OnFinishDateEdited(TaskBoundsType.Actual, node, finishDate);
					break;
				}
				case GanttColumnBindingSource.Duration: {
					// A null result from ToTimeSpan is stored as a zero duration.
					TimeSpan duration = newValue.ToTimeSpan() ?? TimeSpan.Zero;
					node.Duration = duration;
					this.OnDurationEdited(TaskBoundsType.Actual, node, duration);
					break;
				}
				case GanttColumnBindingSource.BaselineStartDate: {
					DateTime? startDate = newValue.ToDateTime();
					node.BaselineStartDate = startDate;
					this.OnStartDateEdited(TaskBoundsType.Baseline, node, startDate);
					break;
				}
				case GanttColumnBindingSource.BaselineFinishDate: {
					DateTime? finishDate = newValue.ToDateTime();
					node.BaselineFinishDate = finishDate;
					this.OnFinishDateEdited(TaskBoundsType.Baseline, node, finishDate);
					break;
				}
				case GanttColumnBindingSource.BaselineDuration: {
					TimeSpan duration = newValue.ToTimeSpan() ?? TimeSpan.Zero;
					node.BaselineDuration = duration;
					this.OnDurationEdited(TaskBoundsType.Baseline, node, duration);
					break;
				}
				default: {
					customRollbackData.Add(Tuple.Create(column, oldValue));
					break;
				}
			}
			base.RaiseCellValueChanged(rowHandle, columnBase, newValue, oldValue);
			// Commits right away only for existing rows, only when CommitEditingOnCellValueChanged
			// is set and no edit form is shown. New-item rows wait for an explicit commit.
			if(!newNode && CommitEditingOnCellValueChanged && EditFormShowMode == EditFormShowMode.None)
				CommitEditing();
		}
		/// <summary>
		/// newNodeRange has a value only during AddNewNode(DateTimeRange). In that case start,
		/// finish and the working-time duration between them are written as non-calculated values
		/// before base initialization. The key is assigned afterwards.
		/// </summary>
		protected internal override void RaiseInitNewNode(TreeListNode nodeBase) {
			GanttNode node = (GanttNode)nodeBase;
			newNodeRange.DoIfHasValue(x => {
				TaskStartDateMappingData.SetNonCalculatedValue(node, x.Start);
				TaskFinishDateMappingData.SetNonCalculatedValue(node, x.End);
				TaskDurationMappingData.SetNonCalculatedValue(node, this.TaskDuration(x.Start, x.End));
			});
			base.RaiseInitNewNode(nodeBase);
			this.InitializeNodeKey(node);
		}
		/// <summary>
		/// The finally block clears the range even if the add throws, so later rows added from the
		/// grid are not seeded with these bounds.
		/// </summary>
		internal GanttNode AddNewNode(DateTimeRange bounds) {
			newNodeRange = bounds.AsOption();
			try {
				return (GanttNode)AddNewNode(false);
			} finally {
				newNodeRange = Option<DateTimeRange>.Empty;
			}
		}

		/// <summary>
		/// Blocks the resource-links editor only for an existing summary task when
		/// AllowSummaryTaskResourceLinksEdit is false. Other columns, the new-item row and
		/// non-summary tasks go to the base check.
		/// </summary>
		internal override bool RaiseShowingEditor(int rowHanlde, ColumnBase columnBase) {
			GanttColumnBindingSource? bindTo = ((GanttColumn)columnBase).BindTo;
			return (bindTo != GanttColumnBindingSource.ResourceLinks || rowHanlde == DataControlBase.NewItemRowHandle ||
				((GanttNode)GetNodeByRowHandle(rowHanlde)).TaskKind != GanttTaskKind.Summary || AllowSummaryTaskResourceLinksEdit) && base.RaiseShowingEditor(rowHanlde, columnBase);
		}

		/// <summary>
		/// Works over a 21-day window. Each working-time rule sets, for the days its recurrence
		/// covers, the complement of its working time (a full day minus the working time). A rule
		/// with no working time gives a zero complement. Workday rules then mark holidays, and
		/// later rules overwrite earlier ones on the same day.
		/// </summary>
		[Api]
		protected internal virtual TimeSpan CalculateActualWorkdayDuration(IEnumerable<WorkingTimeRule> workingTimeRules, IEnumerable<WorkdayRule> workdayRules) {
			Day[] week = new Day[3 * 7];
			foreach(WorkingTimeRule workingTimeRule in workingTimeRules) {
				TimeSpan dayDurationComplement =
					workingTimeRule.WorkingTime.Return(x =>
						TimeSpanExtensions.OneDay - TimeLineCalculator.Duration(TimeLineCalculator.CalcTimeLine(x)),
						() => TimeSpan.Zero);
				foreach(int dayIndex in TimeLineCalculator.CoercedRecurrence(workingTimeRule).DaysInPeriodHeuristic(week.Length))
					week[dayIndex].DayDurationComplement = dayDurationComplement;
			}
			foreach(WorkdayRule workdayRule in workdayRules) {
				bool dayIsHoliday = !workdayRule.IsWorkday;
				foreach(int dayIndex in TimeLineCalculator.CoercedRecurrence(workdayRule).DaysInPeriodHeuristic(week.Length))
					week[dayIndex].IsHoliday = dayIsHoliday;
			}
			// Keeps working days that have some working time, sorts their complements and
			// subtracts the upper median from one day. For example, 15 weekdays with 8h have a
			// complement of 16h, index 7 gives 16h, and the result is 8h. With no such days the
			// result is a full day.
			List<TimeSpan> dayComplements = week.Where(x => !x.IsHoliday && x.DayDurationComplement < TimeSpanExtensions.OneDay).Select(x => x.DayDurationComplement).ToList();
			dayComplements.Sort();
			return dayComplements.Count == 0 ? TimeSpanExtensions.OneDay : TimeSpanExtensions.OneDay - dayComplements[dayComplements.Count / 2];
		}

		/// <summary>
		/// Adds the columns width, the additional element offset and the timeline offset of the
		/// date inside the data presenter's content, then transforms that point into this view's
		/// coordinates.
		/// </summary>
		public double DateTimeToPoint(DateTime dateTime) {
			Visual dataVisual = (Visual)this.DataPresenter.Content;
			Point point = dataVisual.TransformToAncestor(this).Transform(
				new Point(ActualColumnsWidth + ActualAdditionalElementOffset + this.DateTimeToScreenOffset(dateTime), 0));
			return point.X;
		}
		/// <summary>
		/// Reverses DateTimeToPoint. The pixel offset becomes a time span through the scale and is
		/// added to FirstVisibleDate with AddDuration.
		/// </summary>
		public DateTimeRange PointToDateTime(double point) {
			Visual detailSite = (Visual)this.DataPresenter.Content;
			double offset = TransformToDescendant(detailSite).Transform(new Point(point, 0)).X
				- ActualColumnsWidth - ActualAdditionalElementOffset;
			TimeSpan deltaTimeSpan = TimescaleController.Scale.MultiplyExact(offset);
			DateTime dateTime = FirstVisibleDate;
			// At zero offset the range spans the nonworking gap around the first visible date.
			if(deltaTimeSpan == TimeSpan.Zero)
				return new DateTimeRange(this.SkipNonworkingTime(dateTime, TimeDirection.Backward), this.SkipNonworkingTime(dateTime, TimeDirection.Forward));
			DateTime dateTime2 = this.AddDuration(dateTime, deltaTimeSpan, false);
			// A positive offset yields the date up to where working time resumes; a negative
			// offset yields the range from where the preceding working time ends up to the date.
			return deltaTimeSpan > TimeSpan.Zero
				? new DateTimeRange(dateTime2, this.SkipNonworkingTime(dateTime2, TimeDirection.Forward))
				: new DateTimeRange(this.SkipNonworkingTime(dateTime2, TimeDirection.Backward), dateTime2);
		}

		/// <summary>
		/// The pending action is taken and cleared before it runs, so a nested call cannot run it
		/// twice. Postponed delete-and-schedule work runs after it.
		/// </summary>
		internal void OnUpdateUnlocked() {
			Action action = onEndDataUpdateScheduleAction;
			onEndDataUpdateScheduleAction = null;
			if(action != null)
				action();
			deleteAndScheduleAction.DoIfPostponed();
		}

		/// <summary>
		/// Skipped when highlighting is off, unless force is set.
		/// </summary>
		internal void EnqueueCriticalPathUpdate(bool force = false) {
			if(CriticalPathHighlightMode != CriticalPathHighlightMode.None || force)
				updateCriticalPathAction.EnqueueAction();
		}
		void UpdateCriticalPath() {
			CriticalPath.UpdateCriticalPath(DataProvider.RootNode, CriticalPathHighlightMode, this.TotalNodesCount);
		}

		/// <summary>
		/// The schedule action exists only while updateData runs. It runs only if OnUpdateUnlocked
		/// is called during that window; otherwise the finally block discards it.
		/// </summary>
		internal void ScheduleOnEndDataUpdate(Action schedule, Action updateData) {
			onEndDataUpdateScheduleAction = schedule;
			try {
				updateData();
			} finally {
				onEndDataUpdateScheduleAction = null;
			}
		}
	}
}
