/*
 * Bundles what one printed page of the Gantt view needs. The page's own values are its rows,
 * connectors and grid flag. Chart width, first visible date, marked intervals and strip lines are
 * read through from the shared whole-chart print info.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DevExpress.Utils;
namespace DevExpress.Xpf.Gantt.Native {
	public sealed class PrintGanttPageInfo : ImmutableObject {
		readonly PrintWholeGanttInfo ganttPrintInfo;
		internal PrintGanttPageInfo(List<ContentControl> rows, List<GanttConnectorData> connectors, PrintWholeGanttInfo ganttPrintInfo, bool showGridElement) {
			this.Rows = rows;
			// ShowGanttArea is copied once here, while the other shared values are read from
			// ganttPrintInfo on each access.
			this.ShowGanttArea = ganttPrintInfo.ShowGanttArea;
			this.Connectors = connectors;
			this.ShowGridElement = showGridElement;
			this.ganttPrintInfo = ganttPrintInfo;
		}
		public List<ContentControl> Rows { get; }
		public bool ShowGanttArea { get; }
		public MarkedTimeIntervalCollection MarkedTimeIntervals => ganttPrintInfo.MarkedTimeIntervals;
		public StripLineIntervalCollection StripLineIntervals => ganttPrintInfo.StripLineIntervals;
		public DateTime FirstVisibleDate => ganttPrintInfo.FirstVisibleDate;
		public List<GanttConnectorData> Connectors { get; }
		public double ChartWidth => ganttPrintInfo.ChartWidth;
		public GanttView View => ganttPrintInfo.View;
		public bool ShowGridElement { get; }
	}
}
