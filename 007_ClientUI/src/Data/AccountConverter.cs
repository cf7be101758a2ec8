/*
 * Maps an account code to its display name for a binding and back, both through the shared
 * StaticData.Instance.CmbAccounts list. Convert returns the listed entry's Name when the code is
 * present; ConvertBack searches that list by Name and returns the entry's Value field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data;

public class AccountConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a string, or is empty or unlisted, skips the lookup and is returned
        // as given, so an unknown code still displays as its raw text.
        var val = value as string;
        if (val != null && !string.IsNullOrEmpty(val) && StaticData.Instance.CmbAccounts.Contains(val))
        {
            var item = StaticData.Instance.CmbAccounts[val];
            return item.GetValueOrDefault<string>("Name");
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Reverse lookup by display name takes the first match, so duplicate names resolve to the
        // earliest entry. A null value gives null.
        if (value == null)
            return null;
        var item = StaticData.Instance.CmbAccounts.FirstOrDefault(x => x.GetValueOrDefault<string>("Name") == value.ToString());
        if (item == null)
            return null;
        var token = item.GetValueOrDefault<string>("Value");
        if (token != null)
            return token;

        return null;
    }
}
