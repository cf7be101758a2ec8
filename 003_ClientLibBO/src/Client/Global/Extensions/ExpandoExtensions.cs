using System.Dynamic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client.Global.Extensions;

/// <summary>
/// Typed access to the fields of ExpandoObject messages. A stored value that is not already of the
/// asked type is converted (numbers between number types, enums from their number).
/// </summary>
public static class ExpandoExtensions
{
    public static IDictionary<string, object> AsIDictionary(this ExpandoObject expando) => expando;

    public static bool ExistsValue(this ExpandoObject expando, string key) => ((IDictionary<string, object>)expando).ContainsKey(key);

    /// <summary>
    /// Throws KeyNotFoundException when the key is absent.
    /// </summary>
    public static T GetValue<T>(this ExpandoObject expando, string key) => As<T>(((IDictionary<string, object>)expando)[key]);

    public static T GetValueOrDefault<T>(this ExpandoObject expando, string key, T defaultValue = default)
    {
        return ((IDictionary<string, object>)expando).TryGetValue(key, out object value) ? As<T>(value) : defaultValue;
    }

    public static bool TryGetValue(this ExpandoObject expando, string key, out object value) => ((IDictionary<string, object>)expando).TryGetValue(key, out value);

    public static bool TryGetValue<T>(this ExpandoObject expando, string key, out T value)
    {
        bool found = ((IDictionary<string, object>)expando).TryGetValue(key, out object stored);
        value = found ? As<T>(stored) : default;
        return found;
    }

    public static void AddOrUpdate<T>(this ExpandoObject expando, string key, T value) => ((IDictionary<string, object>)expando)[key] = value;

    public static void UpdateValue(this ExpandoObject expando, string key, object value) => expando.AddOrUpdate(key, value);

    /// <summary>
    /// Fills a new T from the fields of the same name; fields T lacks are skipped.
    /// </summary>
    public static T ToObject<T>(this ExpandoObject expando) => JObject.FromObject(expando).ToObject<T>();

    /// <summary>
    /// An ExpandoObject is returned as it is; any other object becomes a new ExpandoObject of its
    /// fields.
    /// </summary>
    public static ExpandoObject ToExpando(this object obj) => obj as ExpandoObject ?? JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.SerializeObject(obj));

    /// <summary>
    /// The message as JSON text.
    /// </summary>
    public static string EventString(this ExpandoObject expando) => JsonConvert.SerializeObject(expando);

    /// <summary>
    /// A long is a count of ticks multiplied by 100; a string has the form
    /// "yyyy-MM-dd HH:mm:ss[.fraction]"; any other type gives DateTime.MinValue.
    /// </summary>
    public static DateTime ConvertMktTimeToDateTime(this object mktTime)
    {
        if (mktTime is long lTime)
            return new DateTime(lTime / 100);
        if (mktTime is string strTime)
            return DateTime.ParseExact(strTime, "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.RoundtripKind);
        return DateTime.MinValue;
    }

    public static IEnumerable<T> ToConcrete<T>(this IEnumerable<ExpandoObject> items) => items.Select(x => x.ToObject<T>());

    private static T As<T>(object value)
    {
        if (value is T typed)
            return typed;
        if (value == null)
            return default;
        Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type.IsEnum)
            return (T)Enum.ToObject(type, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        return (T)value;
    }
}
