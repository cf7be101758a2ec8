using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client.Global.Extensions;

public static class ObjectExtensions
{
    public static void ThrowArgIfNull(this object obj, string name)
    {
        if (obj == null)
            throw new ArgumentNullException(name);
    }

    /// <summary>
    /// A JSON token (or any object) as T; a token that does not fit T gives default.
    /// </summary>
    public static T ConvertJTokenToObject<T>(this object token)
    {
        try
        {
            return JToken.FromObject(token).ToObject<T>();
        }
        catch (Exception)
        {
            return default;
        }
    }

    public static T ConvertToObject<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

    /// <summary>
    /// Copies onto target every value of source whose name matches a settable property of target:
    /// the entries of a dictionary source, or the readable properties of any other source. A value
    /// of another type is converted where the types allow it.
    /// </summary>
    public static void UpdateWith(this object target, object source)
    {
        PropertyDescriptorCollection targetProperties = TypeDescriptor.GetProperties(target);
        IEnumerable<KeyValuePair<string, object>> values = source is IDictionary<string, object> dictionary ? dictionary
            : TypeDescriptor.GetProperties(source).Cast<PropertyDescriptor>().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(source)));
        foreach (var (name, value) in values)
        {
            PropertyDescriptor property = targetProperties.Find(name, false);
            if (property == null || property.IsReadOnly)
                continue;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null || type.IsInstanceOfType(value) ? value
                : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }
    }

    public static bool EqualsAny<T>(this T value, params T[] values) => values.Contains(value);

    /// <summary>
    /// A strike as text, e.g. 150 gives "150.00" and 2.125 gives "2.125"; without twoDecimals 150
    /// gives "150".
    /// </summary>
    public static string ToStrikePriceFormat(this decimal strikePrice, bool twoDecimals = true)
    {
        return strikePrice.ToString(twoDecimals ? "0.00##" : "0.####", CultureInfo.InvariantCulture);
    }
}
