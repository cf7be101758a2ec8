/*
 * Turns a format name from "n0" to "n6" into a custom numeric format with a grouped integer part
 * and that many decimal places. A true bool parameter appends ";", so "n2" with true gives
 * "###,##0.00;".
 */
using System;
using System.Windows.Data;

namespace Shared.WPF.Converters
{
    public class LimitIntegerPartInDecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string test = string.Empty;

            if (parameter is bool isColonSeparated && isColonSeparated)
            {
                test = ";";
            }
            if (value is string format)
            {
                // Unknown names get the default arm, which has no decimals and no ";" suffix even
                // when the parameter is true.
                return format switch
                {
                    "n0" => $"###,##0{test}",
                    "n1" => $"###,##0.0{test}",
                    "n2" => $"###,##0.00{test}",
                    "n3" => $"###,##0.000{test}",
                    "n4" => $"###,##0.0000{test}",
                    "n5" => $"###,##0.00000{test}",
                    "n6" => $"###,##0.000000{test}",
                    _ => $"###,##0",
                };
            }
            else
            {
                // Any non-string value, including null, also yields the whole-number format.
                return "###,##0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
