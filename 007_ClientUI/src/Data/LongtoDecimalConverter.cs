/*
 * Converts between long and decimal by parsing the value's text in each direction, so any type
 * whose ToString is numeric text works.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class LongtoDecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long result = 0;
            if (value != null)
                long.TryParse(value.ToString(), out result);
            return result;
        }
    }
}
