/*
 * Walks the visual tree for printing but reports no children for an element whose export target
 * type is Image, so that element is treated as a leaf.
 */
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Printing.BrickCollection;
namespace DevExpress.Xpf.Gantt.Native {
	internal sealed class PrintGanttVisualTreeWalker : IVisualTreeWalker {
		public int GetChildrenCount(DependencyObject reference) {
			if (ExportSettings.GetTargetType(reference) == TargetType.Image)
				return 0;
			return VisualTreeHelper.GetChildrenCount(reference);
		}
		public DependencyObject GetChild(DependencyObject reference, int childIndex) {
			return VisualTreeHelper.GetChild(reference, childIndex);
		}
	}
}
