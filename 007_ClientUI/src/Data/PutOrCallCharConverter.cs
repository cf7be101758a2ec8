/*
 * Turns an option's put or call field into the name of a PutCall value for display. An int is cast
 * straight to PutCall and named. A char is matched without regard to case to PUT or CALL, and any
 * other char is named NULL_PUT_CALL. Other types, null and any exception give an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    public class PutOrCallCharConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                if (value != null && value is int)
                {
                    var val = (int)value;
                    // An int that matches no PutCall member still converts, and ToString then
                    // gives its number as text, e.g. an undefined 7 gives "7".
                    PutCall choice = (PutCall)val;
                    return choice.ToString();
                }
                else if (value != null && value is char)
                {
                    char val = (char)value;
                    switch (char.ToUpper(val))
                    {
                        case 'P': return PutCall.PUT.ToString();
                        case 'C': return PutCall.CALL.ToString();
                        default: return PutCall.NULL_PUT_CALL.ToString();
                    }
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
