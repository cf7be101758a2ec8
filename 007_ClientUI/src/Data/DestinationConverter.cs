/*
 * Maps a destination code to its display name and back using StaticData.Instance.CmbDestinations.
 * Convert returns the listed entry's Name, or the original value when no entry matches.
 * ConvertBack returns the Value field of the first entry whose Name equals the value's text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data;

public class DestinationConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = value as string;
        if (val != null && !string.IsNullOrEmpty(val) && StaticData.Instance.CmbDestinations.Contains(val))
        {
            var item = StaticData.Instance.CmbDestinations[val];
            return item.GetValueOrDefault<string>("Name");
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        // Duplicate names resolve to the earliest entry; no match, or an entry without a Value,
        // gives null.
        var item = StaticData.Instance.CmbDestinations.FirstOrDefault(x => x.GetValueOrDefault<string>("Name") == value.ToString());
        if (item == null)
            return null;
        var token = item.GetValueOrDefault<string>("Value");
        if (token != null)
            return token;

        return null;


    }
}
