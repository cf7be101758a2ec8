/*
 * Supplies the destination list for one account: Convert reads the ID field from an ExpandoObject
 * account row and, when the converter parameter is a DestinationType, asks StaticData for that
 * account's destinations, passing an empty string as the third argument.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data
{
    public class AcountBasedDestinationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ExpandoObject expando)
            {
                var acctId = expando.GetValue<string>("ID");
                if (acctId != null && parameter is DestinationType type)
                    return StaticData.Instance.GetAccountBasedDestinations((string)acctId, type, "");
            }
            // Any other input, such as a missing ID or a parameter of another type, yields an
            // empty list rather than null.
            return new List<ExpandoObject>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
