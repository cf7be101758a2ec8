/*
 * Binding converter and markup extension that negates all four sides of a Thickness, turning a
 * margin of 2,4,0,1 into -2,-4,0,-1; any other input leaves the target unchanged through
 * Binding.DoNothing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
namespace DevExpress.Xpf.Gantt.Native {
	public sealed class InvertThicknessConverter : MarkupExtension, IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if (value is Thickness) {
				Thickness thickness = (Thickness)value;
				return new Thickness(-thickness.Left, -thickness.Top, -thickness.Right, -thickness.Bottom);
			}
			return Binding.DoNothing;
		}
		/// <summary>
		/// Negation is its own inverse, so converting back reuses Convert.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return Convert(value, targetType, parameter, culture);
		}
		public override object ProvideValue(IServiceProvider serviceProvider) {
			return this;
		}
	}
}
