/*
 * Exposes the Gantt view's settings as CLR wrappers over dependency properties, and links task
 * data mappings to their mapping-data objects. Each UpdateActual... method passes one mapping-data
 * object, together with this view, to GanttDataFlows.UpdateActualMapping. A grid column reaches a
 * mapping in two steps. First, a reserved unbound or calculated field name is turned into a
 * GanttColumnBindingSource value. Then GetMappingData turns that value into its mapping-data
 * object. GetTaskActualMappings lists all thirteen task mapping-data objects, while
 * GetColumnSourceMappings lists only the nine that columns can bind to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
namespace DevExpress.Xpf.Gantt {
	public partial class GanttView : TreeListView {
		/// <summary>
		/// Hands the parent field name mapping-data object and this view to
		/// GanttDataFlows.UpdateActualMapping. This object is yielded by GetTaskActualMappings but
		/// has no GanttColumnBindingSource case, so no column can bind to it.
		/// </summary>
		void UpdateActualTaskParentFieldName() {
			GanttDataFlows.UpdateActualMapping(this, TaskParentFieldNameData);
		}
		/// <summary>
		/// Same pattern for the predecessor links selector. Like the parent field name, it is
		/// absent from GetMappingData and GetColumnSourceMappings.
		/// </summary>
		void UpdateActualTaskPredecessorLinksSelector() {
			GanttDataFlows.UpdateActualMapping(this, TaskPredecessorLinksSelectorData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,PredecessorLinksSelector"), Category("Options Behavior")]
		public IPredecessorLinksSelector PredecessorLinksSelector {
			// The cast means a value stored in PredecessorLinksSelectorProperty must implement
			// IPredecessorLinksSelector or be null, or reading it throws.
			get { return (IPredecessorLinksSelector)GetValue(PredecessorLinksSelectorProperty); }
			set { SetValue(PredecessorLinksSelectorProperty, value); }
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,PredecessorLinksPath"), Category("Options Behavior")]
		public string PredecessorLinksPath {
			// Stores a plain string path alongside the selector above; the two are separate
			// dependency properties.
			get { return (string)GetValue(PredecessorLinksPathProperty); }
			set { SetValue(PredecessorLinksPathProperty, value); }
		}
		/// <summary>
		/// Refreshes the baseline start date mapping. Unlike the parent and predecessor ones, this
		/// object is also reachable from columns through
		/// GanttColumnBindingSource.BaselineStartDate.
		/// </summary>
		void UpdateActualTaskBaselineStartDateMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskBaselineStartDateMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,BaselineStartDateMapping"), Category("Options Behavior")]
		public Mapping BaselineStartDateMapping {
			get { return (Mapping)GetValue(BaselineStartDateMappingProperty); }
			set { SetValue(BaselineStartDateMappingProperty, value); }
		}
		/// <summary>
		/// Same refresh for the baseline finish date mapping, which columns reach through
		/// BaselineFinishDate.
		/// </summary>
		void UpdateActualTaskBaselineFinishDateMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskBaselineFinishDateMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,BaselineFinishDateMapping"), Category("Options Behavior")]
		public Mapping BaselineFinishDateMapping {
			get { return (Mapping)GetValue(BaselineFinishDateMappingProperty); }
			set { SetValue(BaselineFinishDateMappingProperty, value); }
		}
		/// <summary>
		/// Same refresh for the baseline duration mapping, which columns reach through
		/// BaselineDuration.
		/// </summary>
		void UpdateActualTaskBaselineDurationMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskBaselineDurationMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,BaselineDurationMapping"), Category("Options Behavior")]
		public Mapping BaselineDurationMapping {
			get { return (Mapping)GetValue(BaselineDurationMappingProperty); }
			set { SetValue(BaselineDurationMappingProperty, value); }
		}
		/// <summary>
		/// Refreshes the resource links selector mapping. It is the only selector that also appears
		/// in GetMappingData, under GanttColumnBindingSource.ResourceLinks.
		/// </summary>
		void UpdateActualTaskResourceLinksSelector() {
			GanttDataFlows.UpdateActualMapping(this, TaskResourceLinksSelectorData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,ResourceLinksSelector"), Category("Options Behavior")]
		public IResourceLinksSelector ResourceLinksSelector {
			// The cast requires a stored value to implement IResourceLinksSelector or be null.
			get { return (IResourceLinksSelector)GetValue(ResourceLinksSelectorProperty); }
			set { SetValue(ResourceLinksSelectorProperty, value); }
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,ResourceLinksPath"), Category("Options Behavior")]
		public string ResourceLinksPath {
			get { return (string)GetValue(ResourceLinksPathProperty); }
			set { SetValue(ResourceLinksPathProperty, value); }
		}
		/// <summary>
		/// Yields the thirteen task mapping-data objects in a fixed order: the five core fields,
		/// then parent, dependencies and predecessor links, then the three baseline fields, then
		/// resources and resource links. As an iterator it reads each member only when enumeration
		/// reaches it. Every pass therefore sees the current objects, and a caller that stops early
		/// never reads the rest.
		/// </summary>
		internal IEnumerable<IMappingData<TaskMappingsChange>> GetTaskActualMappings() {
			yield return TaskStartDateMappingData;
			yield return TaskFinishDateMappingData;
			yield return TaskDurationMappingData;
			yield return TaskProgressMappingData;
			yield return TaskNameMappingData;
			yield return TaskParentFieldNameData;
			yield return TaskDependenciesSelectorData;
			yield return TaskPredecessorLinksSelectorData;
			yield return TaskBaselineStartDateMappingData;
			yield return TaskBaselineFinishDateMappingData;
			yield return TaskBaselineDurationMappingData;
			yield return TaskResourcesSelectorData;
			yield return TaskResourceLinksSelectorData;
		}
		/// <summary>
		/// Resolves a column binding source to its mapping-data object. The nine handled values are
		/// exactly the nine that GetColumnSourceMappings yields. For example,
		/// GanttColumnBindingSource.Duration returns TaskDurationMappingData.
		/// </summary>
		internal IMappingData GetMappingData(GanttColumnBindingSource mapping) {
			switch(mapping) {
				case GanttColumnBindingSource.StartDate:
					return TaskStartDateMappingData;
				case GanttColumnBindingSource.FinishDate:
					return TaskFinishDateMappingData;
				case GanttColumnBindingSource.Duration:
					return TaskDurationMappingData;
				case GanttColumnBindingSource.Progress:
					return TaskProgressMappingData;
				case GanttColumnBindingSource.Name:
					return TaskNameMappingData;
				case GanttColumnBindingSource.BaselineStartDate:
					return TaskBaselineStartDateMappingData;
				case GanttColumnBindingSource.BaselineFinishDate:
					return TaskBaselineFinishDateMappingData;
				case GanttColumnBindingSource.BaselineDuration:
					return TaskBaselineDurationMappingData;
				case GanttColumnBindingSource.ResourceLinks:
					return TaskResourceLinksSelectorData;
				default:
					// Any other value throws, so callers holding the nullable result of a
					// field-name lookup must check it for null and pass only a real value.
					throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Turns a reserved unbound column field name into its binding source. Matching is exact
		/// and case-sensitive, as a C# string switch is. Any name not listed, including null, falls
		/// to default and returns null, meaning the column is not a Gantt unbound column. For
		/// example, "DX$GanttDuration" gives Duration, while "dx$ganttduration" gives null.
		/// </summary>
		internal static GanttColumnBindingSource? GetMappingByUnboundColumnFieldName(string fieldName) {
			switch(fieldName) {
				case "DX$GanttStartDate":
					return GanttColumnBindingSource.StartDate;
				case "DX$GanttFinishDate":
					return GanttColumnBindingSource.FinishDate;
				case "DX$GanttDuration":
					return GanttColumnBindingSource.Duration;
				case "DX$GanttProgress":
					return GanttColumnBindingSource.Progress;
				case "DX$GanttName":
					return GanttColumnBindingSource.Name;
				case "DX$GanttBaselineStartDate":
					return GanttColumnBindingSource.BaselineStartDate;
				case "DX$GanttBaselineFinishDate":
					return GanttColumnBindingSource.BaselineFinishDate;
				case "DX$GanttBaselineDuration":
					return GanttColumnBindingSource.BaselineDuration;
				case "DX$GanttResourceLinks":
					return GanttColumnBindingSource.ResourceLinks;
				default:
					return null;
			}
		}
		/// <summary>
		/// Calculated-column counterpart of the method above. The names differ only by "Calc" after
		/// the "DX$Gantt" prefix and map to the same nine values. So "DX$GanttCalcDuration" and
		/// "DX$GanttDuration" both resolve to Duration and then, through GetMappingData, to
		/// TaskDurationMappingData. Unlisted names and null return null.
		/// </summary>
		internal static GanttColumnBindingSource? GetMappingByCalculatedColumnFieldName(string fieldName) {
			switch(fieldName) {
				case "DX$GanttCalcStartDate":
					return GanttColumnBindingSource.StartDate;
				case "DX$GanttCalcFinishDate":
					return GanttColumnBindingSource.FinishDate;
				case "DX$GanttCalcDuration":
					return GanttColumnBindingSource.Duration;
				case "DX$GanttCalcProgress":
					return GanttColumnBindingSource.Progress;
				case "DX$GanttCalcName":
					return GanttColumnBindingSource.Name;
				case "DX$GanttCalcBaselineStartDate":
					return GanttColumnBindingSource.BaselineStartDate;
				case "DX$GanttCalcBaselineFinishDate":
					return GanttColumnBindingSource.BaselineFinishDate;
				case "DX$GanttCalcBaselineDuration":
					return GanttColumnBindingSource.BaselineDuration;
				case "DX$GanttCalcResourceLinks":
					return GanttColumnBindingSource.ResourceLinks;
				default:
					return null;
			}
		}
		/// <summary>
		/// Yields the column-bindable subset, in the same order as the GetMappingData cases. The
		/// element type requires each of these nine members to be a Mapping_MappingData. The
		/// members left out, such as the dependencies and resources selectors, only need to be
		/// IMappingData&lt;TaskMappingsChange&gt;.
		/// </summary>
		internal IEnumerable<Mapping_MappingData> GetColumnSourceMappings() {
			yield return TaskStartDateMappingData;
			yield return TaskFinishDateMappingData;
			yield return TaskDurationMappingData;
			yield return TaskProgressMappingData;
			yield return TaskNameMappingData;
			yield return TaskBaselineStartDateMappingData;
			yield return TaskBaselineFinishDateMappingData;
			yield return TaskBaselineDurationMappingData;
			yield return TaskResourceLinksSelectorData;
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TimescaleRulerCount")]
		public int TimescaleRulerCount {
			get { return (int)GetValue(TimescaleRulerCountProperty); }
			set { SetValue(TimescaleRulerCountProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TreeListWidth")]
		public GridLength TreeListWidth {
			get { return (GridLength)GetValue(TreeListWidthProperty); }
			set { SetValue(TreeListWidthProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,SplitterWidth")]
		public double SplitterWidth {
			get { return (double)GetValue(SplitterWidthProperty); }
			set { SetValue(SplitterWidthProperty, value); }
		}
		[DXDescription("DevExpress.Xpf.Gantt.GanttView,GanttAreaHorizontalScrollBarVisibility")]
		public ScrollBarVisibility GanttAreaHorizontalScrollBarVisibility {
			get { return (ScrollBarVisibility)GetValue(GanttAreaHorizontalScrollBarVisibilityProperty); }
			set { SetValue(GanttAreaHorizontalScrollBarVisibilityProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,Zoom")]
		public TimeSpan Zoom {
			get { return (TimeSpan)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,FirstVisibleDate")]
		public DateTime FirstVisibleDate {
			get { return (DateTime)GetValue(FirstVisibleDateProperty); }
			set { SetValue(FirstVisibleDateProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ZoomRange")]
		public TimeSpanRange ZoomRange {
			get { return (TimeSpanRange)GetValue(ZoomRangeProperty); }
			set { SetValue(ZoomRangeProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ScrollMargin")]
		public double ScrollMargin {
			get { return (double)GetValue(ScrollMarginProperty); }
			set { SetValue(ScrollMarginProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ScrollMode")]
		public GanttScrollMode ScrollMode {
			get { return (GanttScrollMode)GetValue(ScrollModeProperty); }
			set { SetValue(ScrollModeProperty, value); }
		}
		/// <summary>
		/// Read-only to outside code. The setter is private and writes through
		/// ActualSplitterWidthPropertyKey, so only GanttView can change the value, while bindings
		/// and callers can still read it.
		/// </summary>
		public double ActualSplitterWidth {
			get { return (double)GetValue(ActualSplitterWidthProperty); }
			private set { SetValue(ActualSplitterWidthPropertyKey, value); }
		}
		/// <summary>
		/// ChartWidth, ChartExtent and ChartOffset follow the same private property-key pattern;
		/// outside code sees them as read-only doubles.
		/// </summary>
		public double ChartWidth {
			get { return (double)GetValue(ChartWidthProperty); }
			private set { SetValue(ChartWidthPropertyKey, value); }
		}
		public double ChartExtent {
			get { return (double)GetValue(ChartExtentProperty); }
			private set { SetValue(ChartExtentPropertyKey, value); }
		}
		public double ChartOffset {
			get { return (double)GetValue(ChartOffsetProperty); }
			private set { SetValue(ChartOffsetPropertyKey, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskContentPosition")]
		public TaskContentPosition TaskContentPosition {
			get { return (TaskContentPosition)GetValue(TaskContentPositionProperty); }
			set { SetValue(TaskContentPositionProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskContentIndent")]
		public double TaskContentIndent {
			get { return (double)GetValue(TaskContentIndentProperty); }
			set { SetValue(TaskContentIndentProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskContentTemplate")]
		public DataTemplate TaskContentTemplate {
			get { return (DataTemplate)GetValue(TaskContentTemplateProperty); }
			set { SetValue(TaskContentTemplateProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskContentTemplateSelector")]
		public DataTemplateSelector TaskContentTemplateSelector {
			get { return (DataTemplateSelector)GetValue(TaskContentTemplateSelectorProperty); }
			set { SetValue(TaskContentTemplateSelectorProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,HighlightGroups")]
		public bool HighlightGroups {
			get { return (bool)GetValue(HighlightGroupsProperty); }
			set { SetValue(HighlightGroupsProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ShowBaseline")]
		public bool ShowBaseline {
			get { return (bool)GetValue(ShowBaselineProperty); }
			set { SetValue(ShowBaselineProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskStyle")]
		public Style TaskStyle {
			get { return (Style)GetValue(TaskStyleProperty); }
			set { SetValue(TaskStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,SummaryTaskStyle")]
		public Style SummaryTaskStyle {
			get { return (Style)GetValue(SummaryTaskStyleProperty); }
			set { SetValue(SummaryTaskStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,MilestoneStyle")]
		public Style MilestoneStyle {
			get { return (Style)GetValue(MilestoneStyleProperty); }
			set { SetValue(MilestoneStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TaskBaselineStyle")]
		public Style TaskBaselineStyle {
			get { return (Style)GetValue(TaskBaselineStyleProperty); }
			set { SetValue(TaskBaselineStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,SummaryTaskBaselineStyle")]
		public Style SummaryTaskBaselineStyle {
			get { return (Style)GetValue(SummaryTaskBaselineStyleProperty); }
			set { SetValue(SummaryTaskBaselineStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,MilestoneBaselineStyle")]
		public Style MilestoneBaselineStyle {
			get { return (Style)GetValue(MilestoneBaselineStyleProperty); }
			set { SetValue(MilestoneBaselineStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,ConnectorStyle")]
		public Style ConnectorStyle {
			get { return (Style)GetValue(ConnectorStyleProperty); }
			set { SetValue(ConnectorStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,ResourceStyle")]
		public Style ResourceStyle {
			get { return (Style)GetValue(ResourceStyleProperty); }
			set { SetValue(ResourceStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,GanttRowStyle")]
		public Style GanttRowStyle {
			get { return (Style)GetValue(GanttRowStyleProperty); }
			set { SetValue(GanttRowStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,TimescaleRulerStyle")]
		public Style TimescaleRulerStyle {
			get { return (Style)GetValue(TimescaleRulerStyleProperty); }
			set { SetValue(TimescaleRulerStyleProperty, value); }
		}
		[Category("Appearance "), DXDescription("DevExpress.Xpf.Gantt.GanttView,UseResourcesAsTaskContent")]
		public bool? UseResourcesAsTaskContent {
			get { return (bool?)GetValue(UseResourcesAsTaskContentProperty); }
			set { SetValue(UseResourcesAsTaskContentProperty, value); }
		}
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public GanttResourcePalette ResourcePalette {
			get { return (GanttResourcePalette)GetValue(ResourcePaletteProperty); }
			set { SetValue(ResourcePaletteProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,NonworkingDayDisplayMode")]
		public TimeIntervalDisplayMode NonworkingDayDisplayMode {
			get { return (TimeIntervalDisplayMode)GetValue(NonworkingDayDisplayModeProperty); }
			set { SetValue(NonworkingDayDisplayModeProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,NonworkingTimeDisplayMode")]
		public TimeIntervalDisplayMode NonworkingTimeDisplayMode {
			get { return (TimeIntervalDisplayMode)GetValue(NonworkingTimeDisplayModeProperty); }
			set { SetValue(NonworkingTimeDisplayModeProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkdayRulesSource")]
		public IEnumerable WorkdayRulesSource {
			get { return (IEnumerable)GetValue(WorkdayRulesSourceProperty); }
			set { SetValue(WorkdayRulesSourceProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkdayRuleTemplate")]
		public DataTemplate WorkdayRuleTemplate {
			get { return (DataTemplate)GetValue(WorkdayRuleTemplateProperty); }
			set { SetValue(WorkdayRuleTemplateProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkdayRuleTemplateSelector")]
		public DataTemplateSelector WorkdayRuleTemplateSelector {
			get { return (DataTemplateSelector)GetValue(WorkdayRuleTemplateSelectorProperty); }
			set { SetValue(WorkdayRuleTemplateSelectorProperty, value); }
		}
		[Category("Strip Lines"), DXDescription("DevExpress.Xpf.Gantt.GanttView,StripLinesSource")]
		public IEnumerable StripLinesSource {
			get { return (IEnumerable)GetValue(StripLinesSourceProperty); }
			set { SetValue(StripLinesSourceProperty, value); }
		}
		[Category("Strip Lines"), DXDescription("DevExpress.Xpf.Gantt.GanttView,StripLineTemplate")]
		public DataTemplate StripLineTemplate {
			get { return (DataTemplate)GetValue(StripLineTemplateProperty); }
			set { SetValue(StripLineTemplateProperty, value); }
		}
		[Category("Strip Lines"), DXDescription("DevExpress.Xpf.Gantt.GanttView,StripLineTemplateSelector")]
		public DataTemplateSelector StripLineTemplateSelector {
			get { return (DataTemplateSelector)GetValue(StripLineTemplateSelectorProperty); }
			set { SetValue(StripLineTemplateSelectorProperty, value); }
		}
		[Category("Strip Lines"), DXDescription("DevExpress.Xpf.Gantt.GanttView,StripLineShowToolTipDelay")]
		public int StripLineShowToolTipDelay {
			get { return (int)GetValue(StripLineShowToolTipDelayProperty); }
			set { SetValue(StripLineShowToolTipDelayProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkingTimeRulesSource")]
		public IEnumerable WorkingTimeRulesSource {
			get { return (IEnumerable)GetValue(WorkingTimeRulesSourceProperty); }
			set { SetValue(WorkingTimeRulesSourceProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkingTimeRuleTemplate")]
		public DataTemplate WorkingTimeRuleTemplate {
			get { return (DataTemplate)GetValue(WorkingTimeRuleTemplateProperty); }
			set { SetValue(WorkingTimeRuleTemplateProperty, value); }
		}
		[Category("Work Intervals"), DXDescription("DevExpress.Xpf.Gantt.GanttView,WorkingTimeRuleTemplateSelector")]
		public DataTemplateSelector WorkingTimeRuleTemplateSelector {
			get { return (DataTemplateSelector)GetValue(WorkingTimeRuleTemplateSelectorProperty); }
			set { SetValue(WorkingTimeRuleTemplateSelectorProperty, value); }
		}
		[Category("Data"), DXDescription("DevExpress.Xpf.Gantt.GanttView,PredecessorLinksSource")]
		public object PredecessorLinksSource {
			get { return GetValue(PredecessorLinksSourceProperty); }
			set { SetValue(PredecessorLinksSourceProperty, value); }
		}
		[Category("Data"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ResourceLinksSource")]
		public object ResourceLinksSource {
			get { return GetValue(ResourceLinksSourceProperty); }
			set { SetValue(ResourceLinksSourceProperty, value); }
		}
		[Category("Data"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ResourcesSource")]
		public object ResourcesSource {
			get { return GetValue(ResourcesSourceProperty); }
			set { SetValue(ResourcesSourceProperty, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,ScheduleMode")]
		public ScheduleMode ScheduleMode {
			get { return (ScheduleMode)GetValue(ScheduleModeProperty); }
			set { SetValue(ScheduleModeProperty, value); }
		}
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public TimescaleRulerCollection Timescales {
			get { return (TimescaleRulerCollection)GetValue(TimescalesProperty); }
			internal set { SetValue(TimescalesPropertyKey, value); }
		}
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public double ActualTreeListWidth {
			get { return (double)GetValue(ActualTreeListWidthProperty); }
			private set { SetValue(ActualTreeListWidthPropertyKey, value); }
		}
		[Category("Options Behavior"), DXDescription("DevExpress.Xpf.Gantt.GanttView,CriticalPathHighlightMode")]
		public CriticalPathHighlightMode CriticalPathHighlightMode {
			get { return (CriticalPathHighlightMode)GetValue(CriticalPathHighlightModeProperty); }
			set { SetValue(CriticalPathHighlightModeProperty, value); }
		}
		[Category("Editing"), DXDescription("DevExpress.Xpf.Gantt.GanttView,AllowTaskMove")]
		public bool? AllowTaskMove {
			get { return (bool?)GetValue(AllowTaskMoveProperty); }
			set { SetValue(AllowTaskMoveProperty, value); }
		}
	}
}
