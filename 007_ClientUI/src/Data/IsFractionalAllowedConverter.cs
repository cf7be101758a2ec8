/*
 * Reports whether a decimal quantity is acceptable. A whole number always gives true, and a value
 * with a fractional part gives true only when PackageManager grants IsFractionalOrdersAllowed on
 * TicketWindow.
 */
using Client.UI.Managers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class IsFractionalAllowedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is decimal)
            {
                var val = (decimal)value;
                // Comparing with Math.Floor finds a fractional part, e.g. 2.5 differs from 2, but
                // 3.0 equals 3.
                if (val != Math.Floor(val))
                {
                    var result = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed");
                    if (!result)
                    {
                        return false;
                    }
                }
            }
            // Values that are not decimals, null included, also return true.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
