using System;
using System.Globalization;
using System.Windows.Data;

namespace Client.UI.Data
{
    /// <summary>
    /// Builds the CommandInfo a view passes to a view model command: the converter parameter is
    /// the command name and the bound values, in order, are its Args.
    /// </summary>
    public class CommandInfoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter the first bound value names the command (e.g. a click command
            // chosen in the settings) and the others are its Args.
            if (parameter == null)
                return new CommandInfo { Command = values[0] as string, Args = values[1..] };
            // The values array is copied, because the binding engine may reuse it.
            return new CommandInfo { Command = parameter as string, Args = (object[])values.Clone() };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
