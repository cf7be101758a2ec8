/*
 * Holds two helpers for WPF views. GetFieldValueFromRealtimeProxy is a one-way binding converter
 * that reads a dotted path out of a DevExpress RealTimeProxyForObject, walking dictionaries and
 * ordinary properties in turn. KeyGestureToKeyConverter turns a WPF Key into the short text shown
 * for a shortcut, mapping punctuation and number keys to their characters.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Client.UI.Data
{
    public class GetFieldValueFromRealtimeProxy : IValueConverter
    {
        /// <summary>
        /// Returns null unless value is a RealTimeProxyForObject and parameter is a string path;
        /// otherwise the first path segment picks the entry of the proxy's Content whose key Name
        /// matches, and the remaining segments drill into that entry's Value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var realtimeContent = value as DevExpress.Data.RealTimeProxyForObject;
            if (realtimeContent != null)
            {
                var nestedProperty = parameter as string;
                if (nestedProperty != null)
                {
                    var nestedProp = nestedProperty.Split('.');
                    object obj = realtimeContent.Content
                      .FirstOrDefault(n => n.Key.Name == nestedProp.FirstOrDefault()).Value;

                    // Each later segment is read through the indexer when the current object is an
                    // IDictionary<string, object>, which throws KeyNotFoundException for a missing
                    // key, or else by public property reflection; for example the path "Quote.Bid"
                    // takes the Content entry named Quote and then its Bid.
                    foreach (var prop in nestedProp.Skip(1))
                    {
                        if (obj as System.Collections.Generic.IDictionary<string, object> != null)
                        {
                            obj = (obj as System.Collections.Generic.IDictionary<string, object>)[prop];
                            continue;
                        }

                        // A null object or an unknown property name yields null, and that null
                        // carries through every remaining segment, so a broken property path
                        // returns null instead of throwing.
                        var propInfo = obj?.GetType().GetProperty(prop);
                        obj = propInfo?.GetValue(obj, null);
                    }
                    return obj;
                }
            }

            return null;
        }
        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class KeyGestureToKeyConverter
    {
        /// <summary>
        /// Each OEM key maps to one fixed punctuation character, and keypad and top-row digits
        /// collapse to the same text, so "7" does not tell which of the two keys was pressed.
        /// </summary>
        public static string KeyGestureToKey(ModifierKeys modifierKeys, Key keyCode)
        {
            var key = "";


            switch (keyCode)
            {
                case Key.Oem4:
                    key = "[";
                    break;
                case Key.OemComma:             // ,
                    key = ",";
                    break;
                case Key.OemPeriod:            // .
                    key = ".";
                    break;
                case Key.Oem2:
                    key = "/";
                    break;
                case Key.OemSemicolon:
                    key = ";";
                    break;
                case Key.OemQuotes:
                    key = "'";
                    break;
                case Key.Oem6:
                    key = "]";
                    break;
                case Key.Oem5:
                    key = "\\";
                    break;
                case Key.OemPlus:
                    key = "=";
                    break;
                case Key.OemMinus:
                    key = "-";
                    break;
                case Key.NumPad0:
                case Key.D0:
                    key = "0";
                    break;
                case Key.NumPad9:
                case Key.D9:
                    key = "9";
                    break;
                case Key.NumPad8:
                case Key.D8:
                    key = "8";
                    break;
                case Key.NumPad7:
                case Key.D7:
                    key = "7";
                    break;
                case Key.NumPad6:
                case Key.D6:
                    key = "6";
                    break;
                case Key.NumPad5:
                case Key.D5:
                    key = "5";
                    break;
                case Key.NumPad4:
                case Key.D4:
                    key = "4";
                    break;
                case Key.NumPad3:
                case Key.D3:
                    key = "3";
                    break;
                case Key.NumPad2:
                case Key.D2:
                    key = "2";
                    break;
                case Key.NumPad1:
                case Key.D1:
                    key = "1";
                    break;

                case Key.Oem3:
                    key = "`";
                    break;
                // Keypad operators share text with main keys where they look alike: Divide gives
                // "/" like Oem2 and Subtract gives "-" like OemMinus, but Add gives "+" while
                // OemPlus gives "=".
                case Key.Divide:             //Keypad Divide
                    key = "/";
                    break;
                case Key.Multiply:             //*
                    key = "*";
                    break;
                case Key.Subtract:             //-
                    key = "-";
                    break;
                case Key.Add:           //Add
                    key = "+";
                    break;
                case Key.C:
                    key = "C";
                    break;
                case Key.A:
                    key = "A";
                    break;
                case Key.X:
                    key = "X";
                    break;
                case Key.Z:
                    key = "Z";
                    break;
                case Key.V:
                    key = "V";
                    break;
                // Any other key uses its enum name, for example Key.F5 gives "F5" and Key.B gives
                // "B".
                default:
                    key = keyCode.ToString();
                    break;
            }
            return key;

        }
    }
}
