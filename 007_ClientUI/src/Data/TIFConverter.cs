/*
 * Maps a TIF code to its display name and back using StaticData.Instance.CmbTIF. Convert returns
 * the listed entry's Name, or the value unchanged when it is empty, not a string or unlisted.
 * ConvertBack takes the first entry whose Name matches the value's text and returns its Value
 * field, or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data;

public class TIFConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = value as string;
        if (val != null && !string.IsNullOrEmpty(val) && StaticData.Instance.CmbTIF.Contains(val))
        {
            var item = StaticData.Instance.CmbTIF[val];
            return item.GetValueOrDefault<string>("Name");
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        // The string == comparison is ordinal, so the letter case must match exactly.
        var item = StaticData.Instance.CmbTIF.FirstOrDefault(x => x.GetValueOrDefault<string>("Name") == value.ToString());
        if (item == null)
            return null;
        var token = item.GetValueOrDefault<string>("Value");
        if (token != null)
            return token;

        return null;
    }
}
