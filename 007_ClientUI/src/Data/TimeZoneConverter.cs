/*
 * Shifts DateTime values between UTC and the user's chosen zone for display. Both directions read
 * the zone key from Managers.Settings.Instance.GeneralSettings.TimeZone at call time and look up
 * its TimeZoneInfo in StaticData.Instance.CmbTimeZones, so a changed setting applies on the next
 * conversion. Without a value, a setting or a listed zone, the value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data
{
    public class TimeZoneConverter : IValueConverter, IMultiValueConverter
    {

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string TimeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;

            if (value != null && !string.IsNullOrEmpty(TimeZone) && StaticData.Instance.CmbTimeZones.Contains(TimeZone))
                return TimeZoneInfo.ConvertTimeFromUtc((DateTime)value, StaticData.Instance.CmbTimeZones[TimeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc));

            return value;
        }
        public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                // values[1] becomes the parameter, which the single-value Convert does not read,
                // so only values[0] affects the result.
                return this.Convert(values[0], targetType, values[1], culture);
            }
            // A single bound value is returned unchanged.
            return values[0];
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string TimeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;

            if (value != null && !string.IsNullOrEmpty(TimeZone) && StaticData.Instance.CmbTimeZones.Contains(TimeZone))
                return TimeZoneInfo.ConvertTimeToUtc((DateTime)value, StaticData.Instance.CmbTimeZones[TimeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc));

            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
