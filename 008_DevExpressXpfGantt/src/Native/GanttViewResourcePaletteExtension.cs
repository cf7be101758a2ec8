/*
 * Assigns palette colors to resources that lack an explicit color. It uses two collections kept on
 * the view: a queue of free colors, and a map from each resource key to its color, so that a key's
 * color can go back to the queue.
 */
using System.Linq;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
namespace DevExpress.Xpf.Gantt.Native {
	internal static class GanttViewResourcePaletteExtension {
		public static void UpdateColor(this GanttView view, GanttResourceData resourceData, object oldKey) {
			// An explicit ActualColor wins; otherwise the old key's color is queued again before a
			// color is requested for the new key.
			resourceData.Color = resourceData.ActualColor.Return(x => (Color?)x.Value, () => {
				view.ReturnResourceColor(oldKey);
				return view.RequestResourceColor(resourceData.Key);
			});
		}
		public static void UpdateResourceColors(this GanttView view) {
			view.ResourceColorsRest.Clear();
			view.UsedResourceColors.Clear();
			view.Resources().ForEach(x => view.UpdateColor(x, null));
		}
		static Color? RequestResourceColor(this GanttView view, object resourceKey) {
			if (view.ResourcePalette == null || !view.ResourcePalette.Colors.Any())
				return default(Color?);
			Color color;
			if(view.UsedResourceColors.TryGetValue(resourceKey, out color))
				return color;
			var colors = view.ResourceColorsRest;
			// When the queue is empty it refills with the whole palette, so colors repeat: with
			// three colors, a fourth resource gets the first color again.
			if(!colors.Any())
				colors.AddRange(view.ResourcePalette.Colors);
			color = colors[0];
			colors.RemoveAt(0);
			view.UsedResourceColors.Add(resourceKey, color);
			return color;
		}
		static void ReturnResourceColor(this GanttView view, object resourceKey) {
			if(view.ResourcePalette == null || resourceKey == null) return;
			Color color;
			if (view.UsedResourceColors.TryGetValue(resourceKey, out color)) {
				view.ResourceColorsRest.Add(color);
				view.UsedResourceColors.Remove(resourceKey);
			}
		}
	}
}
