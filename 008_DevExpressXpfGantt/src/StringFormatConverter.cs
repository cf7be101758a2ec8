/*
 * Multi-value converter that can be used directly as a XAML markup extension; it formats the first
 * value using the second as a format string.
 */
namespace DevExpress.Xpf.Gantt {
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using System.Windows.Markup;

	public sealed class StringFormatConverter : MarkupExtension, IMultiValueConverter {
		public override object ProvideValue(IServiceProvider serviceProvider) {
			return this;
		}
		object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			if (values.Length == 2 && targetType == typeof(string) && values[1] is string)
				return string.Format("{0:" + values[1] + "}", values[0]);
			return string.Empty;
		}
		object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
