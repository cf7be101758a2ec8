/*
 * Turns market data values into colours, brushes and arrow images for bindings. The single-value
 * Convert parses a colour string. The multi-value Convert chooses its behaviour by how many values
 * are bound: four pick one of two brush strings by an up flag, three pick an up or down arrow
 * image, and two return the bound brush unless the price text is the placeholder.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Client.UI.Data;

public class AskBidLastTickerColorConverter : IValueConverter, IMultiValueConverter
{

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // With any string parameter the result is a SolidColorBrush, and the parameter's content
        // is not read; without a parameter the result is a boxed Color.
        if (parameter != null && value != null && parameter is string s)
        {
            var color = (SolidColorBrush)new BrushConverter().ConvertFromString(value!.ToString());
            return color;
        }
        if (value != null)
        {
            var color = ColorConverter.ConvertFromString(value.ToString());
            return color;
        }
        else
        {
            // A null value falls back to opaque white.
            var color = ColorConverter.ConvertFromString("#FFFFFFFF");
            return color;
        }
    }


    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // values[0] must be a double here, though its number is not read; values[1] as a bool then
        // picks the brush text in values[2] when true and in values[3] when false.
        if (values.Length == 4 && values[0] != null)
        {

            var d = values[0];
            if (d is double)
            {
                var up = values[1];
                if (up is bool)
                {
                    var isUp = (bool)up;

                    if (isUp)
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFromString(values[2].ToString());
                    }
                    else
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFromString(values[3].ToString());
                    }
                }
            }
        }

        // A four-element array whose first item is not a double matches none of the later counts
        // and ends with null.
        if (values.Length == 3)
        {
            // The text "-.--" counts as no price, so no arrow is returned and the method ends with
            // null.
            if (values[2]?.ToString() != "-.--")
            {
                var d = values[1];
                if (d is bool)
                {
                    bool Isup = (bool)d;

                    if (Isup)
                    {
                        var uri = new BitmapImage(new Uri(@"pack://application:,,,/Client.UI;component/Images/HBUpArrow.png"));
                        return uri;
                    }
                    else
                    {
                        var uri = new BitmapImage(new Uri(@"pack://application:,,,/Client.UI;component/Images/HBDownArrow.png"));
                        return uri;
                    }
                }
            }
        }

        if (values.Length == 2)
        {
            var strBinding = values[1] as string;
            if (strBinding != null)
            {
                // values[0] is the displayed price text; the placeholder "-.--" forces white
                // instead of the bound colour in values[1].
                if (values[0]?.ToString() != "-.--")
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFromString(strBinding.ToString());
                }
                return (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFFFF");
            }
        }
        return null;
    }


    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Gives the value's string form, or null for null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;
        return value.ToString();
    }
}
