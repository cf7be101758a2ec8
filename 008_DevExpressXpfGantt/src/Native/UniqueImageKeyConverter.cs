/*
 * One-way converter that appends the bound value's hash code to Key, so Key "img" and hash 42 give
 * "img42". A null value yields Key alone, and converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
namespace DevExpress.Xpf.Gantt.Native {
	public sealed class UniqueImageKeyConverter : MarkupExtension, IValueConverter {
		public string Key { get; set; }
		public override object ProvideValue(IServiceProvider serviceProvider) {
			return this;
		}
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if(value == null) {
				return Key;
			}
			return Key + value.GetHashCode().ToString();
		}
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
