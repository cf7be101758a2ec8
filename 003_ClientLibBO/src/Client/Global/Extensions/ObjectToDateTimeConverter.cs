using System.Globalization;

namespace Client.Global.Extensions;

public static class ObjectToDateTimeConverter
{
    /// <summary>
    /// A DateTime as it is, text parsed with the invariant culture; null when neither works.
    /// </summary>
    public static DateTime? TryConvertToDateTime(object value)
    {
        if (value is DateTime dateTime)
            return dateTime;
        return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime) ? dateTime : null;
    }
}
