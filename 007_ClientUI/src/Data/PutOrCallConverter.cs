/*
 * Names a PutCall value for display from an int, a string or any other object. Zero and empty
 * input give an empty string. An int is cast directly, while a string or other object has its
 * first character cast, so the enum is read by character code. Exceptions are caught and also give
 * an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class PutOrCallConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                if (value is int)
                {
                    int val = (int)value;
                    if (val == 0)
                        return string.Empty;

                    PutCall choice = (PutCall)val;
                    return choice.ToString();
                }
                else if (value is string s)
                {
                    if(string.IsNullOrEmpty(s))
                        return string.Empty;

                    // The char becomes its code point, e.g. 'P' becomes 80, so the name depends on
                    // which PutCall member has that number.
                    PutCall choice = (PutCall)s[0];
                    return choice.ToString();

                }
                else if (value != null)
                {
                    // Other objects use their text, e.g. a char 'C' gives "C" and then code 67; an
                    // empty ToString result throws on indexing and lands in the catch.
                    PutCall choice = (PutCall)value.ToString()[0];
                    return choice.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch { return string.Empty; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
