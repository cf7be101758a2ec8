/*
 * Declares the state of GanttView, a TreeListView subclass for Gantt charts. The state is
 * dependency property and routed event identifiers, constants, and the per-entity mapping data for
 * tasks, predecessor links, resources and resource links. Each group of mapping data pairs with a
 * SatelliteItemsProcessor and with lookup methods. The lookups turn a column binding-source enum,
 * or an unbound service column field name, into the matching mapping object. Lookup dictionaries,
 * item-link processors, rollback state and color bookkeeping are held in fields for other members
 * of the class to share.
 */
namespace DevExpress.Xpf.Gantt {
	#region using
	using DevExpress.Data;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using DevExpress.Xpf.Printing.Native;
	using DevExpress.Xpf.Grid;
	using DevExpress.Mvvm.Selection;
	using DevExpress.Mvvm.Gantt;
	using DevExpress.Xpf.Gantt.Native;
	using DevExpress.Xpf.Gantt.Native.Commands;
	using DevExpress.Xpf.Gantt.Native.Events;
	using DevExpress.Xpf.Grid.Native;
	using System.Windows.Automation.Peers;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Diagnostics.CodeAnalysis;
	using DevExpress.Xpf.Printing;
	using System.Threading.Tasks;
	using DevExpress.Data.Utils.ServiceModel;
	using Center = DevExpress.Xpf.Gantt.Native.Center;
	using DevExpress.Xpf.Gantt.Structures;
	using DevExpress.Xpf.Core.Native;
	using DevExpress.Xpf.Core;
	using Mvvm = DevExpress.Mvvm.Native;
	using DevExpress.Utils;
	using DevExpress.Mvvm;
	using System.Windows.Markup;
	using System.Linq.Expressions;
	using DevExpress.Mvvm.Collections;
	using TimeIntervalDisplayMode = DevExpress.Xpf.Gantt.TimeIntervalDisplayMode;
	using DevExpress.Xpf.Editors.Settings;
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.Mvvm.UI;
	using System.Windows.Controls;
	using DevExpress.Data.Filtering;
	using DevExpress.Mvvm.DataAnnotations;
	using PlatformAgnostic = DevExpress.Data.Utils.ServiceModel.PlatformAgnostic;
	#endregion using
	public partial class GanttView : TreeListView {
		/// <summary>
		/// Resource-link mapping data. The generic arguments give the item type, the binding-source
		/// enum, the change kind and the item change set, then the value type. Task and resource
		/// are typed object so any key type fits, while allocation percentage is a double.
		/// </summary>
		internal MappingData<GanttResourceLinkData, GanttRLColumnBindingSource, ResourceLinkMappingsChange, GanttResourceLinkData.Changes, object> ResourceLinkTaskMappingData;
		internal MappingData<GanttResourceLinkData, GanttRLColumnBindingSource, ResourceLinkMappingsChange, GanttResourceLinkData.Changes, object> ResourceLinkResourceMappingData;
		internal MappingData<GanttResourceLinkData, GanttRLColumnBindingSource, ResourceLinkMappingsChange, GanttResourceLinkData.Changes, double> ResourceLinkAllocationPercentageMappingData;
		/// <summary>
		/// The processor uses the same item, binding-source and change types as the three mapping
		/// fields above, and yields GanttResourceLink items.
		/// </summary>
		internal SatelliteItemsProcessor<GanttResourceLinkData, GanttRLColumnBindingSource, ResourceLinkMappingsChange, GanttResourceLink> ResourceLinksProcessor;
		/// <summary>
		/// Identifier behind the ResourceLinkMappings wrapper further down.
		/// </summary>
		public static readonly DependencyProperty ResourceLinkMappingsProperty;
		/// <summary>
		/// An iterator, so each field is read only when the sequence is enumerated. A caller that
		/// stores the result sees the field values current at enumeration time. The order is fixed:
		/// task, resource, allocation percentage. A field that is still null is yielded as null
		/// rather than skipped.
		/// </summary>
		internal IEnumerable<IMappingData<ResourceLinkMappingsChange>> GetResourceLinkActualMappings() {
			yield return ResourceLinkTaskMappingData;
			yield return ResourceLinkResourceMappingData;
			yield return ResourceLinkAllocationPercentageMappingData;
		}
		/// <summary>
		/// Maps a resource-link binding source to its mapping field, one case per field. Any other
		/// value, such as an integer cast to the enum, throws InvalidOperationException. The
		/// overload at 87 is picked at compile time by the enum type of the argument.
		/// </summary>
		internal IMappingData GetMappingData(GanttRLColumnBindingSource mapping) {
			switch(mapping) {
				case GanttRLColumnBindingSource.Task: return ResourceLinkTaskMappingData;
				case GanttRLColumnBindingSource.Resource: return ResourceLinkResourceMappingData;
				case GanttRLColumnBindingSource.AllocationPercentage: return ResourceLinkAllocationPercentageMappingData;
				default: throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Translates an unbound service column field name into a resource-link binding source.
		/// Matching is exact and ordinal, so "DX$GanttRLTask" gives Task but "DX$GanttRLtask" gives
		/// null. Any unlisted name, including a null string, falls through to return null, which
		/// callers must handle as "not a resource-link column".
		/// </summary>
		internal static GanttRLColumnBindingSource? GetRLMappingByUnboundColumnFieldName(string fieldName) {
			switch(fieldName) {
				case "DX$GanttRLTask": return GanttRLColumnBindingSource.Task;
				case "DX$GanttRLResource": return GanttRLColumnBindingSource.Resource;
				case "DX$GanttRLAllocationPercentage": return GanttRLColumnBindingSource.AllocationPercentage;
			}
			return null;
		}
		/// <summary>
		/// Both accessors go only through GetValue/SetValue. Bindings, styles and XAML set the
		/// dependency property directly, so any logic put in this setter would be bypassed by them.
		/// </summary>
		[Description("DevExpress.Xpf.Gantt.GanttView,ResourceLinkMappings")]
		[Category("Options Behavior")]
		public GanttResourceLinkMappings ResourceLinkMappings {
			get { return (GanttResourceLinkMappings)GetValue(ResourceLinkMappingsProperty); }
			set { SetValue(ResourceLinkMappingsProperty, value); }
		}
		/// <summary>
		/// Resource mapping data. Name is typed string and key is object. Color is a nullable
		/// Color, so a resource without a mapped color carries null rather than a default color.
		/// </summary>
		internal MappingData<GanttResourceData, GanttRColumnBindingSource, ResourceMappingsChange, GanttResourceData.Changes, string> ResourceNameMappingData;
		internal MappingData<GanttResourceData, GanttRColumnBindingSource, ResourceMappingsChange, GanttResourceData.Changes, object> ResourceKeyMappingData;
		internal MappingData<GanttResourceData, GanttRColumnBindingSource, ResourceMappingsChange, GanttResourceData.Changes, Color?> ResourceColorMappingData;
		/// <summary>
		/// Processor over resource data that yields GanttResource items, sharing its generic
		/// arguments with the three mapping fields above.
		/// </summary>
		internal SatelliteItemsProcessor<GanttResourceData, GanttRColumnBindingSource, ResourceMappingsChange, GanttResource> ResourcesProcessor;
		public static readonly DependencyProperty ResourceMappingsProperty;
		/// <summary>
		/// Same deferred iterator pattern as the resource-link version, in the fixed order name,
		/// key, color.
		/// </summary>
		internal IEnumerable<IMappingData<ResourceMappingsChange>> GetResourceActualMappings() {
			yield return ResourceNameMappingData;
			yield return ResourceKeyMappingData;
			yield return ResourceColorMappingData;
		}
		/// <summary>
		/// Resource counterpart of the lookup at 55. It has one case per resource mapping field and
		/// throws InvalidOperationException for any other enum value.
		/// </summary>
		internal IMappingData GetMappingData(GanttRColumnBindingSource mapping) {
			switch(mapping) {
				case GanttRColumnBindingSource.Name: return ResourceNameMappingData;
				case GanttRColumnBindingSource.Key: return ResourceKeyMappingData;
				case GanttRColumnBindingSource.Color: return ResourceColorMappingData;
				default: throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Routed event identifiers. The Query and Calculate events let handlers decide or compute
		/// values. The interactive edits below come in groups that start with a Begin event and end
		/// in either a completed or a canceled event.
		/// </summary>
		public static readonly RoutedEvent RequestTimescaleRulersEvent;
		public static readonly RoutedEvent AddingNewPredecessorLinkEvent;
		public static readonly RoutedEvent AddingNewResourceLinkEvent;
		public static readonly RoutedEvent TasksScheduledEvent;
		public static readonly RoutedEvent CalculateSummaryTaskProgressEvent;
		public static readonly RoutedEvent CalculateSummaryTaskBoundsEvent;
		public static readonly RoutedEvent QueryKeepTasksLinkedEvent;
		public static readonly RoutedEvent QueryAllowScheduleTaskEvent;
		public static readonly RoutedEvent QueryAllowPredecessorLinkEditEvent;
		public static readonly RoutedEvent QueryAllowPredecessorEditEvent;
		/// <summary>
		/// Task move group: begin, moving, moved and canceled. A handler that must undo state set
		/// in Begin needs to handle both TaskMoved and TaskMoveCanceled.
		/// </summary>
		public static readonly RoutedEvent BeginTaskMoveEvent;
		public static readonly RoutedEvent TaskMovingEvent;
		public static readonly RoutedEvent TaskMovedEvent;
		public static readonly RoutedEvent TaskMoveCanceledEvent;
		/// <summary>
		/// Finish-date drag group, with the same four-stage shape as task move.
		/// </summary>
		public static readonly RoutedEvent BeginTaskFinishDateMoveEvent;
		public static readonly RoutedEvent TaskFinishDateMovingEvent;
		public static readonly RoutedEvent TaskFinishDateMovedEvent;
		public static readonly RoutedEvent TaskFinishDateMoveCanceledEvent;
		/// <summary>
		/// Progress drag group, with the same four stages.
		/// </summary>
		public static readonly RoutedEvent BeginProgressMoveEvent;
		public static readonly RoutedEvent ProgressMovingEvent;
		public static readonly RoutedEvent ProgressMovedEvent;
		public static readonly RoutedEvent ProgressMoveCanceledEvent;
		/// <summary>
		/// Drawing a new task with the mouse: begin, drawing, drawn and canceled.
		/// </summary>
		public static readonly RoutedEvent BeginNewTaskDrawEvent;
		public static readonly RoutedEvent NewTaskDrawingEvent;
		public static readonly RoutedEvent NewTaskDrawnEvent;
		public static readonly RoutedEvent NewTaskDrawCanceledEvent;
		/// <summary>
		/// Predecessor link editing has only begin, edited and canceled, with no in-progress event
		/// between them.
		/// </summary>
		public static readonly RoutedEvent BeginPredecessorLinkEditEvent;
		public static readonly RoutedEvent PredecessorLinkEditedEvent;
		public static readonly RoutedEvent PredecessorLinkEditCanceledEvent;
		/// <summary>
		/// Predecessor-link mapping data. The task and predecessor task are typed object (key
		/// values), link type is PredecessorLinkType, and lag is a TimeSpan.
		/// </summary>
		internal MappingData<GanttConnectorData, GanttPLColumnBindingSource, PredecessorLinkMappingsChange, GanttConnectorData.Changes, object> PredecessorLinkTaskMappingData;
		internal MappingData<GanttConnectorData, GanttPLColumnBindingSource, PredecessorLinkMappingsChange, GanttConnectorData.Changes, object> PredecessorLinkPredecessorTaskMappingData;
		internal MappingData<GanttConnectorData, GanttPLColumnBindingSource, PredecessorLinkMappingsChange, GanttConnectorData.Changes, PredecessorLinkType> PredecessorLinkLinkTypeMappingData;
		internal MappingData<GanttConnectorData, GanttPLColumnBindingSource, PredecessorLinkMappingsChange, GanttConnectorData.Changes, TimeSpan> PredecessorLinkLagMappingData;
		/// <summary>
		/// Processor that yields GanttPredecessorLink items from connector data, sharing the
		/// predecessor-link generic arguments.
		/// </summary>
		internal SatelliteItemsProcessor<GanttConnectorData, GanttPLColumnBindingSource, PredecessorLinkMappingsChange, GanttPredecessorLink> PredecessorLinksProcessor;
		public static readonly DependencyProperty PredecessorLinkMappingsProperty;
		/// <summary>
		/// Scroll step 10 and default scroll margin 50. They are constants, so changing them needs
		/// a rebuild of any assembly that compiles them in.
		/// </summary>
		const double scrollStep = 10d;
		const double defaultScrollMargin = 50d;
		const double defaultTreeListWidth = 200d;
		/// <summary>
		/// Category names kept as string constants so several members can share the same text.
		/// </summary>
		const string WorkIntervalsCategory = "Work Intervals";
		const string StripLinesCategory = "Strip Lines";
		/// <summary>
		/// new GridLength(double) makes a pixel-unit length, so the default tree list length is a
		/// fixed 200 rather than star or auto sizing.
		/// </summary>
		static readonly GridLength DefaultTreeListLength = new GridLength(defaultTreeListWidth);
		/// <summary>
		/// The default zoom is one day. The default zoom range is TimeSpanRange.Infinite, so by
		/// default no zoom value falls outside it.
		/// </summary>
		static readonly TimeSpan DefaultZoom = TimeSpan.FromDays(1);
		static readonly TimeSpanRange DefaultZoomRange = TimeSpanRange.Infinite;
		/// <summary>
		/// Internal so other types in the assembly can reuse the same 3d default splitter width.
		/// </summary>
		internal const double DefaultSplitterWidth = 3d;
		/// <summary>
		/// Private attached properties excluded from the dependency property consistency check. The
		/// workday, working-time and strip-line attached behaviors each get one.
		/// </summary>
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty WorkdayRulesAttachedBehaviorProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty WorkingTimeRulesAttachedBehaviorProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty StripLinesAttachedBehaviorProperty;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, SetterVisibility = MemberVisibility.Private, NonBrowsable = true)]
		public static readonly DependencyProperty TimescalesProperty;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, SetterVisibility = MemberVisibility.Protected, NonBrowsable = true)]
		public static readonly DependencyProperty ActualTreeListWidthProperty;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, NonBrowsable = true)]
		public static readonly DependencyProperty ResourcePaletteProperty;
		/// <summary>
		/// Casts base.Grid to GanttControl. A null Grid gives null, and a grid of another type
		/// throws InvalidCastException on access.
		/// </summary>
		internal GanttControl Gantt { get { return (GanttControl)base.Grid; } }
		/// <summary>
		/// Item-link processors are readonly, so each is assigned once during construction. They
		/// cover a node's incoming and outgoing connectors, a node's resource links, and the
		/// resource links of each resource data item.
		/// </summary>
		internal readonly ItemLinksProcessor<GanttConnectorData, GanttNode> NodeIncomingConnectorsProcessor, NodeOutgoingConnectorsProcessor;
		internal readonly ItemLinksProcessor<GanttResourceLinkData, GanttNode> NodeResourceLinksProcessor;
		internal readonly ItemLinksProcessor<GanttResourceLinkData, GanttResourceData> ResourceDataResourceLinksProcessor;
		/// <summary>
		/// Rollback state. The Option wrapper lets the code tell "no node data saved" apart from
		/// saved data. The list keeps column and value pairs, and the locker guards the rollback
		/// steps.
		/// </summary>
		Mvvm.Option<NodeRollbackData> nodeRollbackData;
		readonly List<Tuple<GanttColumn, object>> customRollbackData;
		readonly Locker rollbackLocker;
		/// <summary>
		/// Optional date range, held in an Option so that "no range" is a distinct state from any
		/// range value.
		/// </summary>
		Mvvm.Option<DateTimeRange> newNodeRange;
		/// <summary>
		/// A postponed delete-and-schedule action with its own data type, and a dispatcher action
		/// for the critical path. Both are readonly, so one instance of each is reused for the life
		/// of the view.
		/// </summary>
		readonly PostponedAction<DeleteAndScheduleActionData> deleteAndScheduleAction;
		readonly DispatcherAction updateCriticalPathAction;
		Action onEndDataUpdateScheduleAction;
		internal readonly TimescaleController TimescaleController;
		/// <summary>
		/// Lazy defers building the connector router until its Value is first read.
		/// </summary>
		readonly Lazy<GanttConnectorRouter> ganttConnectorRouter;
		/// <summary>
		/// Nullable bool, so this setting has three states: true, false, and null for not yet
		/// decided.
		/// </summary>
		internal bool? UseDefaultTaskMappings;
		internal LogicalToDisplay Viewport;
		/// <summary>
		/// A hash set, so a connector appears at most once among the visible connectors.
		/// </summary>
		internal readonly ObservableHashSet<GanttConnectorData> VisibleConnectors;
		/// <summary>
		/// Key lookups for nodes and resource data. Dictionary rejects null keys and has at most
		/// one entry per key. Add throws on a duplicate, while the indexer overwrites the existing
		/// entry.
		/// </summary>
		internal readonly Dictionary<object, GanttNode> NodeByKey;
		internal readonly Dictionary<object, GanttResourceData> ResourceDataByKey;
		/// <summary>
		/// Two color collections: a plain list and a dictionary that holds at most one color per
		/// key object.
		/// </summary>
		internal readonly List<Color> ResourceColorsRest;
		internal readonly Dictionary<object, Color> UsedResourceColors;
		GanttScrollBarContainer chartScrollBar;
		bool commitEditingInProgress;
		/// <summary>
		/// Current edit state of the view, kept with the header control, scroll bar locker and
		/// viewport row list.
		/// </summary>
		GanttViewEditState editState;
		GanttHeaderControl ganttHeaderControl;
		Locker ScrollBarLocker;
		List<GanttViewportRow> ganttViewportRows;
		/// <summary>
		/// Every service field name here and at 65 to 67 starts with this prefix. A prefix test on
		/// a field name therefore matches all of them, for example "DX$GanttSelfColumn" and
		/// "DX$GanttRange".
		/// </summary>
		internal const string GanttServiceColumnPrefix = "DX$Gantt";
		internal const string SelfKeyFieldName = "DX$GanttSelfColumn";
		internal const string DateRangeFieldName = "DX$GanttRange";
		/// <summary>
		/// A named null object, so code can compare against or pass NullTask instead of a bare
		/// null.
		/// </summary>
		internal static readonly object NullTask = null;
		/// <summary>
		/// Duration calculator together with a cached actual workday duration and a double factor.
		/// The cache field sits next to the read-only ActualWorkdayDuration property at 283.
		/// </summary>
		internal DurationCalculator DurationCalculator;
		internal TimeSpan ActualWorkdayDurationCache;
		internal double DaytimeBaseFactor;
		/// <summary>
		/// Two connector hash sets, each holding any given connector at most once.
		/// </summary>
		internal HashSet<GanttConnectorData> InvalidatedInvalidConnectors;
		internal HashSet<GanttConnectorData> InvalidConnectors;
		/// <summary>
		/// Task mapping data. Start and finish are DateTime? so a missing date is null. Duration is
		/// a non-nullable TimeSpan, progress is a double and name is a string.
		/// </summary>
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, DateTime?> TaskStartDateMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, DateTime?> TaskFinishDateMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, TimeSpan> TaskDurationMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, double> TaskProgressMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, string> TaskNameMappingData;
		/// <summary>
		/// Besides value mappings, tasks use selector data for child nodes, predecessor links and
		/// resource links, and field-name data for key and parent. All of them report
		/// TaskMappingsChange.
		/// </summary>
		internal SelectorData<TaskMappingsChange, IChildNodesSelector> TaskChildNodesSelectorData;
		internal FieldNameData<TaskMappingsChange> TaskKeyFieldNameData;
		internal FieldNameData<TaskMappingsChange> TaskParentFieldNameData;
		internal SelectorData<TaskMappingsChange, IPredecessorLinksSelector> TaskPredecessorLinksSelectorData;
		/// <summary>
		/// Baseline mappings mirror the start, finish and duration mappings with the same value
		/// types.
		/// </summary>
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, DateTime?> TaskBaselineStartDateMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, DateTime?> TaskBaselineFinishDateMappingData;
		internal MappingData<GanttNode, GanttColumnBindingSource, TaskMappingsChange, GanttNode.Changes, TimeSpan> TaskBaselineDurationMappingData;
		internal SelectorData<TaskMappingsChange, IResourceLinksSelector> TaskResourceLinksSelectorData;
		/// <summary>
		/// Public identifiers for the task mapping, selector and path properties whose data is kept
		/// in the fields above.
		/// </summary>
		public static readonly DependencyProperty StartDateMappingProperty;
		public static readonly DependencyProperty FinishDateMappingProperty;
		public static readonly DependencyProperty DurationMappingProperty;
		public static readonly DependencyProperty ProgressMappingProperty;
		public static readonly DependencyProperty NameMappingProperty;
		public static readonly DependencyProperty PredecessorLinksSelectorProperty;
		public static readonly DependencyProperty PredecessorLinksPathProperty;
		public static readonly DependencyProperty BaselineStartDateMappingProperty;
		public static readonly DependencyProperty BaselineFinishDateMappingProperty;
		public static readonly DependencyProperty BaselineDurationMappingProperty;
		public static readonly DependencyProperty ResourceLinksSelectorProperty;
		public static readonly DependencyProperty ResourceLinksPathProperty;
		public static readonly DependencyProperty TimescaleRulerCountProperty;
		public static readonly DependencyProperty TreeListWidthProperty;
		public static readonly DependencyProperty SplitterWidthProperty;
		public static readonly DependencyProperty GanttAreaHorizontalScrollBarVisibilityProperty;
		public static readonly DependencyProperty ZoomProperty;
		public static readonly DependencyProperty FirstVisibleDateProperty;
		public static readonly DependencyProperty ZoomRangeProperty;
		public static readonly DependencyProperty ScrollMarginProperty;
		public static readonly DependencyProperty ScrollModeProperty;
		/// <summary>
		/// Each public identifier paired with a private DependencyPropertyKey is a read-only
		/// dependency property. Only code holding the key can call SetValue, and everyone else can
		/// only read it.
		/// </summary>
		public static readonly DependencyProperty ActualSplitterWidthProperty;
		static readonly DependencyPropertyKey ActualSplitterWidthPropertyKey;
		public static readonly DependencyProperty ChartWidthProperty;
		static readonly DependencyPropertyKey ChartWidthPropertyKey;
		public static readonly DependencyProperty ChartExtentProperty;
		static readonly DependencyPropertyKey ChartExtentPropertyKey;
		public static readonly DependencyProperty ChartOffsetProperty;
		static readonly DependencyPropertyKey ChartOffsetPropertyKey;
		/// <summary>
		/// Task content placement, indent and template, followed by the on-screen styles for tasks,
		/// summaries, milestones, baselines, connectors, resources, rows and rulers.
		/// </summary>
		public static readonly DependencyProperty TaskContentPositionProperty;
		public static readonly DependencyProperty TaskContentIndentProperty;
		public static readonly DependencyProperty TaskContentTemplateProperty;
		public static readonly DependencyProperty TaskContentTemplateSelectorProperty;
		public static readonly DependencyProperty HighlightGroupsProperty;
		public static readonly DependencyProperty ShowBaselineProperty;
		public static readonly DependencyProperty TaskStyleProperty;
		public static readonly DependencyProperty SummaryTaskStyleProperty;
		public static readonly DependencyProperty MilestoneStyleProperty;
		public static readonly DependencyProperty TaskBaselineStyleProperty;
		public static readonly DependencyProperty SummaryTaskBaselineStyleProperty;
		public static readonly DependencyProperty MilestoneBaselineStyleProperty;
		public static readonly DependencyProperty ConnectorStyleProperty;
		public static readonly DependencyProperty ResourceStyleProperty;
		public static readonly DependencyProperty GanttRowStyleProperty;
		public static readonly DependencyProperty TimescaleRulerStyleProperty;
		public static readonly DependencyProperty UseResourcesAsTaskContentProperty;
		/// <summary>
		/// Nonworking-time display modes and the sources, templates and selectors for workday
		/// rules, working-time rules and strip lines.
		/// </summary>
		public static readonly DependencyProperty NonworkingDayDisplayModeProperty;
		public static readonly DependencyProperty NonworkingTimeDisplayModeProperty;
		public static readonly DependencyProperty WorkdayRulesSourceProperty;
		public static readonly DependencyProperty WorkdayRuleTemplateProperty;
		public static readonly DependencyProperty WorkdayRuleTemplateSelectorProperty;
		public static readonly DependencyProperty StripLinesSourceProperty;
		public static readonly DependencyProperty StripLineTemplateProperty;
		public static readonly DependencyProperty StripLineTemplateSelectorProperty;
		public static readonly DependencyProperty StripLineShowToolTipDelayProperty;
		public static readonly DependencyProperty WorkingTimeRulesSourceProperty;
		public static readonly DependencyProperty WorkingTimeRuleTemplateProperty;
		public static readonly DependencyProperty WorkingTimeRuleTemplateSelectorProperty;
		/// <summary>
		/// Data sources for predecessor links, resource links and resources, which feed the
		/// processors declared above.
		/// </summary>
		public static readonly DependencyProperty PredecessorLinksSourceProperty;
		public static readonly DependencyProperty ResourceLinksSourceProperty;
		public static readonly DependencyProperty ResourcesSourceProperty;
		public static readonly DependencyProperty ScheduleModeProperty;
		/// <summary>
		/// Keys for the read-only Timescales and ActualTreeListWidth properties declared near the
		/// top of the class.
		/// </summary>
		static readonly DependencyPropertyKey TimescalesPropertyKey;
		static readonly DependencyPropertyKey ActualTreeListWidthPropertyKey;
		public static readonly DependencyProperty CriticalPathHighlightModeProperty;
		/// <summary>
		/// Allow flags that gate each interactive edit, plus snapping, link validation, scheduling
		/// on edit and commit-on-cell-change options.
		/// </summary>
		public static readonly DependencyProperty AllowTaskMoveProperty;
		public static readonly DependencyProperty AllowTaskFinishDateMoveProperty;
		public static readonly DependencyProperty AllowTaskProgressMoveProperty;
		public static readonly DependencyProperty AllowEditConnectorsProperty;
		public static readonly DependencyProperty AllowTaskRemoveProperty;
		public static readonly DependencyProperty AllowDrawNewTaskProperty;
		public static readonly DependencyProperty AllowSummaryTaskFinishDateMoveProperty;
		public static readonly DependencyProperty AllowSummaryTaskProgressMoveProperty;
		public static readonly DependencyProperty AllowSummaryTaskResourceLinksEditProperty;
		public static readonly DependencyProperty SnapTaskDateTimeOnEditingProperty;
		public static readonly DependencyProperty AllowValidatePredecessorLinksProperty;
		public static readonly DependencyProperty AllowSchedulingOnEditingProperty;
		public static readonly DependencyProperty CommitEditingOnCellValueChangedProperty;
		/// <summary>
		/// Tool tip content templates, one for each interactive edit kind.
		/// </summary>
		public static readonly DependencyProperty TaskMoveToolTipContentTemplateProperty;
		public static readonly DependencyProperty MilestoneMoveToolTipContentTemplateProperty;
		public static readonly DependencyProperty TaskFinishDateMoveToolTipContentTemplateProperty;
		public static readonly DependencyProperty TaskProgressMoveToolTipContentTemplateProperty;
		public static readonly DependencyProperty DrawNewTaskToolTipContentTemplateProperty;
		public static readonly DependencyProperty EditConnectorToolTipContentTemplateProperty;
		/// <summary>
		/// Read-only through ActualWorkdayDurationPropertyKey at 322, with its setter limited to
		/// private visibility by the attribute.
		/// </summary>
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, SetterVisibility = MemberVisibility.Private)]
		public static readonly DependencyProperty ActualWorkdayDurationProperty;
		/// <summary>
		/// Print-time scroll margin and date range, kept separate from the on-screen scroll margin
		/// and first visible date.
		/// </summary>
		public static readonly DependencyProperty PrintGanttAreaScrollMarginProperty;
		public static readonly DependencyProperty PrintDateRangeProperty;
		#region Print Styles
		/// <summary>
		/// Print styles mirror the on-screen styles at 234 to 243, so printing can be styled
		/// independently. The marked time intervals style has no on-screen counterpart in this
		/// list.
		/// </summary>
		public static readonly DependencyProperty PrintTaskStyleProperty;
		public static readonly DependencyProperty PrintSummaryTaskStyleProperty;
		public static readonly DependencyProperty PrintMilestoneStyleProperty;
		public static readonly DependencyProperty PrintTaskBaselineStyleProperty;
		public static readonly DependencyProperty PrintConnectorStyleProperty;
		public static readonly DependencyProperty PrintSummaryTaskBaselineStyleProperty;
		public static readonly DependencyProperty PrintMilestoneBaselineStyleProperty;
		public static readonly DependencyProperty PrintResourceStyleProperty;
		public static readonly DependencyProperty PrintGanttRowStyleProperty;
		public static readonly DependencyProperty PrintTimescaleRulerStyleProperty;
		public static readonly DependencyProperty PrintMarkedTimeIntervalsStyleProperty;
		#endregion Print Styles
		public static readonly DependencyProperty PrintTaskContentTemplateProperty;
		public static readonly DependencyProperty PrintTaskContentTemplateSelectorProperty;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, NonBrowsable = true)]
		public static readonly DependencyProperty PrintGanttRowTemplateProperty;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, NonBrowsable = true)]
		public static readonly DependencyProperty PrintTimescaleTemplateProperty;
		/// <summary>
		/// Read-only actual print template and selector. Each has its own key, so only this class
		/// can set the value it resolves.
		/// </summary>
		public static readonly DependencyProperty ActualPrintTaskContentTemplateProperty;
		static readonly DependencyPropertyKey ActualPrintTaskContentTemplatePropertyKey;
		public static readonly DependencyProperty ActualPrintTaskContentTemplateSelectorProperty;
		static readonly DependencyPropertyKey ActualPrintTaskContentTemplateSelectorPropertyKey;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, NonBrowsable = true)]
		public static readonly DependencyProperty PrintPageContainerTemplateProperty;
		public static readonly DependencyProperty PrintAreaProperty;
		public static readonly DependencyProperty PrintHeadersOnFirstPageOnlyProperty;
		bool actualUseResourcesAsTaskContent;
		IList editableResourceLinks;
		/// <summary>
		/// Workday rules, working-time rules and strip lines are exposed read-only through their
		/// keys, separate from the settable source properties at 247 to 254.
		/// </summary>
		private static readonly DependencyPropertyKey WorkdayRulesPropertyKey;
		public static readonly DependencyProperty WorkdayRulesProperty;
		private static readonly DependencyPropertyKey WorkingTimeRulesPropertyKey;
		public static readonly DependencyProperty WorkingTimeRulesProperty;
		private static readonly DependencyPropertyKey StripLinesPropertyKey;
		public static readonly DependencyProperty StripLinesProperty;
		static readonly DependencyPropertyKey ActualWorkdayDurationPropertyKey;
		/// <summary>
		/// Routed event for querying which task edit actions are allowed.
		/// </summary>
		public static readonly RoutedEvent QueryAllowedTaskEditActionEvent;
		[DPAccessModifier(MemberVisibility.Internal, MemberVisibility.Internal, SetterVisibility = MemberVisibility.Private, NonBrowsable = true)]
		public static readonly DependencyProperty HitTestVisibilityProperty;
	}
}
