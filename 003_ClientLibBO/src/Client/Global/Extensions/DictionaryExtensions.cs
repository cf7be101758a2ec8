/*
 * Thin IDictionary helpers; AddOrUpdate sets through the indexer, so an existing key is
 * overwritten instead of throwing as Add would.
 */
namespace Client.Global.Extensions;

public static class DictionaryExtensions
{
    public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;

    /// <summary>
    /// Returns false, without throwing, when the key was absent.
    /// </summary>
    public static bool RemoveIfExist<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.Remove(key);

    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
    {
        return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
    }
}
