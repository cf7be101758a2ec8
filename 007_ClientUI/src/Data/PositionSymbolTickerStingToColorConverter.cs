/*
 * Picks a brush for a position or symbol cell from bound values. When values[0] is a double, its
 * sign chooses: positive takes values[1], negative takes values[2] and zero gives white. When
 * values[0] is a string, its first letter chooses instead. Cases that match neither rule end in a
 * grey brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Client.UI.Data
{
    public class PositionSymbolTickerStingToColorConverter : IMultiValueConverter
    {

        public object? Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Fewer than two values skip both branches and give grey.
            if (values.Length >= 2)
            {
                if(values[0] is double lastTrade)
                {
                    if(lastTrade > 0)
                    {
                        // values[1] and values[2] must hold text that BrushConverter can parse,
                        // such as "#FF00FF00", and the result is cast to SolidColorBrush.
                        return (SolidColorBrush)new BrushConverter().ConvertFromString(values[1].ToString());
                    }
                    else if(lastTrade < 0)
                    {
                        // Reads values[2], so a negative value with only two bindings falls through
                        // to the grey fallback.
                        if (values.Length > 2)
                            return (SolidColorBrush)new BrushConverter().ConvertFromString(values[2].ToString());
                    }
                    else
                    {
                        // Exactly zero returns white rather than grey, so a flat value looks
                        // different from values that match no case.
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFFFF");
                    }
                }
            }

            // Reached when values[0] is not a double; a string starting with "S" takes values[1],
            // any other string takes values[2] when it is bound.
            if (values.Length >= 2)
            {
                var strBinding = values[0] as string;
                if (strBinding != null)
                {
                    // StartsWith here is case-sensitive and culture-aware, so a lowercase "s"
                    // takes the values[2] path.
                    if (strBinding.StartsWith("S"))
                        return (SolidColorBrush)new BrushConverter().ConvertFromString(values[1].ToString());
                    else if (values.Length > 2)
                        return (SolidColorBrush)new BrushConverter().ConvertFromString(values[2].ToString());                  
                }        
            }

            return (SolidColorBrush)new BrushConverter().ConvertFromString("#FFBFBFBF");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
