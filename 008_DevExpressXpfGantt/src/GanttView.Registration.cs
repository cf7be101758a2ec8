/*
 * Registers, once for the type, every dependency property, read-only property key, routed event
 * and metadata override that GanttView exposes, all inside its static constructor. The
 * property-changed and coerce callbacks named here are static handlers on the view, so setting any
 * of these properties from XAML or from code runs the view's own update logic. Three static
 * defaults (tree-list width, zoom and zoom range) are assigned partway through and then read by
 * the fluent registrator chain, so their assignments have to stay ahead of it. The constructor
 * ends with metadata overrides for an inherited print property and a scroll-bar property key from
 * the base grid types.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Gantt {
    public partial class GanttView : TreeListView {
        /// <summary>
        /// Runs once, before the first GanttView is created or any of its static members is used.
        /// Every static field it fills is an identifier that the rest of the class uses for
        /// GetValue, SetValue, AddHandler and RaiseEvent. If any call here throws, the type
        /// initializer fails and every later use of GanttView raises TypeInitializationException.
        /// Registering the same property or event name twice for GanttView is one way to cause
        /// that, so a new name added here must be unique for this owner.
        /// </summary>
        static GanttView() {
            // The default is null, and OnResourceLinkMappingsChanged runs only when the effective
            // value changes. Assigning the same mappings instance a second time therefore does not
            // call it again, so any work that must repeat has to be triggered some other way.
            ResourceLinkMappingsProperty = DependencyProperty.Register("ResourceLinkMappings", typeof(GanttResourceLinkMappings), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnResourceLinkMappingsChanged)));
            // Same pattern as the resource-link mappings: a null default, its own changed callback
            // and no coercion, so any value of the declared type, null included, is stored as
            // given.
            ResourceMappingsProperty = DependencyProperty.Register("ResourceMappings", typeof(GanttResourceMappings), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnResourceMappingsChanged)));
            // RoutingStrategy.Direct means the event is raised only on the view itself and neither
            // bubbles to ancestors nor tunnels from them, so handlers must be attached to the
            // GanttView instance. Every routed event registered in this constructor uses Direct
            // routing and an EventHandler of its own argument type.
            RequestTimescaleRulersEvent = EventManager.RegisterRoutedEvent("RequestTimescaleRulers", RoutingStrategy.Direct, typeof(EventHandler<RequestTimescaleRulersEventArgs>), typeof(GanttView));
            // The handler type is fixed here. AddHandler with a delegate that is not
            // EventHandler<AddingNewPredecessorLinkEventArgs> is rejected by WPF with an
            // ArgumentException.
            AddingNewPredecessorLinkEvent = EventManager.RegisterRoutedEvent("AddingNewPredecessorLink", RoutingStrategy.Direct, typeof(EventHandler<AddingNewPredecessorLinkEventArgs>), typeof(GanttView));
            // Mirrors the predecessor-link event above, with its own argument type for resource
            // links, so the two need separate handlers.
            AddingNewResourceLinkEvent = EventManager.RegisterRoutedEvent("AddingNewResourceLink", RoutingStrategy.Direct, typeof(EventHandler<AddingNewResourceLinkEventArgs>), typeof(GanttView));
            // Registration only creates the identifier. The view has to raise it with a
            // TasksScheduledEventArgs instance, and only handlers on the view itself receive it.
            TasksScheduledEvent = EventManager.RegisterRoutedEvent("TasksScheduled", RoutingStrategy.Direct, typeof(EventHandler<TasksScheduledEventArgs>), typeof(GanttView));
            // The summary-task progress and bounds events are registered separately, each with its
            // own argument type, so a handler for one never receives the other.
            CalculateSummaryTaskProgressEvent = EventManager.RegisterRoutedEvent("CalculateSummaryTaskProgress", RoutingStrategy.Direct, typeof(EventHandler<CalculateSummaryTaskProgressEventArgs>), typeof(GanttView));
            CalculateSummaryTaskBoundsEvent = EventManager.RegisterRoutedEvent("CalculateSummaryTaskBounds", RoutingStrategy.Direct, typeof(EventHandler<CalculateSummaryTaskBoundsEventArgs>), typeof(GanttView));
            // The four Query events that follow are registered identically apart from name and
            // argument type. The registration fixes only name, routing and handler type; how a
            // handler's answer is read is decided wherever the view raises the event.
            QueryKeepTasksLinkedEvent = EventManager.RegisterRoutedEvent("QueryKeepTasksLinked", RoutingStrategy.Direct, typeof(EventHandler<QueryKeepTasksLinkedEventArgs>), typeof(GanttView));
            QueryAllowScheduleTaskEvent = EventManager.RegisterRoutedEvent("QueryAllowScheduleTask", RoutingStrategy.Direct, typeof(EventHandler<QueryAllowScheduleTaskEventArgs>), typeof(GanttView));
            QueryAllowPredecessorLinkEditEvent = EventManager.RegisterRoutedEvent("QueryAllowPredecessorLinkEdit", RoutingStrategy.Direct, typeof(EventHandler<QueryAllowPredecessorLinkEditEventArgs>), typeof(GanttView));
            QueryAllowPredecessorEditEvent = EventManager.RegisterRoutedEvent("QueryAllowPredecessorEdit", RoutingStrategy.Direct, typeof(EventHandler<QueryAllowPredecessorEditEventArgs>), typeof(GanttView));
            // The first of four consecutive move events (Begin, Moving, Moved, MoveCanceled), each
            // with a matching argument type. The same four-part naming repeats below for
            // finish-date moves, progress moves and new-task drawing.
            BeginTaskMoveEvent = EventManager.RegisterRoutedEvent("BeginTaskMove", RoutingStrategy.Direct, typeof(EventHandler<BeginTaskMoveEventArgs>), typeof(GanttView));
            TaskMovingEvent = EventManager.RegisterRoutedEvent("TaskMoving", RoutingStrategy.Direct, typeof(EventHandler<TaskMovingEventArgs>), typeof(GanttView));
            TaskMovedEvent = EventManager.RegisterRoutedEvent("TaskMoved", RoutingStrategy.Direct, typeof(EventHandler<TaskMovedEventArgs>), typeof(GanttView));
            // Closes the task-move group; a handler written for TaskMovedEventArgs cannot be
            // attached here because the argument type differs.
            TaskMoveCanceledEvent = EventManager.RegisterRoutedEvent("TaskMoveCanceled", RoutingStrategy.Direct, typeof(EventHandler<TaskMoveCanceledEventArgs>), typeof(GanttView));
            // Second four-event group, for the finish date, built the same way as the task-move
            // group.
            BeginTaskFinishDateMoveEvent = EventManager.RegisterRoutedEvent("BeginTaskFinishDateMove", RoutingStrategy.Direct, typeof(EventHandler<BeginTaskFinishDateMoveEventArgs>), typeof(GanttView));
            TaskFinishDateMovingEvent = EventManager.RegisterRoutedEvent("TaskFinishDateMoving", RoutingStrategy.Direct, typeof(EventHandler<TaskFinishDateMovingEventArgs>), typeof(GanttView));
            TaskFinishDateMovedEvent = EventManager.RegisterRoutedEvent("TaskFinishDateMoved", RoutingStrategy.Direct, typeof(EventHandler<TaskFinishDateMovedEventArgs>), typeof(GanttView));
            TaskFinishDateMoveCanceledEvent = EventManager.RegisterRoutedEvent("TaskFinishDateMoveCanceled", RoutingStrategy.Direct, typeof(EventHandler<TaskFinishDateMoveCanceledEventArgs>), typeof(GanttView));
            // Third four-event group, for progress, again with one argument type per event.
            BeginProgressMoveEvent = EventManager.RegisterRoutedEvent("BeginProgressMove", RoutingStrategy.Direct, typeof(EventHandler<BeginProgressMoveEventArgs>), typeof(GanttView));
            ProgressMovingEvent = EventManager.RegisterRoutedEvent("ProgressMoving", RoutingStrategy.Direct, typeof(EventHandler<ProgressMovingEventArgs>), typeof(GanttView));
            ProgressMovedEvent = EventManager.RegisterRoutedEvent("ProgressMoved", RoutingStrategy.Direct, typeof(EventHandler<ProgressMovedEventArgs>), typeof(GanttView));
            ProgressMoveCanceledEvent = EventManager.RegisterRoutedEvent("ProgressMoveCanceled", RoutingStrategy.Direct, typeof(EventHandler<ProgressMoveCanceledEventArgs>), typeof(GanttView));
            // Fourth four-event group, for drawing a new task.
            BeginNewTaskDrawEvent = EventManager.RegisterRoutedEvent("BeginNewTaskDraw", RoutingStrategy.Direct, typeof(EventHandler<BeginNewTaskDrawEventArgs>), typeof(GanttView));
            NewTaskDrawingEvent = EventManager.RegisterRoutedEvent("NewTaskDrawing", RoutingStrategy.Direct, typeof(EventHandler<NewTaskDrawingEventArgs>), typeof(GanttView));
            NewTaskDrawnEvent = EventManager.RegisterRoutedEvent("NewTaskDrawn", RoutingStrategy.Direct, typeof(EventHandler<NewTaskDrawnEventArgs>), typeof(GanttView));
            NewTaskDrawCanceledEvent = EventManager.RegisterRoutedEvent("NewTaskDrawCanceled", RoutingStrategy.Direct, typeof(EventHandler<NewTaskDrawCanceledEventArgs>), typeof(GanttView));
            // Predecessor-link editing gets only three events (begin, edited, canceled), with no
            // in-progress event between them, unlike the four-event groups above.
            BeginPredecessorLinkEditEvent = EventManager.RegisterRoutedEvent("BeginPredecessorLinkEdit", RoutingStrategy.Direct, typeof(EventHandler<BeginPredecessorLinkEditEventArgs>), typeof(GanttView));
            PredecessorLinkEditedEvent = EventManager.RegisterRoutedEvent("PredecessorLinkEdited", RoutingStrategy.Direct, typeof(EventHandler<PredecessorLinkEditedEventArgs>), typeof(GanttView));
            PredecessorLinkEditCanceledEvent = EventManager.RegisterRoutedEvent("PredecessorLinkEditCanceled", RoutingStrategy.Direct, typeof(EventHandler<PredecessorLinkEditCanceledEventArgs>), typeof(GanttView));
            // Registered among the events rather than beside the other mappings. The position does
            // not matter, because none of these calls reads a field that another call in this
            // stretch assigns.
            PredecessorLinkMappingsProperty = DependencyProperty.Register("PredecessorLinkMappings", typeof(GanttPredecessorLinkMappings), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnPredecessorLinkMappingsChanged)));
            // A star length of 0.5 gives the tree list a share of the free space proportional to
            // 0.5, weighed against other star-sized parts, rather than a fixed pixel width. This
            // field and the two below must be set before the registrator chain, which reads them
            // as defaults; moved after it, the chain would receive fields that are not yet
            // assigned.
            DefaultTreeListLength = new GridLength(0.5, GridUnitType.Star);
            // A 30-minute default, which lies inside the default zoom range set next (15 seconds
            // to 15 hours).
            DefaultZoom = TimeSpan.FromMinutes(30d);
            // TimeSpan(0, 0, 15) is 15 seconds and TimeSpan(15, 0, 0) is 15 hours. ZoomRange takes
            // this pair as its default, and every value assigned to ZoomRange passes through
            // CoerceZoomRange.
            DefaultZoomRange = new TimeSpanRange(new TimeSpan(0, 0, 15), new TimeSpan(15, 0, 0));
            // These three registrations carry no metadata, so the default is null and no callback
            // runs on change. Each is typed to the view together with one item type, matching the
            // three read-only collections registered next.
            WorkdayRulesAttachedBehaviorProperty = DependencyProperty.Register("WorkdayRulesAttachedBehavior", typeof(ItemsAttachedBehaviorCore<GanttView, WorkdayRule>), typeof(GanttView));
            WorkingTimeRulesAttachedBehaviorProperty = DependencyProperty.Register("WorkingTimeRulesAttachedBehavior", typeof(ItemsAttachedBehaviorCore<GanttView, WorkingTimeRule>), typeof(GanttView));
            StripLinesAttachedBehaviorProperty = DependencyProperty.Register("StripLinesAttachedBehavior", typeof(ItemsAttachedBehaviorCore<GanttView, StripLineBase>), typeof(GanttView));
            // Only code holding WorkdayRulesPropertyKey can set this property; outside callers get
            // only the read-only identifier. No default is given, so the value is null until the
            // view stores a collection. The generic RulesCollectionChanged is instantiated here
            // for WorkdayRule and below for WorkingTimeRule, so one method handles both
            // collections.
            WorkdayRulesPropertyKey = DependencyProperty.RegisterReadOnly("WorkdayRules", typeof(WorkdayRuleCollection), typeof(GanttView), new PropertyMetadata(new PropertyChangedCallback(RulesCollectionChanged<WorkdayRule>)));
            // The public identifier has to be taken from the key after RegisterReadOnly; the key
            // stays the only way to write the value.
            WorkdayRulesProperty = WorkdayRulesPropertyKey.DependencyProperty;
            // Same read-only pattern as WorkdayRules, with the same generic callback closed over
            // WorkingTimeRule.
            WorkingTimeRulesPropertyKey = DependencyProperty.RegisterReadOnly("WorkingTimeRules", typeof(WorkingTimeRuleCollection), typeof(GanttView), new PropertyMetadata(new PropertyChangedCallback(RulesCollectionChanged<WorkingTimeRule>)));
            WorkingTimeRulesProperty = WorkingTimeRulesPropertyKey.DependencyProperty;
            // Strip lines use their own change callback, OnStripLinesCollectionChanged, instead of
            // the generic rules handler.
            StripLinesPropertyKey = DependencyProperty.RegisterReadOnly("StripLines", typeof(StripLineCollection), typeof(GanttView), new PropertyMetadata(new PropertyChangedCallback(OnStripLinesCollectionChanged)));
            StripLinesProperty = StripLinesPropertyKey.DependencyProperty;
            // Registered last among the events, after the read-only collections; the order has no
            // effect, since it reads no field set here.
            QueryAllowedTaskEditActionEvent = EventManager.RegisterRoutedEvent("QueryAllowedTaskEditAction", RoutingStrategy.Direct, typeof(EventHandler<QueryAllowedTaskEditActionEventArgs>), typeof(GanttView));
            // A fresh object whose only use is its reference identity. It equals only itself, so
            // it can never be mistaken for null or for any data item.
            NullTask = new object();
            // The first of five single-field mappings (start, finish, duration, progress, name).
            // Each has a null default and its own changed callback, so changing one mapping does
            // not trigger the handlers of the others.
            StartDateMappingProperty = DependencyProperty.Register("StartDateMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnStartDateMappingChanged)));
            FinishDateMappingProperty = DependencyProperty.Register("FinishDateMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnFinishDateMappingChanged)));
            // Duration is mapped separately from the start and finish dates, with its own
            // callback.
            DurationMappingProperty = DependencyProperty.Register("DurationMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnDurationMappingChanged)));
            ProgressMappingProperty = DependencyProperty.Register("ProgressMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnProgressMappingChanged)));
            // Closes the five task-field mappings.
            NameMappingProperty = DependencyProperty.Register("NameMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnNameMappingChanged)));
            // Predecessor links can be set up through this selector object or through the string
            // path registered next. The two properties have separate changed callbacks.
            PredecessorLinksSelectorProperty = DependencyProperty.Register("PredecessorLinksSelector", typeof(IPredecessorLinksSelector), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnPredecessorLinksSelectorChanged)));
            // Unlike the selector above, this string property has a non-null default; its callback
            // runs only when a different string is assigned.
            PredecessorLinksPathProperty = DependencyProperty.Register("PredecessorLinksPath", typeof(string), typeof(GanttView), new PropertyMetadata("", new PropertyChangedCallback(OnPredecessorLinksPathChanged)));
            // The three baseline mappings repeat the start, finish and duration pattern of the
            // task mappings, each with its own callback.
            BaselineStartDateMappingProperty = DependencyProperty.Register("BaselineStartDateMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnBaselineStartDateMappingChanged)));
            BaselineFinishDateMappingProperty = DependencyProperty.Register("BaselineFinishDateMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnBaselineFinishDateMappingChanged)));
            BaselineDurationMappingProperty = DependencyProperty.Register("BaselineDurationMapping", typeof(Mapping), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnBaselineDurationMappingChanged)));
            // This selector and the path below mirror the predecessor-link pair for resource
            // links, with the same defaults and separate callbacks.
            ResourceLinksSelectorProperty = DependencyProperty.Register("ResourceLinksSelector", typeof(IResourceLinksSelector), typeof(GanttView), new PropertyMetadata(null, new PropertyChangedCallback(OnResourceLinksSelectorChanged)));
            ResourceLinksPathProperty = DependencyProperty.Register("ResourceLinksPath", typeof(string), typeof(GanttView), new PropertyMetadata("", new PropertyChangedCallback(OnResourceLinksPathChanged)));

            // Each Register call takes a name, an out field that receives the identifier, a
            // default, then an optional changed callback (Action) and an optional coerce callback
            // (Func); the Attributes call after it applies only to that property. RegisterReadOnly
            // outputs both a key and a public identifier. Defaults are evaluated once, here, so
            // FirstVisibleDate defaults to the date on which the type was initialized, not the
            // date each view is created. HitTestVisibility is an attached, inherited property, so
            // its value flows down to descendants. The chain then overrides the inherited
            // PrintAutoWidth default to false and registers the default style key.
            DependencyPropertyRegistrator<GanttView>.New()
                .Register<int>("TimescaleRulerCount", out TimescaleRulerCountProperty, 2, new Action<GanttView>(OnTimescaleRulerCountChanged), new Func<GanttView, int, int>(CoerceTimescaleRulerCount))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<GridLength>("TreeListWidth", out TreeListWidthProperty, DefaultTreeListLength, new Action<GanttView>(OnTreeListWidthChanged), new Func<GanttView, GridLength, GridLength>(CoerceTreeListWidth))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<double>("SplitterWidth", out SplitterWidthProperty, 3d, new Action<GanttView>(OnSplitterWidthChanged), new Func<GanttView, double, double>(CoerceSplitterWidth))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<ScrollBarVisibility>("GanttAreaHorizontalScrollBarVisibility", out GanttAreaHorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Visible, new Action<GanttView>(OnGanttAreaHorizontalScrollBarVisibilityChanged))
                    .Attributes(new object[] { Attributes.DXDescription })
                .Register<TimeSpan>("Zoom", out ZoomProperty, DefaultZoom, new Action<GanttView, TimeSpan, TimeSpan>(OnZoomChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<DateTime>("FirstVisibleDate", out FirstVisibleDateProperty, DateTime.Today, new Action<GanttView>(OnFirstVisibleDateChanged), new Func<GanttView, DateTime, DateTime>(CoerceFirstVisibleDate))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<TimeSpanRange>("ZoomRange", out ZoomRangeProperty, DefaultZoomRange, new Func<GanttView, TimeSpanRange, TimeSpanRange>(CoerceZoomRange))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<double>("ScrollMargin", out ScrollMarginProperty, defaultScrollMargin, new Action<GanttView>(OnScrollMarginChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<GanttScrollMode>("ScrollMode", out ScrollModeProperty, GanttScrollMode.Page, new Action<GanttView>(OnScrollModeChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .RegisterReadOnly<double>("ActualSplitterWidth", out ActualSplitterWidthPropertyKey, out ActualSplitterWidthProperty, 3d, new Action<GanttView>(OnActualSplitterWidthChanged))
                .RegisterReadOnly<double>("ChartWidth", out ChartWidthPropertyKey, out ChartWidthProperty, 0d, new Action<GanttView>(OnChartWidthChanged))
                .RegisterReadOnly<double>("ChartExtent", out ChartExtentPropertyKey, out ChartExtentProperty, 0d, new Action<GanttView>(OnChartExtentChanged))
                .RegisterReadOnly<double>("ChartOffset", out ChartOffsetPropertyKey, out ChartOffsetProperty, 0d, new Action<GanttView>(OnChartOffsetChanged))
                .Register<TaskContentPosition>("TaskContentPosition", out TaskContentPositionProperty, TaskContentPosition.Right)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<double>("TaskContentIndent", out TaskContentIndentProperty, 0d)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<DataTemplate>("TaskContentTemplate", out TaskContentTemplateProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(OnTaskTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<DataTemplateSelector>("TaskContentTemplateSelector", out TaskContentTemplateSelectorProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(OnTaskTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<bool>("HighlightGroups", out HighlightGroupsProperty, false)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<bool>("ShowBaseline", out ShowBaselineProperty, true)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<Style>("TaskStyle", out TaskStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("SummaryTaskStyle", out SummaryTaskStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("MilestoneStyle", out MilestoneStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("TaskBaselineStyle", out TaskBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("SummaryTaskBaselineStyle", out SummaryTaskBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("MilestoneBaselineStyle", out MilestoneBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("ConnectorStyle", out ConnectorStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("ResourceStyle", out ResourceStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("GanttRowStyle", out GanttRowStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<Style>("TimescaleRulerStyle", out TimescaleRulerStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<bool?>("UseResourcesAsTaskContent", out UseResourcesAsTaskContentProperty, default(bool?), new Action<GanttView>(OnUseResourcesAsTaskContentChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Appearance ") })
                .Register<GanttResourcePalette>("ResourcePalette", out ResourcePaletteProperty, null, new Action<GanttView>(OnResourcePaletteChanged))
                .Register<TimeIntervalDisplayMode>("NonworkingDayDisplayMode", out NonworkingDayDisplayModeProperty, TimeIntervalDisplayMode.Show, new Action<GanttView>(OnNonworkingDayDisplayModeChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<TimeIntervalDisplayMode>("NonworkingTimeDisplayMode", out NonworkingTimeDisplayModeProperty, TimeIntervalDisplayMode.Show, new Action<GanttView>(OnNonworkingTimeDisplayModeChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<IEnumerable>("WorkdayRulesSource", out WorkdayRulesSourceProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkdayRulesSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<DataTemplate>("WorkdayRuleTemplate", out WorkdayRuleTemplateProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkdayRuleTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<DataTemplateSelector>("WorkdayRuleTemplateSelector", out WorkdayRuleTemplateSelectorProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkdayRuleTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<IEnumerable>("StripLinesSource", out StripLinesSourceProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(StripLinesSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(StripLinesCategory) })
                .Register<DataTemplate>("StripLineTemplate", out StripLineTemplateProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(StripLineTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(StripLinesCategory) })
                .Register<DataTemplateSelector>("StripLineTemplateSelector", out StripLineTemplateSelectorProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(StripLineTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(StripLinesCategory) })
                .Register<int>("StripLineShowToolTipDelay", out StripLineShowToolTipDelayProperty, 0)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(StripLinesCategory) })
                .Register<IEnumerable>("WorkingTimeRulesSource", out WorkingTimeRulesSourceProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkingTimeRulesSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<DataTemplate>("WorkingTimeRuleTemplate", out WorkingTimeRuleTemplateProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkingTimeRuleTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<DataTemplateSelector>("WorkingTimeRuleTemplateSelector", out WorkingTimeRuleTemplateSelectorProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(WorkingTimeRuleTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category(WorkIntervalsCategory) })
                .Register<object>("PredecessorLinksSource", out PredecessorLinksSourceProperty, null, new Action<GanttView>(OnPredecessorLinksSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Data") })
                .Register<object>("ResourceLinksSource", out ResourceLinksSourceProperty, null, new Action<GanttView>(OnResourceLinksSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Data") })
                .Register<object>("ResourcesSource", out ResourcesSourceProperty, null, new Action<GanttView>(OnResourcesSourceChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Data") })
                .Register<ScheduleMode>("ScheduleMode", out ScheduleModeProperty, ScheduleMode.Forward)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .RegisterReadOnly<TimescaleRulerCollection>("Timescales", out TimescalesPropertyKey, out TimescalesProperty, null)
                .RegisterReadOnly<double>("ActualTreeListWidth", out ActualTreeListWidthPropertyKey, out ActualTreeListWidthProperty, defaultTreeListWidth)
                .Register<CriticalPathHighlightMode>("CriticalPathHighlightMode", out CriticalPathHighlightModeProperty, CriticalPathHighlightMode.None, new Action<GanttView>(OnCriticalPathHighlightModeChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<bool?>("AllowTaskMove", out AllowTaskMoveProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool?>("AllowTaskFinishDateMove", out AllowTaskFinishDateMoveProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool?>("AllowTaskProgressMove", out AllowTaskProgressMoveProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool?>("AllowEditConnectors", out AllowEditConnectorsProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool?>("AllowTaskRemove", out AllowTaskRemoveProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool?>("AllowDrawNewTask", out AllowDrawNewTaskProperty, default(bool?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("AllowSummaryTaskFinishDateMove", out AllowSummaryTaskFinishDateMoveProperty, false)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("AllowSummaryTaskProgressMove", out AllowSummaryTaskProgressMoveProperty, false)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("AllowSummaryTaskResourceLinksEdit", out AllowSummaryTaskResourceLinksEditProperty, false)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("SnapTaskDateTimeOnEditing", out SnapTaskDateTimeOnEditingProperty, true)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("AllowValidatePredecessorLinks", out AllowValidatePredecessorLinksProperty, true, new Action<GanttView>(OnAllowValidatePredecessorLinksChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Behavior") })
                .Register<bool>("AllowSchedulingOnEditing", out AllowSchedulingOnEditingProperty, true)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<bool>("CommitEditingOnCellValueChanged", out CommitEditingOnCellValueChangedProperty, true)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("TaskMoveToolTipContentTemplate", out TaskMoveToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("MilestoneMoveToolTipContentTemplate", out MilestoneMoveToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("TaskFinishDateMoveToolTipContentTemplate", out TaskFinishDateMoveToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("TaskProgressMoveToolTipContentTemplate", out TaskProgressMoveToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("DrawNewTaskToolTipContentTemplate", out DrawNewTaskToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .Register<DataTemplate>("EditConnectorToolTipContentTemplate", out EditConnectorToolTipContentTemplateProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Editing") })
                .RegisterReadOnly<TimeSpan>("ActualWorkdayDuration", out ActualWorkdayDurationPropertyKey, out ActualWorkdayDurationProperty, new TimeSpan(24, 0, 0))
                .Register<DataTemplate>("PrintGanttRowTemplate", out PrintGanttRowTemplateProperty, null)
                .Register<DataTemplate>("PrintTimescaleTemplate", out PrintTimescaleTemplateProperty, null)
                .Register<DataTemplate>("PrintPageContainerTemplate", out PrintPageContainerTemplateProperty, null)
                .Register<double?>("PrintGanttAreaScrollMargin", out PrintGanttAreaScrollMarginProperty, default(double?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<DateTimeRange?>("PrintDateRange", out PrintDateRangeProperty, default(DateTimeRange?))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintTaskStyle", out PrintTaskStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintSummaryTaskStyle", out PrintSummaryTaskStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintMilestoneStyle", out PrintMilestoneStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintTaskBaselineStyle", out PrintTaskBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintConnectorStyle", out PrintConnectorStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintSummaryTaskBaselineStyle", out PrintSummaryTaskBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintMilestoneBaselineStyle", out PrintMilestoneBaselineStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintResourceStyle", out PrintResourceStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintGanttRowStyle", out PrintGanttRowStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintTimescaleRulerStyle", out PrintTimescaleRulerStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<Style>("PrintMarkedTimeIntervalsStyle", out PrintMarkedTimeIntervalsStyleProperty, null)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<DataTemplate>("PrintTaskContentTemplate", out PrintTaskContentTemplateProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(OnTaskTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<DataTemplateSelector>("PrintTaskContentTemplateSelector", out PrintTaskContentTemplateSelectorProperty, null, new Action<GanttView, DependencyPropertyChangedEventArgs>(OnTaskTemplateChanged))
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .RegisterReadOnly<DataTemplate>("ActualPrintTaskContentTemplate", out ActualPrintTaskContentTemplatePropertyKey, out ActualPrintTaskContentTemplateProperty, null)
                .RegisterReadOnly<DataTemplateSelector>("ActualPrintTaskContentTemplateSelector", out ActualPrintTaskContentTemplateSelectorPropertyKey, out ActualPrintTaskContentTemplateSelectorProperty, null)
                .Register<PrintArea>("PrintArea", out PrintAreaProperty, PrintArea.EntireControl)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .Register<bool>("PrintHeadersOnFirstPageOnly", out PrintHeadersOnFirstPageOnlyProperty, true)
                    .Attributes(new object[] { Attributes.DXDescription, Attributes.Category("Options Print") })
                .RegisterAttached<DependencyObject, GanttViewHitTestVisibility>("GetHitTestVisibility", out HitTestVisibilityProperty, GanttViewHitTestVisibility.Visible, FrameworkPropertyMetadataOptions.Inherits)
                .OverrideMetadata(TreeListView.PrintAutoWidthProperty, false, (Action<GanttView>)null, FrameworkPropertyMetadataOptions.None)
                .OverrideDefaultStyleKey();

            // A local alias for the owner type passed to the override below.
            Type ownerType = typeof(GanttView);
            // Overriding the metadata of a read-only property requires its key. This sets the
            // default to true for GanttView and any type derived from it, while other DataViewBase
            // descendants keep their own default.
            DataViewBase.IsAdditionalElementScrollBarVisiblePropertyKey.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(true));
        }
    }
}
