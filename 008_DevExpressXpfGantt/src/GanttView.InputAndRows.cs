/*
 * Routes mouse and keyboard input on the Gantt tree-list view into a shared edit-state object,
 * keeps the chart's horizontal scroll bar in step with ChartExtent, ChartWidth and ChartOffset,
 * and supplies the Gantt-specific row, header, splitter and panel elements, data provider and
 * nodes that the base tree-list view asks for. During each row arrangement pass it collects row
 * positions between OnBeginArrangeRows and OnEndArrangeRows and hands them to GanttDataFlows as
 * one read-only viewport. It also forwards zoom, fit and work-time duration requests, allows
 * printing and export of the Gantt area only for certain option types, and lists which mapping
 * data is affected when the tree derivation mode or a link source changes.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Export;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.DragDrop.Native;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Core.Native;
using DevExpress.Xpf.Grid.HitTest;
using DevExpress.Xpf.Grid.Hierarchy;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Grid.Printing;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Printing.BrickCollection;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Gantt {
	public partial class GanttView : TreeListView {
		internal KeyboardService KeyboardService { get; }
		/// <summary>
		/// Every input handler below goes through here: the transition returns the next state and
		/// the field is overwritten with it, so a Process* call that moves to a different state
		/// takes effect only through this assignment.
		/// </summary>
		void UpdateEditState(Func<GanttViewEditState, GanttViewEditState> update) {
			editState = update(editState);
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			ViewMouseMove();
		}
		/// <summary>
		/// Unlike the other overrides, the edit state sees the button release before the base
		/// preview handling runs.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
			ViewMouseUp();
			base.OnPreviewMouseLeftButtonUp(e);
		}
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			ViewKeyDown(e.Key);
		}
		/// <summary>
		/// The current left-button state is passed on with the lost capture.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e) {
			base.OnLostMouseCapture(e);
			ViewLostMouseCapture(e.LeftButton);
		}
		/// <summary>
		/// Each of the following internal methods wraps exactly one Process* transition, passing
		/// its arguments through unchanged.
		/// </summary>
		internal void ViewKeyDown(Key key) {
			UpdateEditState(x => x.ProcessKeyDown(key));
		}
		internal void ViewMouseMove() {
			UpdateEditState(x => x.ProcessViewMouseMove());
		}
		internal void ViewMouseUp() {
			UpdateEditState(x => x.ProcessViewMouseUp());
		}
		internal void GanttRowControlMouseEnter(GanttRowControl rowControl) {
			UpdateEditState(x => x.ProcessRowControlMouseEnter(rowControl));
		}
		internal void GanttRowControlMouseLeave(GanttRowControl rowControl) {
			UpdateEditState(x => x.ProcessRowControlMouseLeave(rowControl));
		}
		internal void GanttOutputConnectorDragThumbMouseDown(OutputConnectorDragThumb thumb) {
			UpdateEditState(x => x.ProcessOutputConnectorDragThumbMouseDown(thumb));
		}
		internal void GanttConnectorDragThumbMouseEnter(ConnectorDragThumbBase thumb) {
			UpdateEditState(x => x.ProcessConnectorDragThumbMouseEnter(thumb));
		}
		internal void GanttConnectorDragThumbMouseLeave(ConnectorDragThumbBase thumb) {
			UpdateEditState(x => x.ProcessConnectorDragThumbMouseLeave(thumb));
		}
		/// <summary>
		/// A task value edit is reported through three calls carrying a double: begin with the
		/// thumb and interaction control, then changing and finish with the value only.
		/// </summary>
		internal void TaskValueBeginEdit(GanttTaskDragThumb thumb, GanttTaskInteractionControl interactionControl, double value) {
			UpdateEditState(x => x.ProcessTaskValueBeginEdit(thumb, interactionControl, value));
		}
		internal void TaskValueFinishEdit(double value) {
			UpdateEditState(x => x.ProcessTaskValueFinishEdit(value));
		}
		internal void TaskValueChanging(double value) {
			UpdateEditState(x => x.ProcessTaskValueChanging(value));
		}
		internal void ViewLostMouseCapture(MouseButtonState leftButtonState) {
			UpdateEditState(x => x.ProcessLostMouseCapture(leftButtonState));
		}
		internal void ConnectorMouseEnter(GanttConnector connector) {
			UpdateEditState(x => x.ProcessConnectorMouseEnter(connector));
		}
		internal void ConnectorMouseLeave(GanttConnector connector) {
			UpdateEditState(x => x.ProcessConnectorMouseLeave(connector));
		}
		internal void GanttFakeOutputConnectorDragThumbShown(OutputConnectorDragThumb thumb, GanttConnector connector) {
			UpdateEditState(x => x.ProcessFakeOutputConnectorDragThumbShown(thumb, connector));
		}
		internal void StripLineMouseEnter(StripLineControl stripLine) {
			UpdateEditState(x => x.ProcessStripLineMouseEnter(stripLine));
		}
		internal void StripLineMouseLeave(StripLineControl stripLine) {
			UpdateEditState(x => x.ProcessStripLineMouseLeave(stripLine));
		}
		/// <summary>
		/// Unlike the handlers above, this does not reassign editState; the current state applies
		/// itself to each row data, all invisible rows first, then the visible ones.
		/// </summary>
		internal void SynchronizeRowDataState(System.Collections.Generic.IEnumerable<GanttRowData> invisibleNodes, System.Collections.Generic.IEnumerable<GanttRowData> visibleNodes) {
			invisibleNodes.ForEach(x => {
				editState.ApplyForInvisibleNode(x);
			});
			visibleNodes.ForEach(x => {
				editState.ApplyForVisibleNode(x);
			});
		}
		internal GanttHeaderControl GanttHeaderControl {
			get {
				return ganttHeaderControl;
			}
			// Assigning the same instance again is ignored; a new header control triggers a layout
			// update.
			set {
				if(ganttHeaderControl == value)
					return;
				ganttHeaderControl = value;
				UpdateLayoutProperties();
			}
		}
		/// <summary>
		/// Scroll range is 0 to ChartExtent - ChartWidth with a viewport of ChartWidth; e.g. extent
		/// 3000 and width 1000 give Maximum 2000, where offset 2000 shows the last 1000 units.
		/// After the locked block, ChartOffset is taken back from the scroll bar's Value, so the
		/// view keeps whatever value the scroll bar ends up holding. Nothing happens while
		/// ChartScrollBar is null.
		/// </summary>
		void UpdateChartScrollBar() {
			ChartScrollBar?.Update(x => {
				ScrollBarLocker.DoLockedAction(() => {
					x.Minimum = 0;
					x.ViewportSize = ChartWidth;
					x.Maximum = ChartExtent - ChartWidth;
					x.Value = ChartOffset;
					UpdateChartScrollBarVisibility();
				});
				ChartOffset = x.Value;
			});
		}
		/// <summary>
		/// Only Maximum is refreshed here; the viewport size is left as it is before the layout
		/// properties are recalculated.
		/// </summary>
		void OnChartExtentChanged() {
			ChartScrollBar?.Update(x => {
				x.Maximum = ChartExtent - ChartWidth;
			});
			UpdateLayoutProperties();
		}
		/// <summary>
		/// Pushes the new offset into the scroll bar first, then notifies the navigation
		/// controller.
		/// </summary>
		void OnChartOffsetChanged() {
			ChartScrollBar?.Update(x => {
				x.Value = ChartOffset;
			});
			NavigationController.ChartOffsetChanged();
		}
		void UpdateChartScrollBarVisibility() {
			ChartScrollBar?.Update(x => {
				x.Visibility = CalculateChartScrollBarVisibility();
			});
		}
		/// <summary>
		/// Auto collapses the bar whenever the chart fits, including an exact fit: extent 800 or
		/// 1000 with width 1000 gives Collapsed, extent 1001 gives Visible. An undefined enum value
		/// throws ArgumentException.
		/// </summary>
		Visibility CalculateChartScrollBarVisibility() {
			switch(GanttAreaHorizontalScrollBarVisibility) {
				case ScrollBarVisibility.Disabled:
				case ScrollBarVisibility.Hidden:
					return Visibility.Collapsed;
				case ScrollBarVisibility.Visible:
					return Visibility.Visible;
				case ScrollBarVisibility.Auto:
					if(ChartExtent <= ChartWidth)
						return Visibility.Collapsed;
					return Visibility.Visible;
				default:
					throw new ArgumentException();
			}
		}
		internal void UpdateGanttRowsOffset() {
			UpdateGanttRows(ganttRow => {
				ganttRow.InvalidateContent();
			});
		}
		/// <summary>
		/// Row data whose additional element is not a GanttRowControl is skipped.
		/// </summary>
		void UpdateGanttRows(Action<GanttRowControl> action) {
			UpdateRowData(rd => {
				var c = rd.AdditionalElement as GanttRowControl;
				if(c != null)
					action(c);
			}, true, true);
		}
		protected internal override void OnVerticalScrollBarWidthChanged() {
			UpdateLayoutProperties();
		}
		/// <summary>
		/// Each row's additional element is a GanttRowControl; UpdateRowFocusWithinState and
		/// UpdateGanttRows rely on this.
		/// </summary>
		protected internal override FrameworkElement CreateAdditionalElement() { 
			return new GanttRowControl();
		}
		/// <summary>
		/// The container is also stored as ChartScrollBar, so the scroll bar updates above do
		/// nothing until the base view calls this.
		/// </summary>
		protected internal override FrameworkElement CreateScrollBarAdditionalElement() {
			ChartScrollBar = new GanttScrollBarContainer();
			GridViewHitInfoBase.SetHitTestAcceptor(ChartScrollBar, new HorizontalScrollBarTableViewHitTestAcceptor());
			return ChartScrollBar;
		}
		/// <summary>
		/// Casts directly, so it requires the row's additional element to be the GanttRowControl
		/// created by CreateAdditionalElement.
		/// </summary>
		protected internal override void UpdateRowFocusWithinState(RowData rowData) {
			((GanttRowControl)rowData.AdditionalElement).FadeSelection = rowData.FadeSelection();
		}
		internal GanttRowsPanelContainerControl GanttRowsPanelContainerControl { get; private set; }
		/// <summary>
		/// The container is kept in a property and receives the VisibleConnectors collection.
		/// </summary>
		protected internal override FrameworkElement CreateRowsPanelAdditionalElement() {
			return GanttRowsPanelContainerControl = new GanttRowsPanelContainerControl(VisibleConnectors);
		}
		internal GanttRowsPanelBackgroundControl GanttRowsPanelBackgroundControl { get; private set; }
		/// <summary>
		/// InvalidateRowsBackground uses this stored control, so it must be created before a row
		/// arrangement pass ends.
		/// </summary>
		protected internal override FrameworkElement CreateRowsPanelBackgroundContainer() {
			return GanttRowsPanelBackgroundControl = new GanttRowsPanelBackgroundControl();
		}
		protected internal override FrameworkElement CreateSplitterAdditionalElement() {
			return new GanttSplitterContainerControl() { DataContext = this };
		}
		/// <summary>
		/// Going through the property setter triggers UpdateLayoutProperties when the header
		/// control is new; its DataContext is the headers data.
		/// </summary>
		protected internal override FrameworkElement CreateHeaderAdditionalElement() {
			GanttHeaderControl = new GanttHeaderControl();
			GanttHeaderControl.DataContext = this.HeadersData;
			return GanttHeaderControl;
		}
		/// <summary>
		/// The cast holds because CreateDataProvider always returns a GanttDataProvider.
		/// </summary>
		[Api]
		protected internal GanttDataProvider DataProvider { get { return (GanttDataProvider)DataProviderBase; } }
		protected override TreeListDataProvider CreateDataProvider() {
			return new GanttDataProvider(this);
		}
		/// <summary>
		/// Adds one entry holding every mapping path from all Gantt binding sources that is neither
		/// empty nor "." and contains a dot; e.g. "Owner.Name" is included, "Name" is not.
		/// </summary>
		internal override IEnumerable<DataDependentEntityInfo> GetDataDependentEntityInfo() {
			var dataDependentPaths = GanttColumnBindingSources.All
				.Select(x => GetMappingData(x).Path())
				.Where(x => !x.IsEmptyOrDot() && x.Contains('.'));
			return base.GetDataDependentEntityInfo().Concat(new DataDependentEntityInfo(dataDependentPaths).Yield());
		}
		/// <summary>
		/// With no tree column field name, the first visible column is the tree column;
		/// IsTreeColumn applies the same fallback so both agree.
		/// </summary>
		internal override bool IsTreeColumnSpecified { get { return true; } }
		protected internal override ColumnBase GetTreeColumn() {
			return base.GetTreeColumn() ?? VisibleColumnsCore.FirstOrDefault();
		}
		protected internal override bool IsTreeColumn(ColumnBase column) {
			return base.IsTreeColumn(column) || (column != null && string.IsNullOrEmpty(TreeColumnFieldName) && VisibleColumnsCore.FirstOrDefault() == column);
		}
		/// <summary>
		/// Starts a row arrangement pass: navigation is processed first, then a fresh list receives
		/// every row arranged until OnEndArrangeRows.
		/// </summary>
		protected internal override void OnBeginArrangeRows() {
			ProcessNavigation();
			ganttViewportRows = new List<GanttViewportRow>();
		}
		/// <summary>
		/// Each arranged item must be a GanttRowData and is recorded with its vertical offset and
		/// height; the list exists only inside a pass.
		/// </summary>
		protected internal override void OnArrangeRow(IItem item, double offset, double height) {
			ganttViewportRows.Add(new GanttViewportRow((GanttRowData)item, offset, height));
		}
		/// <summary>
		/// Publishes the collected rows as a read-only wrapper, drops the list, and redraws the
		/// rows background.
		/// </summary>
		protected internal override void OnEndArrangeRows() {
			GanttDataFlows.UpdateViewport(this, new ReadOnlyCollection<GanttViewportRow>(ganttViewportRows));
			ganttViewportRows = null;
			InvalidateRowsBackground();
		}
		internal void InvalidateRowsBackground() {
			GanttRowsPanelBackgroundControl.InvalidateVisual();
		}
		/// <summary>
		/// Content is stored as the Right side of an Either.
		/// </summary>
		internal override TreeListNode CreateNode(object content) {
			return new GanttNode(Either.AsRight(content));
		}
		/// <summary>
		/// An optional point is passed on unchanged; null is allowed.
		/// </summary>
		public void ZoomIn(Point? point = null) {
			NavigationController.ZoomIn(point);
		}
		public void ZoomOut(Point? point = null) {
			NavigationController.ZoomOut(point);
		}
		void OnZoomChanged(TimeSpan oldValue) {
			NavigationController.ZoomChanged(oldValue);
		}
		public void FitDataToWidth(double margin = 0) {
			NavigationController.FitDataToWidth(margin);
		}
		public void FitRangeToWidth(DateTime rangeStart, DateTime rangeEnd) {
			NavigationController.FitRangeToWidth(rangeStart, rangeEnd);
		}
		/// <summary>
		/// When the Gantt hit test yields an element it becomes the source object; otherwise the
		/// base result is used.
		/// </summary>
		internal override DependencyObject GetMouseLeftButtonDownSourceObject(MouseButtonEventArgs e) {
			var h = GanttViewHitInfo.SkipElementOnHitTest(this, e);
			return h.Match<DependencyObject>(x => x, base.GetMouseLeftButtonDownSourceObject(e));
		}
		public GanttViewHitInfo CalcHitInfo(DependencyObject d) {
			return GanttViewHitInfo.CalcGanttHitInfo(d, this);
		}
		public GanttViewHitInfo CalcHitInfo(Point hitTestPoint) {
			return GanttViewHitInfo.CalcGanttHitInfo(hitTestPoint, this);
		}
		/// <summary>
		/// All three base hit-info queries return the same GanttViewHitInfo.
		/// </summary>
		internal override IDataViewHitInfo CalcHitInfoCore(DependencyObject source) {
			return CalcHitInfo(source);
		}
		internal override TreeListViewHitInfo CalcTreeListHitInfo(DependencyObject source) {
			return CalcHitInfo(source);
		}
		internal override ITableViewHitInfo CalcTableViewHitInfo(DependencyObject source) {
			return CalcHitInfo(source);
		}
		/// <summary>
		/// Showing node footers throws before the base handler runs.
		/// </summary>
		protected override void OnNodeFooterDisplayModeChanged() {
			if(ShowNodeFooters)
				throw new NotSupportedException("The GanttControl does not support the ShowNodeFooters property.");
			base.OnNodeFooterDisplayModeChanged();
		}
		/// <summary>
		/// Durations and dates below exclude holidays and nonworking time.
		/// </summary>
		public TimeSpan CalculateDuration(DateTime startDate, DateTime finishDate) {
			return GanttViewDurationCalculatorActions.Duration(this, startDate, finishDate, DurationKind.WithoutHolidaysAndNonworkingTime);
		}
		/// <summary>
		/// The finish date adds a positive duration to startDate, while CalculateStartDate adds the
		/// negated duration to finishDate; the direction and true arguments go to AddDuration as
		/// they stand.
		/// </summary>
		public DateTime CalculateFinishDate(DateTime startDate, TimeSpan duration) {
			return GanttViewDurationCalculatorActions.AddDuration(this, startDate, duration, TimeDirection.Backward, true, DurationKind.WithoutHolidaysAndNonworkingTime);
		}
		public DateTime CalculateStartDate(DateTime finishDate, TimeSpan duration) {
			return GanttViewDurationCalculatorActions.AddDuration(this, finishDate, -duration, TimeDirection.Forward, true, DurationKind.WithoutHolidaysAndNonworkingTime);
		}
		internal GanttConnectorRouter CreateRouter() { return new GanttConnectorRouter(); }
		/// <summary>
		/// Any mode other than the three listed throws InvalidOperationException.
		/// </summary>
		internal override IDataControlModifier CreateDataModifier(DragDropTreeDerivationMode mode) {
			switch(mode) {
				case DragDropTreeDerivationMode.SelfReference:
					return new GanttViewSelfReferenceDataModifier(this);
				case DragDropTreeDerivationMode.Hierarchical:
					return new GanttViewNodeDataModifier(this, new HierarchicalNodeSourceAdapter());
				case DragDropTreeDerivationMode.Unbound:
					return new GanttViewNodeDataModifier(this, new UnboundNodeSourceAdapter());
			}
			throw new InvalidOperationException();
		}
		/// <summary>
		/// The items generation strategy and master-detail print info are not passed to the Gantt
		/// builder.
		/// </summary>
		protected internal override PrintingDataTreeBuilderBase CreatePrintingDataTreeBuilder(double totalHeaderWidth, ItemsGenerationStrategyBase itemsGenerationStrategy, MasterDetailPrintInfo masterDetailPrintInfo, BandsLayoutBase bandsLayout) {
			return new GanttPrintingDataTreeBuilder(this, totalHeaderWidth, bandsLayout);
		}
		protected sealed override IVisualTreeWalker GetCustomVisualTreeWalker() {
			return new PrintGanttVisualTreeWalker();
		}
		/// <summary>
		/// After the base checks, printing is refused for any PrintArea other than TreeList.
		/// </summary>
		internal override void CheckPrinting() {
			base.CheckPrinting();
			if(PrintArea != PrintArea.TreeList)
				throw new NotSupportedException("The GanttView supports printing Gantt area to PDF and Image formats only. To export to other formats, set the GanttView.PrintArea property to TreeList.");
		}
		/// <summary>
		/// Format restrictions apply only when the Gantt area is exported.
		/// </summary>
		internal override void CheckExport<T>(T options = default) {
			base.CheckExport(options);
			if(PrintArea != PrintArea.TreeList) {
				CheckGanttAreaExport(options);
			}
		}
		/// <summary>
		/// The type checked is the runtime type of options, or T when options is null. PDF and
		/// image options and their subclasses pass; plain Xls, Xlsx and Csv options pass only as
		/// those exact types; the Ex variants pass unless options implements
		/// IDataAwareExportOptions with ExportType WYSIWYG, e.g. XlsxExportOptionsEx set to WYSIWYG
		/// throws. Every other type throws NotSupportedException.
		/// </summary>
		static void CheckGanttAreaExport<T>(T? options = null)
			where T : ExportOptionsBase {
			var optionsType = options?.GetType() ?? typeof(T);
			Func<Type, bool> isType = t => t.IsAssignableFrom(optionsType);
			if(
				isType(typeof(PdfExportOptions)) ||
				isType(typeof(ImageExportOptions))) {
				return;
			}
			if(
				optionsType == typeof(XlsExportOptions) ||
				optionsType == typeof(XlsxExportOptions) ||
				optionsType == typeof(CsvExportOptions)) {
				return;
			}
			if(
				isType(typeof(XlsExportOptionsEx)) ||
				isType(typeof(XlsxExportOptionsEx)) ||
				isType(typeof(CsvExportOptionsEx))
			) {
				if(!(options is IDataAwareExportOptions exportOptions) || exportOptions.ExportType != DevExpress.Export.ExportType.WYSIWYG)
					return;
			}
			throw new NotSupportedException("The GanttView supports exporting Gantt area to PDF and Image formats only. To export to other formats, set the GanttView.PrintArea property to TreeList.");
		}
		/// <summary>
		/// In self-reference mode without bindings set on both the related parent and related ID
		/// field name properties, the two mapping data are yielded as they are; in every other case
		/// they are yielded after ClearUseSource.
		/// </summary>
		internal IEnumerable<IMappingData<TaskMappingsChange>> GetMappingsChangedOnTreeDerivationMode() {
			if(TreeDerivationMode == DragDropTreeDerivationMode.SelfReference &&
				!(SelfReferenceRelatedParentFieldNameProperty.IsBindingSet(this) && SelfReferenceRelatedIDFieldNameProperty.IsBindingSet(this))
			) {
				yield return TaskRelatedParentMappingData;
				yield return TaskRelatedIDMappingData;
			} else {
				yield return TaskRelatedParentMappingData.ClearUseSource();
				yield return TaskRelatedIDMappingData.ClearUseSource();
			}
		}
		/// <summary>
		/// Yields all eight predecessor link mappings in a fixed order.
		/// </summary>
		internal IEnumerable<IMappingData<PredecessorLinkMappingsChange>> GetMappingsChangedOnPredecessorLinksUseSource() {
			yield return PredecessorLinkUIDMappingData;
			yield return PredecessorLinkPredecessorUIDMappingData;
			yield return PredecessorLinkSuccessorUIDMappingData;
			yield return PredecessorLinkRelationTypeMappingData;
			yield return PredecessorLinkValueTypeMappingData;
			yield return PredecessorLinkValueMappingData;
			yield return PredecessorLinkColorMappingData;
			yield return PredecessorLinkOutlineThicknessMappingData;
		}
		/// <summary>
		/// Yields all five resource link mappings in a fixed order.
		/// </summary>
		internal IEnumerable<IMappingData<ResourceLinkMappingsChange>> GetMappingsChangedOnResourceLinksUseSource() {
			yield return ResourceLinkUIDMappingData;
			yield return ResourceLinkTaskUIDMappingData;
			yield return ResourceLinkResourceUIDMappingData;
			yield return ResourceLinkUnitMappingData;
			yield return ResourceLinkOutlineThicknessMappingData;
		}
		/// <summary>
		/// Initializes task, predecessor link, resource and resource link mappings in that order.
		/// </summary>
		void InitializeMappings() {
			InitializeTaskMappings();
			InitializePredecessorLinkMappings();
			InitializeResourceMappings();
			InitializeResourceLinkMappings();
		}
		/// <summary>
		/// Each UpdateActual* method sends one mapping data through
		/// GanttDataFlows.UpdateActualMapping; the public Mapping properties are wrappers over
		/// their dependency properties.
		/// </summary>
		void UpdateActualTaskStartDateMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskStartDateMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,StartDateMapping")]
		[Category("Options Behavior")]
		public Mapping StartDateMapping {
			get { return (Mapping)GetValue(StartDateMappingProperty); }
			set { SetValue(StartDateMappingProperty, value); }
		}
		void UpdateActualTaskFinishDateMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskFinishDateMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,FinishDateMapping")]
		[Category("Options Behavior")]
		public Mapping FinishDateMapping {
			get { return (Mapping)GetValue(FinishDateMappingProperty); }
			set { SetValue(FinishDateMappingProperty, value); }
		}
		void UpdateActualTaskDurationMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskDurationMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,DurationMapping")]
		[Category("Options Behavior")]
		public Mapping DurationMapping {
			get { return (Mapping)GetValue(DurationMappingProperty); }
			set { SetValue(DurationMappingProperty, value); }
		}
		void UpdateActualTaskProgressMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskProgressMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,ProgressMapping")]
		[Category("Options Behavior")]
		public Mapping ProgressMapping {
			get { return (Mapping)GetValue(ProgressMappingProperty); }
			set { SetValue(ProgressMappingProperty, value); }
		}
		void UpdateActualTaskNameMapping() {
			GanttDataFlows.UpdateActualMapping(this, TaskNameMappingData);
		}
		[Description("DevExpress.Xpf.Gantt.GanttView,NameMapping")]
		[Category("Options Behavior")]
		public Mapping NameMapping {
			get { return (Mapping)GetValue(NameMappingProperty); }
			set { SetValue(NameMappingProperty, value); }
		}
		/// <summary>
		/// The child nodes selector and key field name go through the same update path as the task
		/// mappings.
		/// </summary>
		void UpdateActualTaskChildNodesSelector() {
			GanttDataFlows.UpdateActualMapping(this, TaskChildNodesSelectorData);
		}
		void UpdateActualTaskKeyFieldName() {
			GanttDataFlows.UpdateActualMapping(this, TaskKeyFieldNameData);
		}
	}
}
