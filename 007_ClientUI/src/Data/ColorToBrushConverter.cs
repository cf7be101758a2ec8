/*
 * Wraps a Color in a new SolidColorBrush for bindings. Because ProvideValue returns the converter
 * itself, it can be written inline in XAML as a markup extension without declaring a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;

namespace Client.UI.Data
{
    public class ColorToBrushConverter : MarkupExtension, IValueConverter
    {

        public ColorToBrushConverter()
        {

        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Color, null included, yields null.
            if (!(value is Color))
                return null;

            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
