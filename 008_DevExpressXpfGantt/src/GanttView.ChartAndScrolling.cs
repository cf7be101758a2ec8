/*
 * Hosts the Gantt view's chart area beside its tree list: it sets up the view's services,
 * collections and controllers, splits the available width between tree list, splitter and chart,
 * and wires the chart's horizontal scroll bar to the NavigationController. Scroll, wheel, touch
 * and pinch input are sent to the chart when the last mouse position lies over the chart, and to
 * the base grid otherwise. The current editState can block that navigation, focus changes, editor
 * display and UI updates. CommitEditingImpl sets a flag that CoerceFocusedRowHandle reads, so
 * focus may move while an edit is being committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data.TreeList;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Printing.Core;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Printing.Native;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.DataNodes;
using GanttRootPrintingNode = DevExpress.Xpf.Gantt.Native.GanttRootPrintingNode;

namespace DevExpress.Xpf.Gantt {
    public partial class GanttView : TreeListView {
        public GanttView() {
            MarkedTimeIntervals = new MarkedTimeIntervalCollection();
            StripLineIntervals = new StripLineIntervalCollection();
            Cursors = new GanttCursors();
            customRollbackData = new List<Tuple<GanttColumn, object>>();
            rollbackLocker = new Locker();
            // Mouse capture, cursor and position calls go through delegates over the WPF Mouse
            // class; the override cursor is assigned only when it differs from the current one.
            MouseService = new MouseService(
                (element, mode) => Mouse.Capture(element, mode), () => Mouse.Capture(null, CaptureMode.None), x => { if(Mouse.OverrideCursor != x) Mouse.OverrideCursor = x; }, Mouse.GetPosition, x => x.IsMouseCaptured);
            // A modifier counts as pressed when any of the given flag bits is set in
            // Keyboard.Modifiers.
            KeyboardService = new KeyboardService(x => (Keyboard.Modifiers & x) != ModifierKeys.None);
            ScrollBarLocker = new Locker();
            VisibleConnectors = new ObservableHashSet<GanttConnectorData>();
            NodeByKey = new Dictionary<object, GanttNode>();
            ResourceDataByKey = new Dictionary<object, GanttResourceData>();
            ResourceColorsRest = new List<Color>();
            UsedResourceColors = new Dictionary<object, Color>();
            DaytimeBaseFactor = 1.0;
            InvalidatedInvalidConnectors = new HashSet<GanttConnectorData>();
            InvalidConnectors = new HashSet<GanttConnectorData>();
            // The viewport starts with no rows, a zero offset and a zero time span, and finds
            // nodes through GetNodeByVisibleIndex.
            Viewport = new LogicalToDisplay(new System.Collections.ObjectModel.ReadOnlyCollection<GanttViewportRow>(EmptyArray<GanttViewportRow>.Instance), 0, TimeSpan.Zero,
                GetNodeByVisibleIndex, x => x.VisibleIndex, null);
            InitializeMappings();
            NodeIncomingConnectorsProcessor = ItemLinksProcessor.NodeConnectorsProcessor(this, ConnectorPointType.End);
            NodeOutgoingConnectorsProcessor = ItemLinksProcessor.NodeConnectorsProcessor(this, ConnectorPointType.Begin);
            NodeResourceLinksProcessor = ItemLinksProcessor.NodeResourceLinksProcessor(this);
            ResourceDataResourceLinksProcessor = ItemLinksProcessor.ResourceDataResourceLinksProcessor(this);
            // The postponed delete-and-schedule action gets three delegates: a factory for empty
            // data (schedule lists plus an empty node set), a call to
            // GanttViewEditingActions.DeleteAndSchedule on this view, and a check of whether the
            // tasks controller is update-locked.
            deleteAndScheduleAction = new PostponedAction<DeleteAndScheduleActionData>(
                () => new DeleteAndScheduleActionData(ScheduleActionData.Lists(), new HashSet<GanttNode>()),
                x => GanttViewEditingActions.DeleteAndSchedule(this, x, true),
                () => this.TasksController().IsUpdateLocked
                );
            // Critical path updates run through a DispatcherAction bound to this view's
            // Dispatcher.
            updateCriticalPathAction = new DispatcherAction(() => UpdateCriticalPath(), () => Dispatcher);
            TimescaleController = new TimescaleController(this);
            NavigationController = new NavigationController(this);
            NavigationController.Initialize();
            ganttConnectorRouter = new Lazy<GanttConnectorRouter>(CreateRouter);
            // These collections are read-only dependency properties, so they are stored through
            // their property keys.
            SetValue(WorkdayRulesPropertyKey, new WorkdayRuleCollection());
            SetValue(WorkingTimeRulesPropertyKey, new WorkingTimeRuleCollection());
            SetValue(StripLinesPropertyKey, CreateStripLinesCollection());
            ganttConnectorRouter = new Lazy<GanttConnectorRouter>(CreateRouter);
            editState = new NoEditState(this);
        }
        /// <summary>
        /// Timescales are updated and refreshed only after base initialization, when properties set
        /// during initialization are in place.
        /// </summary>
        public override void EndInit() {
            base.EndInit();
            TimescaleController.UpdateTimescales();
            TimescaleController.RefreshTimescales();
        }
        internal GanttControl Gantt { get { return (GanttControl)DataControl; } }
        internal GanttViewBehavior ViewBehavior { get { return (GanttViewBehavior)base.ViewBehavior; } }
        internal NavigationController NavigationController { get; }
        internal GanttConnectorRouter GanttConnectorRouter { get { return ganttConnectorRouter.Value; } }
        protected override DataViewBehavior CreateViewBehavior() {
            return new GanttViewBehavior(this);
        }
        internal void UpdateChartExtent(double extent) {
            ChartExtent = extent;
        }
        internal void UpdateChartOffset(double offset) {
            ChartOffset = offset;
        }
        /// <summary>
        /// Negative widths become 0; for example, -5 becomes 0.
        /// </summary>
        double CoerceWidth(double value) {
            return Math.Max(0, value);
        }
        /// <summary>
        /// A negative length is replaced by 0 pixels; any non-negative length keeps its value and
        /// unit.
        /// </summary>
        GridLength CoerceGridLength(GridLength length) {
            return length.Value >= 0 ? length : new GridLength(0);
        }
        internal void OnChartWidthChanged() {
            UpdateLayoutProperties();
            NavigationController.ChartWidthChanged();
        }
        /// <summary>
        /// Both ends of the zoom range pass through GreaterThanZero before a new range is built.
        /// </summary>
        TimeSpanRange CoerceZoomRange(TimeSpanRange zoomRange) {
            return new TimeSpanRange(zoomRange.Start.GreaterThanZero(), zoomRange.End.GreaterThanZero());
        }
        /// <summary>
        /// In touch-overlap mode the scroll bars float over the content.
        /// </summary>
        bool IsTouchOverlapScrollBars { get { return ScrollBarExtensions.GetScrollBarMode(ChartScrollBar) == ScrollBarMode.TouchOverlap; } }
        /// <summary>
        /// Overlapping or collapsed vertical scroll bars take no layout width.
        /// </summary>
        double ActualVerticalScrollBarWidth { get { return IsTouchOverlapScrollBars || ChartScrollBar.VerticalScrollBarVisibility == Visibility.Collapsed ? 0.0 : VerticalScrollBarWidth; } }
        /// <summary>
        /// In overlap mode with a visible vertical bar, the horizontal bar is shortened so the two
        /// do not cross. For example, ChartWidth 500 and VerticalScrollBarWidth 17 give 483, and a
        /// result below 0 is clamped to 0.
        /// </summary>
        double ActualHorizontalScollBarWidth { get { return IsTouchOverlapScrollBars && ChartScrollBar.VerticalScrollBarVisibility != Visibility.Collapsed ? Math.Max(0, ChartWidth - VerticalScrollBarWidth) : ChartWidth; } }
        /// <summary>
        /// The work runs as an immediate action. It sizes the chart scroll bar and offsets it by
        /// the splitter, then widens the header by the vertical scroll bar and the right indent
        /// (DPI-rounded under layout rounding). It sizes the row containers to ChartWidth and
        /// remeasures the data panel.
        /// </summary>
        void UpdateLayoutProperties() {
            EnqueueImmediateAction(() => {
                ChartScrollBar.Do(x => {
                    x.Width = ActualHorizontalScollBarWidth;
                    x.Margin = new Thickness(ActualSplitterWidth, 0, 0, 0);
                });
                UpdateChartScrollBar();
                GanttHeaderControl.Do(x => x.Width = ChartWidth + ActualVerticalScrollBarWidth + (UseLayoutRounding ? RightDataAreaIndent.RoundToDpi() : RightDataAreaIndent));
                GanttRowsPanelContainerControl.Do(x => x.Width = ChartWidth);
                GanttRowsPanelBackgroundControl.Do(x => x.Width = ChartWidth);
                DataPresenter?.Panel?.InvalidateMeasure();
            });
        }
        StripLineCollection CreateStripLinesCollection() {
            var collection = new StripLineCollection(this);
            // Any change to the strip lines rebuilds the marked time intervals.
            collection.CollectionChanged += (s, e) => TimescaleController.UpdateMarkedTimeIntervals();
            return collection;
        }
        /// <summary>
        /// Width the tree list cannot give to its columns: the behavior's left and right indents,
        /// plus the indicator when it is shown.
        /// </summary>
        double GetUnusableTreeListWidth() {
            return ViewBehavior.LeftIndent + ViewBehavior.RightIndent + (ActualShowIndicator ? IndicatorWidth : 0);
        }
        /// <summary>
        /// Absolute widths are returned as set. A star value v takes v/(v+1) of the constraint
        /// minus the splitter. For example, a constraint of 1000, a splitter of 10 and 3* give
        /// 990*3/4 = 742.5. An infinite constraint or no presenter counts as 0. Auto widths come
        /// from the callback, clamped at 0.
        /// </summary>
        double GetTreeListWidth(Func<double> getAutomaticWidth) {
            var width = TreeListWidth;
            if(width.IsAbsolute)
                return width.Value;
            if(width.IsStar) {
                var actualWidth = DataPresenter.Return(x => double.IsInfinity(x.LastConstraint.Width) ? 0 : Math.Max(0, x.LastConstraint.Width - SplitterWidth), () => 0.0);
                return actualWidth * width.Value / (width.Value + 1);
            }
            return Math.Max(0, getAutomaticWidth());
        }
        internal void OffsetTreeList(double offset) {
            // A splitter drag adds its offset to the current width and stores the result back in
            // the unit TreeListWidth already uses.
            TreeListWidth = CalculateTreeListLength(ActualTreeListWidth + offset);
        }
        /// <summary>
        /// The inverse of GetTreeListWidth's star branch. The width is capped at constraint minus
        /// splitter, and a star value r = width/(constraint-width) is built so that
        /// r/(r+1)*constraint gives the width back. For example, 742.5 of 990 gives r = 3. At full
        /// width the divisor would be zero, so the constraint itself serves as the star value.
        /// </summary>
        GridLength CalculateTreeListLength(double width) {
            var constraintWidth = DataPresenter.LastConstraint.Width - SplitterWidth;
            width = Math.Min(width, constraintWidth);
            if(TreeListWidth.IsStar) {
                var denominator = constraintWidth == width ? constraintWidth : width / (constraintWidth - width);
                return new GridLength(denominator, GridUnitType.Star);
            }
            return new GridLength(width);
        }
        double GetAvailableTreeListWidth() {
            // In auto mode the available width is the whole constraint minus the unusable indents.
            return GetTreeListWidth(() => DataPresenter.Return(x => x.LastConstraint.Width - GetUnusableTreeListWidth(), () => 0.0)).RoundToDpi();
        }
        double GetActualTreeListWidth() {
            // In auto mode the actual width is the columns' horizontal extent plus the unusable
            // indents, so it follows content rather than space.
            return GetTreeListWidth(() => ViewBehavior.HorizontalExtent + GetUnusableTreeListWidth()).RoundToDpi();
        }
        protected internal override double MaxAvailableWidth { get { return GetAvailableTreeListWidth(); } }
        protected internal sealed override LayoutAssigner CreatePrintLayoutAssigner() {
            return PrintGanttLayoutAssigner.PrintGanttPrinting;
        }
        internal sealed override IRootDataNode CreateRootPrintingNode(DataTreeBuilder treeBuilder, Size pageSize) {
            return new GanttRootPrintingNode((GanttPrintingDataTreeBuilder)treeBuilder, pageSize, PrintWholeGanttInfo.Create(this));
        }
        internal override DocumentPreviewOptions GetDocumentPreviewOptions() {
            // Printing only the tree list keeps the base options; otherwise every export format
            // except XPS and PDF is hidden in the preview.
            if(PrintArea == PrintArea.TreeList)
                return base.GetDocumentPreviewOptions();
            var documentOptions = new DocumentPreviewOptions();
            Enum.GetValues(typeof(ExportFormat)).Cast<ExportFormat>().Where(f => f != ExportFormat.Xps && f != ExportFormat.Pdf).ForEach(documentOptions.HiddenExportFormats.Add);
            return documentOptions;
        }
        internal sealed override bool ShouldUpdateTopRowBricks { get { return true; } }
        /// <summary>
        /// Falls back to ScrollMargin when no print-specific margin is set.
        /// </summary>
        internal double ActualPrintGanttAreaScrollMargin { get { return PrintGanttAreaScrollMargin ?? ScrollMargin; } }
        protected internal override double AdditionalElementWidth {
            get { return ChartWidth; }
            // The chart takes the width the grid reports for its extra element, with an infinite
            // width stored as 0. The splitter then gets whatever the constraint leaves beside the
            // tree list, capped at SplitterWidth. For example, a constraint of 1000, a tree list
            // of 995 and a splitter of 10 give 5.
            set {
                ChartWidth = double.IsInfinity(value) ? 0.0 : value;
                ActualSplitterWidth = Math.Min(SplitterWidth, Math.Max(0, DataPresenter.Return(x => x.LastConstraint.Width, () => 0.0) - ActualTreeListWidth)).RoundToDpi();
            }
        }
        protected internal override double ActualColumnsWidth {
            // Reading this property recomputes and stores ActualTreeListWidth, which the
            // AdditionalElementWidth setter and OffsetTreeList then read.
            get {
                ActualTreeListWidth = GetActualTreeListWidth();
                return ActualTreeListWidth;
            }
        }
        protected internal override double AdditionalElementOffset { get { return SplitterWidth.RoundToDpi(); } }
        protected internal override double ActualAdditionalElementOffset { get { return ActualSplitterWidth; } }
        internal GanttScrollBarContainer ChartScrollBar {
            get { return chartScrollBar; }
            // Same-instance assignments return early, so handlers are never added twice. The old
            // bar loses its handlers and command bindings before the new one gets them. Its line,
            // page and offset commands go to chart navigation, and the layout is refreshed.
            private set {
                if(chartScrollBar == value)
                    return;
                if(chartScrollBar != null)
                    chartScrollBar.Update(x => {
                        x.ValueChanged -= ChartScrollBar_ValueChanged;
                        x.Scroll -= ChartScrollBar_Scroll;
                        x.CommandBindings.Clear();
                    });
                chartScrollBar = value;
                if(chartScrollBar != null)
                    chartScrollBar.Attach(x => {
                        x.ValueChanged += ChartScrollBar_ValueChanged;
                        x.Scroll += ChartScrollBar_Scroll;
                        x.CommandBindings.Add(new CommandBinding(ScrollBar.LineLeftCommand, (d, e) => OnLineLeft(), (d, e) => CanExecuteChartNavigation(e)));
                        x.CommandBindings.Add(new CommandBinding(ScrollBar.LineRightCommand, (d, e) => OnLineRight(), (d, e) => CanExecuteChartNavigation(e)));
                        x.CommandBindings.Add(new CommandBinding(ScrollBar.PageLeftCommand, (d, e) => OnPageLeft(), (d, e) => CanExecuteChartNavigation(e)));
                        x.CommandBindings.Add(new CommandBinding(ScrollBar.PageRightCommand, (d, e) => OnPageRight(), (d, e) => CanExecuteChartNavigation(e)));
                        x.CommandBindings.Add(new CommandBinding(ScrollBar.ScrollToHorizontalOffsetCommand, (d, e) => OnHorizontalScrollCommand(e), (d, e) => CanExecuteChartNavigation(e)));
                        UpdateLayoutProperties();
                    });
            }
        }
        void CanExecuteChartNavigation(CanExecuteRoutedEventArgs eventArgs) {
            // Every chart scroll bar command is enabled only while the NavigationController allows
            // navigation.
            eventArgs.CanExecute = NavigationController.CanPerformNavigation;
        }
        void ChartScrollBar_Scroll(object sender, ScrollEventArgs e) {
            NavigationController.OnScroll(e.ScrollEventType);
        }
        void ChartScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // While ScrollBarLocker is locked, bar value changes are not copied into ChartOffset,
            // so other code can move the bar without a feedback loop.
            ScrollBarLocker.DoIfNotLocked(() => ChartOffset = e.NewValue);
        }
        void OnLineLeft() {
            NavigationController.ScrollLeft(scrollStep);
        }
        void OnLineRight() {
            NavigationController.ScrollRight(scrollStep);
        }
        void OnPageLeft() {
            // When resetting a range extension handles the command, no page scroll happens;
            // otherwise the bar moves by one full ChartWidth.
            if(NavigationController.ResetRangeExtension())
                return;
            ChartScrollBar.Update(x => x.Value -= ChartWidth);
        }
        void OnPageRight() {
            if(NavigationController.ResetRangeExtension())
                return;
            ChartScrollBar.Update(x => x.Value += ChartWidth);
        }
        void OnHorizontalScrollCommand(ExecutedRoutedEventArgs e) {
            NavigationController.Scroll(Convert.ToDouble(e.Parameter));
        }
        /// <summary>
        /// The command runs with the scroll bar as its target and only if it can execute there, so
        /// disabled navigation silently does nothing.
        /// </summary>
        void ExecuteScrollCommand(RoutedCommand command, object parameter = null) {
            ChartScrollBar.Update(x => {
                if(command.CanExecute(parameter, x))
                    command.Execute(parameter, x);
            });
        }
        Point? LastChartPosition {
            get {
                // The chart sits at the right of the scroll content presenter, so the mouse X is
                // shifted by the width to the chart's left. For example, presenter 800, chart 500
                // and mouse X 350 give 50, while X 250 gives -50, and null means the mouse is over
                // the tree list.
                var pos = ViewBehavior.LastMousePosition.X - (ScrollContentPresenter.ActualWidth - ChartWidth);
                return pos >= 0 ? new Point(pos, ViewBehavior.LastMousePosition.Y) : default(Point?);
            }
        }
        bool IsMouseInsideGanttArea { get { return LastChartPosition.HasValue; } }
        /// <summary>
        /// Scrolling is reported as possible whenever the mouse is over the chart, so wheel input
        /// reaches the overrides below even when the grid could not scroll.
        /// </summary>
        protected internal override bool CanScrollLeft() {
            return IsMouseInsideGanttArea || base.CanScrollLeft();
        }
        protected internal override bool CanScrollRight() {
            return IsMouseInsideGanttArea || base.CanScrollRight();
        }
        protected internal override bool CanScrollUp() {
            return IsMouseInsideGanttArea || base.CanScrollUp();
        }
        protected internal override bool CanScrollDown() {
            return IsMouseInsideGanttArea || base.CanScrollDown();
        }
        /// <summary>
        /// Nothing happens while the edit state blocks navigation. Over the chart, with the
        /// optional condition true (the default), the chart action runs only if the
        /// NavigationController permits it, with no fallback to the grid. Everywhere else the grid
        /// action runs.
        /// </summary>
        void ExecuteGanttNavigationAction(Action chartAction, Action gridAction, Func<bool> additionalGanttCondition = null) {
            if(!editState.AllowNavigation) return;
            if(IsMouseInsideGanttArea && (additionalGanttCondition?.Invoke() ?? true)) {
                if(NavigationController.CanPerformNavigation)
                    chartAction();
            } else
                gridAction();
        }
        protected internal override void ScrollToHorizontalOffset(double offset, bool useAccumulator) {
            ExecuteGanttNavigationAction(
                () => ExecuteScrollCommand(ScrollBar.ScrollToHorizontalOffsetCommand, offset),
                () => base.ScrollToHorizontalOffset(offset, useAccumulator)
            );
        }
        /// <summary>
        /// Over the chart, vertical scrolling zooms only with Ctrl held; without Ctrl it scrolls
        /// the grid rows.
        /// </summary>
        protected internal override void ScrollToVerticalOffset(double offset, bool useAccumulator) {
            ExecuteGanttNavigationAction(
                () => ChangeZoom(offset),
                () => base.ScrollToVerticalOffset(offset, useAccumulator),
                () => KeyboardService.HasModifier(ModifierKeys.Control)
            );
        }
        /// <summary>
        /// Ctrl plus wheel over the chart zooms in around the mouse point; without Ctrl the rows
        /// scroll.
        /// </summary>
        protected internal override void MouseWheelUp(int lineCount) {
            ExecuteGanttNavigationAction(
                () => ZoomIn(LastChartPosition),
                () => base.MouseWheelUp(lineCount),
                () => KeyboardService.HasModifier(ModifierKeys.Control)
            );
        }
        protected internal override void MouseWheelDown(int lineCount) {
            ExecuteGanttNavigationAction(
                () => ZoomOut(LastChartPosition),
                () => base.MouseWheelDown(lineCount),
                () => KeyboardService.HasModifier(ModifierKeys.Control)
            );
        }
        /// <summary>
        /// Horizontal wheel over the chart scrolls by one scrollStep.
        /// </summary>
        protected internal override void MouseWheelLeft(int lineCount) {
            ExecuteGanttNavigationAction(
                () => OnLineLeft(),
                () => base.MouseWheelLeft(lineCount)
            );
        }
        protected internal override void MouseWheelRight(int lineCount) {
            ExecuteGanttNavigationAction(
                () => OnLineRight(),
                () => base.MouseWheelRight(lineCount)
            );
        }
        /// <summary>
        /// The touch delta is passed as the offset command's parameter, which ends in
        /// NavigationController.Scroll.
        /// </summary>
        protected internal override void TouchHorizontalOffset(double delta) {
            ExecuteGanttNavigationAction(
                () => ExecuteScrollCommand(ScrollBar.ScrollToHorizontalOffsetCommand, delta),
                () => base.TouchHorizontalOffset(delta)
            );
        }
        /// <summary>
        /// Only the horizontal scale factor drives the pinch zoom, centered on the last chart
        /// position.
        /// </summary>
        protected internal override void ProcessManipulationScaling(Vector scale) {
            ExecuteGanttNavigationAction(
                () => NavigationController.Zoom(scale.X, LastChartPosition),
                () => base.ProcessManipulationScaling(scale)
            );
        }
        internal void ProcessNavigation() {
            UpdateEditState(x => x.ProcessNavigation());
        }
        /// <summary>
        /// A positive offset zooms in; a zero or negative offset zooms out.
        /// </summary>
        void ChangeZoom(double offset) {
            if(offset > 0) {
                ZoomIn(LastChartPosition);
                return;
            }
            ZoomOut(LastChartPosition);
        }
        /// <summary>
        /// UI update requests are refused while the edit state disallows them.
        /// </summary>
        internal override bool RequestUIUpdate() { return editState.AllowUIUpdate && base.RequestUIUpdate(); }
        internal override bool CommitEditingImpl(bool forceCommit, bool cleanError = false) {
            // The flag holds for the whole commit and is cleared in finally even when the commit
            // throws, so CoerceFocusedRowHandle does not stay relaxed.
            commitEditingInProgress = true;
            try {
                return base.CommitEditingImpl(forceCommit, cleanError);
            } finally {
                commitEditingInProgress = false;
            }
        }
        internal override int CoerceFocusedRowHandle(int newValue) {
            // Focus stays on the current row when navigation is blocked, unless an edit is being
            // committed or the data controller is update-locked.
            if(!commitEditingInProgress && !editState.AllowNavigation && !DataProvider.Controller.IsUpdateLocked)
                return FocusedRowHandle;
            return base.CoerceFocusedRowHandle(newValue);
        }
        internal override bool CanShowEditor(int rowHandle, ColumnBase column) {
            // Editors are not shown while the edit state blocks navigation.
            return editState.AllowNavigation && base.CanShowEditor(rowHandle, column);
        }
        internal MouseService MouseService { get; }
    }
}
