/*
 * Picks a progress-bar brush colour from a decimal value in four bands: 25 or less, 50 or less, 75
 * or less, and above.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Shared.WPF.Converters
{
    public class ProgressbarValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // This unboxing cast only accepts a boxed decimal; an int or double value throws
                // InvalidCastException.
                var val = (decimal)value;

                SolidColorBrush targetColour;

                // Band edges are inclusive: 25 gives red, 50 gives dark orange, 50.01 gives medium
                // sea green, and 75.5 gives sea green.
                if (val <= 25)
                {
                    targetColour = new SolidColorBrush(Colors.Red);
                }
                else if (val <= 50)
                {
                    targetColour = new SolidColorBrush(Colors.DarkOrange);
                }
                else if (val <= 75)
                {
                    targetColour = new SolidColorBrush(Colors.MediumSeaGreen);
                }
                else
                {
                    targetColour = new SolidColorBrush(Colors.SeaGreen);
                }
                return targetColour;
            }
            // A null value gets the same red as the lowest band.
            return new SolidColorBrush(Colors.Red);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
