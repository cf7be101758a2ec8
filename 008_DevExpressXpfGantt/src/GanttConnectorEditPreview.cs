/*
 * Renders a connector preview whose screen points are whatever array was last passed to
 * UpdatePoints, drawn with square corners.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Gantt.Native;
namespace DevExpress.Xpf.Gantt {
	public class GanttConnectorEditPreview : GanttConnectorBase {
		Point[] points;
		static GanttConnectorEditPreview() {
			DependencyPropertyRegistrator<GanttConnectorEditPreview>.New()
				.OverrideDefaultStyleKey();
		}
		internal override int GetCornerRadius() {
			return 0;
		}
		internal override Point[] GetScreenPoints() {
			return points;
		}
		/// <summary>
		/// Compares references only, so changing the same array in place does not trigger a
		/// repaint.
		/// </summary>
		internal void UpdatePoints(Point[] value) {
			if(points != value) {
				points = value;
				InvalidateVisual();
			}
		}
	}
}
