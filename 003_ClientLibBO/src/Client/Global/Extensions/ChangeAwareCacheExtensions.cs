using System.Dynamic;
using DynamicData;

namespace Client.Global.Extensions;

/// <summary>
/// Puts ExpandoObject messages into a cache of typed objects, keyed by the message.
/// </summary>
public static class ChangeAwareCacheExtensions
{
    public static void AddOrUpdate<TObject>(this ChangeAwareCache<TObject, string> cache, ExpandoObject data, Func<ExpandoObject, string> keySelector)
    {
        cache.AddOrUpdate(data.ToObject<TObject>(), keySelector(data));
    }

    public static void RemoveKey<TObject>(this ChangeAwareCache<TObject, string> cache, ExpandoObject data, Func<ExpandoObject, string> keySelector)
    {
        cache.Remove(keySelector(data));
    }
}
