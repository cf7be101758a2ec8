/*
 * Turns a WPF Key into short display text for a key gesture. OEM punctuation keys and numpad
 * operators become a single symbol. A top-row digit key and its numpad twin produce the same
 * digit. Any other key falls back to the Key enum name.
 */
using System.Windows.Input;

namespace Shared.WPF.Helpers
{
    public static class KeyGestureToKeyConverter
    {
        public static string KeyGestureToKey(ModifierKeys modifierKeys, Key keyCode)
        {
            // Every branch below assigns str, so this initial empty string is never returned.
            var str = "";
            switch (keyCode)
            {
                case Key.OemOpenBrackets:
                    str = "[";
                    break;
                case Key.OemComma:
                    str = ",";
                    break;
                case Key.OemPeriod:
                    str = ".";
                    break;
                case Key.OemQuestion:
                    str = "/";
                    break;
                case Key.OemSemicolon:
                    str = ";";
                    break;
                case Key.OemQuotes:
                    str = "'";
                    break;
                // Oem6 maps to the closing bracket, pairing with OemOpenBrackets above.
                case Key.Oem6:
                    str = "]";
                    break;
                // OemPipe yields a single backslash; the C# literal escapes it.
                case Key.OemPipe:
                    str = "\\";
                    break;
                // OemPlus yields "=" and OemMinus yields "-", while the numpad Add key below
                // yields "+".
                case Key.OemPlus:
                    str = "=";
                    break;
                case Key.OemMinus:
                    str = "-";
                    break;
                // The digit row and the numpad share one case per digit, so Key.D7 and Key.NumPad7
                // both yield "7" instead of their enum names.
                case Key.D0:
                case Key.NumPad0:
                    str = "0";
                    break;
                case Key.D9:
                case Key.NumPad9:
                    str = "9";
                    break;
                case Key.D8:
                case Key.NumPad8:
                    str = "8";
                    break;
                case Key.D7:
                case Key.NumPad7:
                    str = "7";
                    break;
                case Key.D6:
                case Key.NumPad6:
                    str = "6";
                    break;
                case Key.D5:
                case Key.NumPad5:
                    str = "5";
                    break;
                case Key.D4:
                case Key.NumPad4:
                    str = "4";
                    break;
                case Key.D3:
                case Key.NumPad3:
                    str = "3";
                    break;
                case Key.D2:
                case Key.NumPad2:
                    str = "2";
                    break;
                case Key.D1:
                case Key.NumPad1:
                    str = "1";
                    break;
                case Key.OemTilde:
                    str = "`";
                    break;
                // Numpad operator keys also map to symbols, so Divide and OemQuestion both yield
                // "/", and Subtract and OemMinus both yield "-"; the returned string cannot tell
                // them apart.
                case Key.Divide:
                    str = "/";
                    break;
                case Key.Multiply:
                    str = "*";
                    break;
                case Key.Subtract:
                    str = "-";
                    break;
                case Key.Add:
                    str = "+";
                    break;
                case Key.C:
                    str = "C";
                    break;
                case Key.A:
                    str = "A";
                    break;
                case Key.X:
                    str = "X";
                    break;
                case Key.Z:
                    str = "Z";
                    break;
                case Key.V:
                    str = "V";
                    break;
                default:
                    // An unlisted key uses its enum name, for example Key.F5 gives "F5" and Key.B
                    // gives "B".
                    str = keyCode.ToString();
                    break;
            }

            return str;
        }
    }
}
