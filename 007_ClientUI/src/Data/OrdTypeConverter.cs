/*
 * Maps an order type code to its display name and back through StaticData.Instance.CmbOrderTypes.
 * Convert returns the matching entry's Name, or passes the value through when it is empty, not a
 * string or not listed. ConvertBack searches the list by Name and returns that entry's Value
 * field.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data;

public class OrdTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = value as string;
        if (val != null && !string.IsNullOrEmpty(val) && StaticData.Instance.CmbOrderTypes.Contains(val))
        {
            var item = StaticData.Instance.CmbOrderTypes[val];
            return item.GetValueOrDefault<string>("Name");
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Duplicate display names resolve to the first entry; a null value gives null.
        if (value == null)
            return null;
        var item = StaticData.Instance.CmbOrderTypes.FirstOrDefault(x => x.GetValueOrDefault<string>("Name") == value.ToString());
        if (item == null)
            return null;
        // An entry without a Value also gives null.
        var token = item.GetValueOrDefault<string>("Value");
        if (token != null)
            return token;

        return null;
    }
}
