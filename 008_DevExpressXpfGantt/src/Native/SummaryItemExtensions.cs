/*
 * Reads a grid control's total summary for an item, cast to T.
 */
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Gantt.Native {
	static class SummaryItemExtensions {
		public static T GetTotalSummaryValue<T>(this SummaryItemBase item, DataControlBase dataControl) {
			return (T)dataControl.GetTotalSummaryValue(item);
		}
	}
}
