/*
 * Computes, once for printing the whole chart, the chart width, the first date shown, and the
 * marked-time and strip-line intervals covering that span, and keeps them with the view. The
 * constructor is private, so Create is the only way to build one.
 */
using System;
using DevExpress.Mvvm;
namespace DevExpress.Xpf.Gantt.Native {
	internal sealed class PrintWholeGanttInfo {
		public static PrintWholeGanttInfo Create(GanttView view) {
			double chartWidth = view.NavigationController.CalculateGanttAreaPrintWidth();
			var firstVisibleDate = view.NavigationController.CalculateGanttAreaPrintFirstVisibleDate();
			var markedTimeIntervals = new MarkedTimeIntervalCollection();
			var stripLineIntervals = new StripLineIntervalCollection();
			// The range runs from the first date to the date AddScreenOffset yields for chartWidth
			// past it, so intervals are gathered only for the printed span.
			var range = new DateTimeRange(firstVisibleDate, GanttViewDurationCalculatorActions.AddScreenOffset(view, firstVisibleDate, chartWidth));
			view.TimescaleController.UpdateMarkedTimeIntervals(markedTimeIntervals, range);
			view.TimescaleController.UpdateStripLines(stripLineIntervals, range);
			return new PrintWholeGanttInfo(view, chartWidth, firstVisibleDate, markedTimeIntervals, stripLineIntervals);
		}
		public double ChartWidth { get; }
		public MarkedTimeIntervalCollection MarkedTimeIntervals { get; }
		public StripLineIntervalCollection StripLineIntervals { get; }
		public DateTime FirstVisibleDate { get; }
		public bool ShowGanttArea { get; }
		public GanttView View { get; }
		PrintWholeGanttInfo(GanttView view, double chartWidth, DateTime firstVisibleDate, MarkedTimeIntervalCollection markedTimeIntervals, StripLineIntervalCollection stripLineIntervals) {
			View = view;
			ChartWidth = chartWidth;
			FirstVisibleDate = firstVisibleDate;
			// The Gantt area prints unless PrintArea is TreeList.
			ShowGanttArea = view.PrintArea != PrintArea.TreeList;
			MarkedTimeIntervals = markedTimeIntervals;
			StripLineIntervals = stripLineIntervals;
		}
	}
}
