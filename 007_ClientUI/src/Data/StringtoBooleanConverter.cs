/*
 * Maps text to a bool and back: only "true" in any letter case gives true, and any other text
 * gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().ToLower() switch
            {
                "true" => true,
                "false" => false,
                _ => false
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bools, null included, convert back to "false".
            if (value is bool)
                return (bool)value ? "true" : "false";
            else
                return "false";
        }
    }
}
