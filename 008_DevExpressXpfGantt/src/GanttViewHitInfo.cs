/*
 * Works out which part of a Gantt view lies under a point or element and exposes it as hit-test
 * categories; it also defines two small rendering controls. CalcGanttHitInfo runs WPF hit testing,
 * skips elements whose Gantt hit-test visibility is Invisible, and remembers the first
 * row-transparent element as an additional element. The constructor then runs visitors over the
 * hit element and the additional one. The visitors record results through SetGanttHitTest and
 * SetGanttAdditionalHitTest, and each of those keeps only the first value given. HitTest prefers
 * the additional result over the main one. GanttProgressPanel clips its children to the progress
 * fraction of its width, and MarkedTimeControl paints its background over each marked interval.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.Gantt {
	public sealed class GanttViewHitInfo : TreeListViewHitInfo {
		static internal GanttViewHitInfo CalcGanttHitInfo(DependencyObject d, ITableView view) {
			return new GanttViewHitInfo(DataViewBase.GetStartHitTestObject(d, view.ViewBase), view);
		}
		static internal GanttViewHitInfo CalcGanttHitInfo(Point point, ITableView view) {
			UIElement additionalElement;
			UIElement element = HitTestUIElement(view.ViewBase, point, out additionalElement);
			return new GanttViewHitInfo(DataViewBase.GetStartHitTestObject(element, view.ViewBase), point, additionalElement, view);
		}
		/// <summary>
		/// WPF reports hits from the topmost element down. The filter drops whole subtrees that are
		/// not UIElements, are hidden, are not hit-testable, or are marked Invisible. Every
		/// reported hit overwrites mainResult, and the search stops at the first hit whose
		/// visibility counts as visible. If none qualifies, mainResult holds the last element
		/// reported. The first RowTransparent hit is kept as the additional element, so a row
		/// underneath can still be identified.
		/// </summary>
		static UIElement HitTestUIElement(UIElement element, Point point, out UIElement additionalElement) {
			var filterCallback = new HitTestFilterCallback(e => {
				var uiElement = e as UIElement;
				if (uiElement == null || !uiElement.IsVisible || !uiElement.IsHitTestVisible || GanttView.GetHitTestVisibility(e) == GanttViewHitTestVisibility.Invisible)
					return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
				return HitTestFilterBehavior.Continue;
			});
			UIElement mainResult = null;
			UIElement additionalResult = null;
			var resultCallback = new HitTestResultCallback(e => {
				mainResult = e.VisualHit as UIElement;
				GanttViewHitTestVisibility visibility = GanttView.GetHitTestVisibility(mainResult);
				if(visibility == GanttViewHitTestVisibility.RowTransparent && additionalResult == null) {
					additionalResult = mainResult;
				}
				if(mainResult == null || !visibility.IsVisible())
					return HitTestResultBehavior.Continue;
				return HitTestResultBehavior.Stop;
			});
			VisualTreeHelper.HitTest(element, filterCallback, resultCallback, new PointHitTestParameters(point));
			additionalElement = additionalResult;
			return mainResult;
		}
		public GanttViewHitTest HitTest {
			get {
				// An additional result such as a connector or strip line takes precedence over the
				// main result.
				return additionalHitTestResult ?? MainHitTest;
			}
		}
		public bool InTask {
			get {
				return HitInfoInArea(HitTest, GanttViewHitTest.Task);
			}
		}
		public bool InTaskContent {
			get {
				return HitInfoInArea(HitTest, GanttViewHitTest.TaskContent);
			}
		}
		public bool InConnector {
			get {
				return HitInfoInArea(HitTest, GanttViewHitTest.Connector);
			}
		}
		public bool InTimescale {
			get {
				return HitInfoInArea(HitTest, GanttViewHitTest.Timescale);
			}
		}
		public bool InBaseline {
			get {
				return HitInfoInArea(HitTest, GanttViewHitTest.Baseline);
			}
		}
		public GanttConnector Connector { get; private set; }
		public GanttResourceControl Resource { get; private set; }
		/// <summary>
		/// InRow looks only at the main result, so a connector or strip line recorded as the
		/// additional result does not count as being in a row.
		/// </summary>
		public override bool InRow { get { return base.InRow || HitInfoInArea(MainHitTest, GanttViewHitTest.Task, GanttViewHitTest.TaskContent, GanttViewHitTest.Baseline, GanttViewHitTest.Resource); } }
		GanttViewHitTest? hitTestResult;
		GanttViewHitTest? additionalHitTestResult;
		internal StripLineBase StripLine { get { return StripLineControl == null ? null : StripLineControl.StripLine; } }
		public StripLineControl StripLineControl { get; private set; }
		GanttViewHitInfo(DependencyObject d, ITableView view) : this(d, null, null, view) { }
		/// <summary>
		/// Walks up from child through LayoutHelper.GetParent until it reaches an element that has
		/// an acceptor. It runs a fresh visitor on that element only, then stops. It also stops on
		/// reaching null or the view itself.
		/// </summary>
		void AcceptAdditionalElement(DependencyObject child, ITableView root) {
			var visitor = CreateDefaultVisitor();
			while (child != null && child != root) {
				var acceptors = GetAcceptor(child);
				if (acceptors != null) {
					acceptors.Accept(child as FrameworkElement, (DataViewHitTestVisitorBase)visitor);
					return;
				}
				child = LayoutHelper.GetParent(child);
			}
		}
		/// <summary>
		/// The base constructor has already processed d. For a task drag thumb, the task's row
		/// element is visited as well, and Task is then assigned directly, replacing any main
		/// result the visitors recorded.
		/// </summary>
		GanttViewHitInfo(DependencyObject d, Point? relativePoint, UIElement additionalElement, ITableView view) : base(d, relativePoint, view) {
			var taskDragger = d as GanttTaskDragThumb;
			if (taskDragger != null) {
				GanttRowData data = taskDragger.DataContext as GanttRowData;
				if (data != null) {
					FrameworkElement element = ((GanttView) view).GetRowElementByRowHandle(data.RowHandle.Value);
					AcceptAdditionalElement(element, view);
					hitTestResult = GanttViewHitTest.Task;
				}
			}
			// The row-transparent element found during the point hit test is visited last. Because
			// results are kept first-wins, it only fills in results not already set.
			AcceptAdditionalElement(additionalElement, view);
		}
		TreeListViewHitTest ConvertToTreeListViewHitTest(GanttViewHitTest hitTestResult) {
			// Gantt values numerically within the TreeListViewHitTest range map straight across.
			// Any Gantt-only value above the highest TreeList value becomes None.
			return (int)Enum.GetValues(typeof(TreeListViewHitTest)).Cast<TreeListViewHitTest>().Last() >= (int)hitTestResult ? (TreeListViewHitTest)hitTestResult : TreeListViewHitTest.None;
		}
		internal override TreeListViewHitTest HitTestCore {
			get {
				return ConvertToTreeListViewHitTest(MainHitTest);
			}
		}
		protected override GridViewHitTestVisitorBase CreateDefaultVisitor() {
			return new GanttViewHitTestVisitor(this);
		}
		internal override void SetHitTest(TableViewHitTest hitTestResult) {
			this.SetTreeListHitTest(GridViewHitInfoBase.ConvertToTreeListViewHitTest(hitTestResult));
		}
		internal void SetGanttHitTest(GanttViewHitTest hitTestResult) {
			// First value wins, so the innermost element a visitor reaches first decides the main
			// result.
			if(!this.hitTestResult.HasValue) {
				this.hitTestResult = hitTestResult;
			}
		}
		void SetGanttAdditionalHitTest(GanttViewHitTest additionalHitTestResult) {
			if(!this.additionalHitTestResult.HasValue) {
				this.additionalHitTestResult = additionalHitTestResult;
			}
		}
		internal override void SetTreeListHitTest(TreeListViewHitTest hitTest) {
			// TreeList and Gantt hit-test values share numbers, so the TreeList value is cast into
			// the Gantt enumeration.
			this.SetGanttHitTest((GanttViewHitTest)hitTest);
		}
		internal void SetConnector(GanttConnector connector) {
			// Recorded as the additional result, so HitTest reports Connector even when a row was
			// hit underneath.
			this.SetGanttAdditionalHitTest(GanttViewHitTest.Connector);
			this.Connector = connector;
		}
		internal void SetStripLine(StripLineControl stripLine) {
			this.SetGanttAdditionalHitTest(GanttViewHitTest.StripLine);
			this.StripLineControl = stripLine;
		}
		internal void SetResource(GanttResourceControl resource) {
			this.SetGanttHitTest(GanttViewHitTest.Resource);
			this.Resource = resource;
		}
		/// <summary>
		/// With nothing recorded, this yields the enumeration's zero value.
		/// </summary>
		GanttViewHitTest MainHitTest { get { return hitTestResult.GetValueOrDefault(); } }
		/// <summary>
		/// If the mouse event's original source is visible for hit testing, nothing needs skipping
		/// and Empty is returned. Otherwise the view is hit-tested again at the mouse position with
		/// invisible subtrees pruned, and the first UIElement hit is returned.
		/// </summary>
		internal static Option<UIElement> SkipElementOnHitTest(GanttView view, MouseButtonEventArgs e) {
			if (GanttView.GetHitTestVisibility((DependencyObject)e.OriginalSource).IsVisible())
				return Option<UIElement>.Empty;
			HitTestFilterCallback filterCallback = x =>
				GanttView.GetHitTestVisibility(x).IsVisible() ? HitTestFilterBehavior.Continue : HitTestFilterBehavior.ContinueSkipSelfAndChildren;
			UIElement hitTestResult = null;
			HitTestResultCallback resultCallback = x =>
			{
				hitTestResult = x.VisualHit as UIElement;
				return hitTestResult != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
			};
			VisualTreeHelper.HitTest(view, filterCallback, resultCallback, new PointHitTestParameters(e.GetPosition(view)));
			return hitTestResult.ToOption();
		}
	}
	public class GanttProgressPanel : Panel {
		public static readonly DependencyProperty ProgressProperty;
		public double Progress {
			get { return (double)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}
		static GanttProgressPanel() {
			DependencyPropertyRegistrator<GanttProgressPanel>.New()
				.Register(x => x.Progress, out ProgressProperty, 0.0, FrameworkPropertyMetadataOptions.AffectsArrange);
		}
		protected override Size MeasureOverride(Size availableSize) {
			// Children are measured with unbounded space so they report their natural size. The
			// panel's own desired size comes from the base implementation, not from the children.
			Children.Cast<UIElement>().ForEach(x => x.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)));
			return base.MeasureOverride(availableSize);
		}
		Geometry CalculateChildClip(Size finalSize) {
			// For example, a width of 200 with Progress 0.25 gives a 50-wide clip, rounded to the
			// device pixel grid with round-half-to-even. Progress is not clamped here.
			return new RectangleGeometry( new Rect(0, 0, DpiUtils.RoundToDpi(finalSize.Width * Progress, MidpointRounding.ToEven), finalSize.Height));
		}
		protected override Size ArrangeOverride(Size finalSize) {
			Children.Cast<UIElement>().ForEach(x => {
				x.Clip = CalculateChildClip(finalSize);
				// Every child is arranged over the full size; only the clip limits what shows, so
				// content does not shrink with progress.
				x.Arrange(new Rect(new Point(0, 0), finalSize));
			});
			return finalSize;
		}
	}
	public class MarkedTimeControl : Control {
		static MarkedTimeControl() {
			DependencyPropertyRegistrator<MarkedTimeControl>.New()
				.Register(x => x.MarkedTimeIntervals, out MarkedTimeIntervalsProperty, default(MarkedTimeIntervalCollection), (d, o, n) => d.SubscribeIntervalCollectionNotifications(o, n))
				.OverrideMetadata(BackgroundProperty, null, null, FrameworkPropertyMetadataOptions.AffectsRender)
				.FixPropertyValue(IsHitTestVisibleProperty, false)
				.OverrideDefaultStyleKey();
		}
		/// <summary>
		/// Moves the change subscription from the old collection to the new one and redraws. Either
		/// collection may be null.
		/// </summary>
		void SubscribeIntervalCollectionNotifications(INotifyCollectionChanged oldValue, INotifyCollectionChanged newValue) {
			oldValue.Do(x => x.CollectionChanged -= IntervalCollectionChanged);
			newValue.Do(x => x.CollectionChanged += IntervalCollectionChanged);
			InvalidateVisual();
		}
		void IntervalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			InvalidateVisual();
		}
		/// <summary>
		/// Nothing is drawn when Background is null. Each interval's Start and End are used as x
		/// coordinates, and its rectangle spans the control's full height.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext) {
			Background.Do(background => 
				MarkedTimeIntervals.ForEach(x => 
					drawingContext.DrawRectangle(background, null, new Rect(new Point(x.Start, 0), new Point(x.End, RenderSize.Height)))
				)
			);
		}
		public MarkedTimeIntervalCollection MarkedTimeIntervals {
			get { return (MarkedTimeIntervalCollection)GetValue(MarkedTimeIntervalsProperty); }
			set { SetValue(MarkedTimeIntervalsProperty, value); }
		}
		public static readonly DependencyProperty MarkedTimeIntervalsProperty;
	}
}
