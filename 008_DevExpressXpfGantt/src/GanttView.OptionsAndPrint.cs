/*
 * Exposes the Gantt view's editing switches, the tooltip templates used while editing, and the
 * print options as CLR properties. Each property reads and writes a dependency property stored on
 * this view instance. A static Get/Set pair gives attached-style access to a hit-test visibility
 * value on any DependencyObject. A private region of adapter members forwards, under other names,
 * to this view's mappings, item sources, link processors and the static helpers GanttDataFlows and
 * GanttViewEditingActions. None of these members keeps state of its own; each one re-reads the
 * member it wraps every time it is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Data.TreeList;
using DevExpress.Mvvm;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Gantt.Timeline;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.ConditionalFormatting;
namespace DevExpress.Xpf.Gantt {
    public partial class GanttView : TreeListView {
        /// <summary>
        /// Editing switches typed as bool? can be read back as null as well as true or false, so
        /// code reading them must handle a third state. The (bool?) cast passes a stored null
        /// through unchanged.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowTaskFinishDateMove"), Category("Editing")]
        public bool? AllowTaskFinishDateMove {
            get { return (bool?)GetValue(AllowTaskFinishDateMoveProperty); }
            // SetValue stores a local value on this view. In WPF a local value takes precedence
            // over values that come from styles or templates. Any change callback registered with
            // the backing property runs from this call.
            set { SetValue(AllowTaskFinishDateMoveProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowTaskProgressMove"), Category("Editing")]
        public bool? AllowTaskProgressMove {
            get { return (bool?)GetValue(AllowTaskProgressMoveProperty); }
            set { SetValue(AllowTaskProgressMoveProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowEditConnectors"), Category("Editing")]
        public bool? AllowEditConnectors {
            get { return (bool?)GetValue(AllowEditConnectorsProperty); }
            set { SetValue(AllowEditConnectorsProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowTaskRemove"), Category("Editing")]
        public bool? AllowTaskRemove {
            get { return (bool?)GetValue(AllowTaskRemoveProperty); }
            set { SetValue(AllowTaskRemoveProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowDrawNewTask"), Category("Editing")]
        public bool? AllowDrawNewTask {
            get { return (bool?)GetValue(AllowDrawNewTaskProperty); }
            set { SetValue(AllowDrawNewTaskProperty, value); }
        }
        /// <summary>
        /// From here the editing switches are plain bool, so the stored value must be a boxed bool.
        /// Unboxing a null through the (bool) cast throws instead of yielding false, unlike the
        /// nullable switches above.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowSummaryTaskFinishDateMove"), Category("Editing")]
        public bool AllowSummaryTaskFinishDateMove {
            get { return (bool)GetValue(AllowSummaryTaskFinishDateMoveProperty); }
            set { SetValue(AllowSummaryTaskFinishDateMoveProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowSummaryTaskProgressMove"), Category("Editing")]
        public bool AllowSummaryTaskProgressMove {
            get { return (bool)GetValue(AllowSummaryTaskProgressMoveProperty); }
            set { SetValue(AllowSummaryTaskProgressMoveProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowSummaryTaskResourceLinksEdit"), Category("Editing")]
        public bool AllowSummaryTaskResourceLinksEdit {
            get { return (bool)GetValue(AllowSummaryTaskResourceLinksEditProperty); }
            set { SetValue(AllowSummaryTaskResourceLinksEditProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,SnapTaskDateTimeOnEditing"), Category("Editing")]
        public bool SnapTaskDateTimeOnEditing {
            get { return (bool)GetValue(SnapTaskDateTimeOnEditingProperty); }
            set { SetValue(SnapTaskDateTimeOnEditingProperty, value); }
        }
        /// <summary>
        /// The Category attribute groups this switch under "Options Behavior" in property grids,
        /// while its neighbours sit under "Editing".
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowValidatePredecessorLinks"), Category("Options Behavior")]
        public bool AllowValidatePredecessorLinks {
            get { return (bool)GetValue(AllowValidatePredecessorLinksProperty); }
            set { SetValue(AllowValidatePredecessorLinksProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowSchedulingOnEditing"), Category("Editing")]
        public bool AllowSchedulingOnEditing {
            get { return (bool)GetValue(AllowSchedulingOnEditingProperty); }
            set { SetValue(AllowSchedulingOnEditingProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,CommitEditingOnCellValueChanged"), Category("Editing")]
        public bool CommitEditingOnCellValueChanged {
            get { return (bool)GetValue(CommitEditingOnCellValueChangedProperty); }
            set { SetValue(CommitEditingOnCellValueChangedProperty, value); }
        }
        /// <summary>
        /// Each tooltip template property holds a single DataTemplate. Null may be stored, and the
        /// getter returns it as null because casting null to a reference type yields null.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskMoveToolTipContentTemplate"), Category("Editing")]
        public DataTemplate TaskMoveToolTipContentTemplate {
            get { return (DataTemplate)GetValue(TaskMoveToolTipContentTemplateProperty); }
            set { SetValue(TaskMoveToolTipContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,MilestoneMoveToolTipContentTemplate"), Category("Editing")]
        public DataTemplate MilestoneMoveToolTipContentTemplate {
            get { return (DataTemplate)GetValue(MilestoneMoveToolTipContentTemplateProperty); }
            set { SetValue(MilestoneMoveToolTipContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskFinishDateMoveToolTipContentTemplate"), Category("Editing")]
        public DataTemplate TaskFinishDateMoveToolTipContentTemplate {
            get { return (DataTemplate)GetValue(TaskFinishDateMoveToolTipContentTemplateProperty); }
            set { SetValue(TaskFinishDateMoveToolTipContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskProgressMoveToolTipContentTemplate"), Category("Editing")]
        public DataTemplate TaskProgressMoveToolTipContentTemplate {
            get { return (DataTemplate)GetValue(TaskProgressMoveToolTipContentTemplateProperty); }
            set { SetValue(TaskProgressMoveToolTipContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,DrawNewTaskToolTipContentTemplate"), Category("Editing")]
        public DataTemplate DrawNewTaskToolTipContentTemplate {
            get { return (DataTemplate)GetValue(DrawNewTaskToolTipContentTemplateProperty); }
            set { SetValue(DrawNewTaskToolTipContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,EditConnectorToolTipContentTemplate"), Category("Editing")]
        public DataTemplate EditConnectorToolTipContentTemplate {
            get { return (DataTemplate)GetValue(EditConnectorToolTipContentTemplateProperty); }
            set { SetValue(EditConnectorToolTipContentTemplateProperty, value); }
        }
        /// <summary>
        /// This follows the WPF read-only dependency property pattern. Reads go through
        /// ActualWorkdayDurationProperty, but writes must use ActualWorkdayDurationPropertyKey,
        /// because SetValue with the plain property is rejected for a read-only registration. The
        /// internal setter lets code in this assembly update the value; outside callers can only
        /// read it or bind to it.
        /// </summary>
        public TimeSpan ActualWorkdayDuration {
            get { return (TimeSpan)GetValue(ActualWorkdayDurationProperty); }
            internal set { SetValue(ActualWorkdayDurationPropertyKey, value); }
        }
        /// <summary>
        /// Browsable(false) hides these print templates from designer property grids, and
        /// EditorBrowsableState.Never hides them from IntelliSense. They remain public and can
        /// still be set from code or XAML.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataTemplate PrintGanttRowTemplate {
            get { return (DataTemplate)GetValue(PrintGanttRowTemplateProperty); }
            set { SetValue(PrintGanttRowTemplateProperty, value); }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataTemplate PrintTimescaleTemplate {
            get { return (DataTemplate)GetValue(PrintTimescaleTemplateProperty); }
            set { SetValue(PrintTimescaleTemplateProperty, value); }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DataTemplate PrintPageContainerTemplate {
            get { return (DataTemplate)GetValue(PrintPageContainerTemplateProperty); }
            set { SetValue(PrintPageContainerTemplateProperty, value); }
        }
        /// <summary>
        /// The print options are grouped under "Options Print". Nullable types such as this double?
        /// and the DateTimeRange? below let null be stored as a distinct value next to real margins
        /// and ranges.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintGanttAreaScrollMargin"), Category("Options Print")]
        public double? PrintGanttAreaScrollMargin {
            get { return (double?)GetValue(PrintGanttAreaScrollMarginProperty); }
            set { SetValue(PrintGanttAreaScrollMarginProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintDateRange"), Category("Options Print")]
        public DateTimeRange? PrintDateRange {
            get { return (DateTimeRange?)GetValue(PrintDateRangeProperty); }
            set { SetValue(PrintDateRangeProperty, value); }
        }
        /// <summary>
        /// Each print style is an independent Style stored on the view. Assigning one replaces only
        /// that element kind's style and leaves the other print styles untouched.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintTaskStyle"), Category("Options Print")]
        public Style PrintTaskStyle {
            get { return (Style)GetValue(PrintTaskStyleProperty); }
            set { SetValue(PrintTaskStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintSummaryTaskStyle"), Category("Options Print")]
        public Style PrintSummaryTaskStyle {
            get { return (Style)GetValue(PrintSummaryTaskStyleProperty); }
            set { SetValue(PrintSummaryTaskStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintMilestoneStyle"), Category("Options Print")]
        public Style PrintMilestoneStyle {
            get { return (Style)GetValue(PrintMilestoneStyleProperty); }
            set { SetValue(PrintMilestoneStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintTaskBaselineStyle"), Category("Options Print")]
        public Style PrintTaskBaselineStyle {
            get { return (Style)GetValue(PrintTaskBaselineStyleProperty); }
            set { SetValue(PrintTaskBaselineStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintConnectorStyle"), Category("Options Print")]
        public Style PrintConnectorStyle {
            get { return (Style)GetValue(PrintConnectorStyleProperty); }
            set { SetValue(PrintConnectorStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintSummaryTaskBaselineStyle"), Category("Options Print")]
        public Style PrintSummaryTaskBaselineStyle {
            get { return (Style)GetValue(PrintSummaryTaskBaselineStyleProperty); }
            set { SetValue(PrintSummaryTaskBaselineStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintMilestoneBaselineStyle"), Category("Options Print")]
        public Style PrintMilestoneBaselineStyle {
            get { return (Style)GetValue(PrintMilestoneBaselineStyleProperty); }
            set { SetValue(PrintMilestoneBaselineStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintResourceStyle"), Category("Options Print")]
        public Style PrintResourceStyle {
            get { return (Style)GetValue(PrintResourceStyleProperty); }
            set { SetValue(PrintResourceStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintGanttRowStyle"), Category("Options Print")]
        public Style PrintGanttRowStyle {
            get { return (Style)GetValue(PrintGanttRowStyleProperty); }
            set { SetValue(PrintGanttRowStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintTimescaleRulerStyle"), Category("Options Print")]
        public Style PrintTimescaleRulerStyle {
            get { return (Style)GetValue(PrintTimescaleRulerStyleProperty); }
            set { SetValue(PrintTimescaleRulerStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintMarkedTimeIntervalsStyle"), Category("Options Print")]
        public Style PrintMarkedTimeIntervalsStyle {
            get { return (Style)GetValue(PrintMarkedTimeIntervalsStyleProperty); }
            set { SetValue(PrintMarkedTimeIntervalsStyleProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintTaskContentTemplate"), Category("Options Print")]
        public DataTemplate PrintTaskContentTemplate {
            get { return (DataTemplate)GetValue(PrintTaskContentTemplateProperty); }
            set { SetValue(PrintTaskContentTemplateProperty, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintTaskContentTemplateSelector"), Category("Options Print")]
        public DataTemplateSelector PrintTaskContentTemplateSelector {
            get { return (DataTemplateSelector)GetValue(PrintTaskContentTemplateSelectorProperty); }
            set { SetValue(PrintTaskContentTemplateSelectorProperty, value); }
        }
        /// <summary>
        /// This uses the same key-based read-only pattern as ActualWorkdayDuration, but the setter
        /// is private. Only GanttView's own members can assign ActualPrintTaskContentTemplate and
        /// ActualPrintTaskContentTemplateSelector; other code can only read them.
        /// </summary>
        public DataTemplate ActualPrintTaskContentTemplate {
            get { return (DataTemplate)GetValue(ActualPrintTaskContentTemplateProperty); }
            private set { SetValue(ActualPrintTaskContentTemplatePropertyKey, value); }
        }
        public DataTemplateSelector ActualPrintTaskContentTemplateSelector {
            get { return (DataTemplateSelector)GetValue(ActualPrintTaskContentTemplateSelectorProperty); }
            private set { SetValue(ActualPrintTaskContentTemplateSelectorPropertyKey, value); }
        }
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintArea"), Category("Options Print")]
        public PrintArea PrintArea {
            get { return (PrintArea)GetValue(PrintAreaProperty); }
            set { SetValue(PrintAreaProperty, value); }
        }
        /// <summary>
        /// This is a plain bool again, so the same non-null rule applies as for the bool editing
        /// switches.
        /// </summary>
        [DXDescription("DevExpress.Xpf.Gantt.GanttView,PrintHeadersOnFirstPageOnly"), Category("Options Print")]
        public bool PrintHeadersOnFirstPageOnly {
            get { return (bool)GetValue(PrintHeadersOnFirstPageOnlyProperty); }
            set { SetValue(PrintHeadersOnFirstPageOnlyProperty, value); }
        }
        /// <summary>
        /// This static Get/Set pair follows the attached-property shape, so
        /// HitTestVisibilityProperty can be read from any DependencyObject, not only a GanttView.
        /// The getter is public but hidden from designers and IntelliSense. The setter is internal,
        /// so only this assembly assigns the value.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static GanttViewHitTestVisibility GetHitTestVisibility(DependencyObject d) {
            // d must not be null, and the stored value must unbox to GanttViewHitTestVisibility,
            // or this call throws.
            return (GanttViewHitTestVisibility)d.GetValue(HitTestVisibilityProperty);
        }
        internal static void SetHitTestVisibility(DependencyObject d, GanttViewHitTestVisibility value) {
            d.SetValue(HitTestVisibilityProperty, value);
        }
        #region internal properties
        /// <summary>
        /// Each property in this region re-evaluates its expression on every read, so results
        /// follow the current mappings and sources. The ?. operator makes the mapping forwarders
        /// return null when the mappings object itself is null, instead of throwing.
        /// </summary>
        Mapping LinkResourceTaskMapping { get { return ResourceLinkMappings?.Task; } }
        /// <summary>
        /// Unbound mode is the negation of the processor's UseSource flag. When UseSource is true
        /// this returns false, and when it is false this returns true.
        /// </summary>
        bool LinkResourceUnboundMode { get { return !ResourceLinksProcessor.UseSource; } }
        Mapping LinkResourceResourceMapping { get { return ResourceLinkMappings?.Resource; } }
        Mapping LinkResourceAllocationPercentageMapping { get { return ResourceLinkMappings?.AllocationPercentage; } }
        object LinkResourceItemsSource { get { return ResourceLinksSource; } }
        /// <summary>
        /// The three *MappingDataAccessor methods differ only in the column binding source type
        /// they accept. Each passes its argument straight to GetMappingData and returns that
        /// result.
        /// </summary>
        IMappingData LinkResourceMappingDataAccessor(GanttRLColumnBindingSource source) { return GetMappingData(source); }
        ISelectorData LinkResourceSelectorData { get { return TaskResourceLinksSelectorData; } }
        /// <summary>
        /// Every read calls GetResourceLinkActualMappings again, so two reads produce two separate
        /// results rather than a shared cached sequence.
        /// </summary>
        IEnumerable<IMappingData<ResourceLinkMappingsChange>> ActualResourceLinkMappings { get { return GetResourceLinkActualMappings(); } }
        IEnumerable<IMappingData<ResourceLinkMappingsChange>> MappingsChangedLinkResourceUseSourceMode { get { return GetMappingsChangedOnResourceLinksUseSource(); } }
        void ActualizeLinkResourceUseSource() { OnResourceLinksSourceUpdate(); }
        void AttachLinkResourceItemsSource(ObservableCollection<GanttResourceLinkData> dataSource) { GanttDataFlows.AttachResourceLinksItemsSource(this, dataSource); }
        /// <summary>
        /// ResourceIdMapping forwards to the mappings' Name and ResourceKeyMapping to Key, so the
        /// two resolve to different mappings. LinkResourceColorMapping also reads ResourceMappings,
        /// not ResourceLinkMappings, despite its prefix.
        /// </summary>
        Mapping ResourceIdMapping { get { return ResourceMappings?.Name; } }
        Mapping ResourceKeyMapping { get { return ResourceMappings?.Key; } }
        Mapping LinkResourceColorMapping { get { return ResourceMappings?.Color; } }
        object ResourceItemsSource { get { return ResourcesSource; } }
        IMappingData ResourceMappingDataAccessor(GanttRColumnBindingSource source) { return GetMappingData(source); }
        IEnumerable<IMappingData<ResourceMappingsChange>> ActualResourceMappings { get { return GetResourceActualMappings(); } }
        void ActualizeResourcesSource() { OnResourcesSourceUpdate(); }
        /// <summary>
        /// This is a second overload of AttachLinkResourceItemsSource, and the compiler chooses
        /// between the two by the collection's element type. An
        /// ObservableCollection&lt;GanttResourceLinkData&gt; goes to
        /// AttachResourceLinksItemsSource; an ObservableCollection&lt;GanttResourceData&gt; comes
        /// here and goes to AttachResourcesItemsSource.
        /// </summary>
        void AttachLinkResourceItemsSource(ObservableCollection<GanttResourceData> dataSource) { GanttDataFlows.AttachResourcesItemsSource(this, dataSource); }
        /// <summary>
        /// The predecessor-link forwarders expose Task as ToTaskMapping, PredecessorTask as
        /// ToTaskScheduleTaskMapping, and LinkType as ConnectorTypeMapping. Each returns null when
        /// PredecessorLinkMappings is null.
        /// </summary>
        Mapping ToTaskMapping { get { return PredecessorLinkMappings?.Task; } }
        /// <summary>
        /// As with resource links, unbound mode is the negation of
        /// PredecessorLinksProcessor.UseSource.
        /// </summary>
        bool ToTaskUnboundMode { get { return !PredecessorLinksProcessor.UseSource; } }
        Mapping ToTaskScheduleTaskMapping { get { return PredecessorLinkMappings?.PredecessorTask; } }
        Mapping ConnectorTypeMapping { get { return PredecessorLinkMappings?.LinkType; } }
        Mapping LagMapping { get { return PredecessorLinkMappings?.Lag; } }
        object ToTaskItemsSource { get { return PredecessorLinksSource; } }
        IMappingData ToTaskMappingDataAccessor(GanttPLColumnBindingSource source) { return GetMappingData(source); }
        ISelectorData ToTaskSelectorData { get { return TaskPredecessorLinksSelectorData; } }
        IEnumerable<IMappingData<PredecessorLinkMappingsChange>> ActualPredecessorLinkMappings { get { return GetPredecessorLinkActualMappings(); } }
        IEnumerable<IMappingData<PredecessorLinkMappingsChange>> MappingsChangedPredecessorLinkUseSourceMode { get { return GetMappingsChangedOnPredecessorLinksUseSource(); } }
        void ActualizeToTaskUseSource() { OnPredecessorLinksSourceUpdate(); }
        void AttachToTaskItemsSource(ObservableCollection<GanttConnectorData> dataSource) { GanttDataFlows.AttachPredecessorLinksItemsSource(this, dataSource); }
        /// <summary>
        /// Deletion together with rescheduling is handed to
        /// GanttViewEditingActions.DeleteAndSchedule, with this view, the action data and a literal
        /// true passed through unchanged.
        /// </summary>
        void SetAndApplyChanges(DeleteAndScheduleActionData action) {
            GanttViewEditingActions.DeleteAndSchedule(this, action, true);
        }
        /// <summary>
        /// This reports the tasks controller's IsUpdateLocked flag. The explicit cast requires
        /// TasksController() to return a TreeListDataControllerBase: a different type throws
        /// InvalidCastException, and null makes the property access throw.
        /// </summary>
        bool IsTimelineLoading { get { return ((TreeListDataControllerBase)this.TasksController()).IsUpdateLocked; } }
        void UpdateCriticalPathProxy() { UpdateCriticalPath(); }
        /// <summary>
        /// This returns the Dispatcher of the thread that owns this view, which is where its
        /// dependency properties may be read and written.
        /// </summary>
        Dispatcher ParentDispatcher { get { return Dispatcher; } }
        Mapping TasksStartDateMapping { get { return StartDateMapping; } }
        Mapping TasksFinishDateMapping { get { return FinishDateMapping; } }
        Mapping TasksDurationMapping { get { return DurationMapping; } }
        Mapping TasksProgressMapping { get { return ProgressMapping; } }
        Mapping TasksNameMapping { get { return NameMapping; } }
        string TasksChildNodesPath { get { return ChildNodesPath; } }
        IChildNodesSelector TasksChildNodesSelector { get { return ChildNodesSelector; } }
        /// <summary>
        /// This is true for every TreeDerivationMode except ChildNodesSelector, and
        /// TasksSelfReferenceDisabled below is true for every mode except Selfreference. At most
        /// one of the two is false at a time, and both are true when the mode is neither.
        /// </summary>
        bool TasksChildNodesSelectorDisabled { get { return TreeDerivationMode != TreeDerivationMode.ChildNodesSelector; } }
        string TasksKeyFieldName { get { return KeyFieldName; } }
        string TasksParentFieldName { get { return ParentFieldName; } }
        bool TasksSelfReferenceDisabled { get { return TreeDerivationMode != TreeDerivationMode.Selfreference; } }
        string TasksPredecessorLinksPath { get { return PredecessorLinksPath; } }
        IPredecessorLinksSelector TasksPredecessorLinksSelector { get { return PredecessorLinksSelector; } }
        /// <summary>
        /// Refreshing a node's predecessor link source goes through PredecessorLinksProcessor.
        /// Reading and writing a node's editable links goes through GanttViewEditingActions, and
        /// the written value is passed along as an untyped object.
        /// </summary>
        void UpdateNodePredecessorLinksSource(GanttNode node) { PredecessorLinksProcessor.UpdateNodeLinksSource(node); }
        object GetNodeEditablePredecessorLinks(GanttNode node) { return GanttViewEditingActions.GetEditablePredecessorLinks(this, node); }
        void SetNodeEditablePredecessorLinks(GanttNode node, object value) { GanttViewEditingActions.SetEditablePredecessorLinks(this, node, value); }
        /// <summary>
        /// The baseline mapping forwarders return BaselineStartDateMapping,
        /// BaselineFinishDateMapping and BaselineDurationMapping unchanged, in the same way as the
        /// Tasks*Mapping forwarders above.
        /// </summary>
        Mapping TasksBaselineStartDateMapping { get { return BaselineStartDateMapping; } }
        Mapping TasksBaselineFinishDateMapping { get { return BaselineFinishDateMapping; } }
        Mapping TasksBaselineDurationMapping { get { return BaselineDurationMapping; } }
        /// <summary>
        /// Resource link path and selector are forwarded unchanged, just as
        /// TasksPredecessorLinksPath and TasksPredecessorLinksSelector forward the predecessor link
        /// path and selector.
        /// </summary>
        string TasksResourceLinksPath { get { return ResourceLinksPath; } }
        IResourceLinksSelector TasksResourceLinksSelector { get { return ResourceLinksSelector; } }
        #endregion
    }
}
