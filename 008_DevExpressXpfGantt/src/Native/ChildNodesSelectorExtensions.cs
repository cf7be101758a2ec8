/*
 * Adapts an IChildNodesSelector into a Mapping whose converter calls SelectChildren on each bound
 * value, so a binding can obtain the child nodes of an item.
 */
namespace DevExpress.Xpf.Gantt.Native {
	using System;
	using System.Windows;
	using System.Windows.Data;
	using DevExpress.Mvvm.Native;

	static class ChildNodesSelectorExtensions {
		public static Mapping ToMapping(this Grid.IChildNodesSelector selector) {
			return selector.With(x => new Mapping {
				Converter = new ChildNodesSelectorConverter(x)
			});
		}
		sealed class ChildNodesSelectorConverter : IValueConverter {
			readonly Grid.IChildNodesSelector selector;

			public ChildNodesSelectorConverter(Grid.IChildNodesSelector selector) {
				// A null selector is rejected at construction.
				this.selector = selector ?? throw new ArgumentNullException("selector");
			}

			object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				return selector.SelectChildren(value);
			}
			object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				// The conversion is one-way, and binding back throws NotSupportedException.
				throw new NotSupportedException();
			}
		}
	}
}
