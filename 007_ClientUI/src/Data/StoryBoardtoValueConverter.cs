/*
 * Turns a row count into a negative offset for an animation binding and passes every other value
 * through unchanged; ConvertBack returns the value as given.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class StoryBoardToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
                return -(int)value * 120; // Number of rows * Height of one row

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
                return (double)value;

            return value;
        }
    }
}
