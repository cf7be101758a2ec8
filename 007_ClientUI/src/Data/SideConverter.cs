/*
 * Shows an order side as text and maps the display text back to a code through
 * StaticData.Instance.CmbSides. Convert prefers the list's Name for the code and otherwise uses
 * fixed names for "1", "2" and "5". Unlike the similar converters, it returns an empty string
 * rather than the input when nothing matches. ConvertBack searches the list by Name and returns
 * the Value field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data;

public class SideConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var val = value as string;
        if (val != null && !string.IsNullOrEmpty(val))
        {
            if (StaticData.Instance.CmbSides.Contains(val))
            {
                var item = StaticData.Instance.CmbSides[val];
                return item.GetValueOrDefault<string>("Name");
            }
            else
            {
                // This fallback runs only when the code is missing from CmbSides, so list entries
                // take precedence, e.g. "1" absent from the list gives BUY.
                switch (val)
                {
                    case "1":
                        return "BUY";
                    case "2":
                        return "SELL";
                    case "5":
                        return "SS";
                }
            }
        }
        return string.Empty;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        // The fixed fallback names are not searched here, so BUY maps back only if CmbSides has an
        // entry with that Name.
        var item = StaticData.Instance.CmbSides.FirstOrDefault(x => x.GetValueOrDefault<string>("Name") == value.ToString());
        if (item == null)
            return null;
        var token = item.GetValueOrDefault<string>("Value");
        if (token != null)
            return token;

        return null;
    }
}
