/*
 * Extension methods that make IDictionary reads and writes tolerate missing keys: each checks
 * ContainsKey first, then overwrites or adds, removes only when present, or falls back to a
 * default.
 */
using System.Collections.Generic;

namespace Shared.WPF.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }

        public static void RemoveIfExist<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary.ContainsKey(key))
                dictionary.Remove(key);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            // A missing key returns defaultValue, which is default(TValue) unless the caller
            // passes one.
            return dictionary.ContainsKey(key) ? dictionary[key] : defaultValue;
        }
    }
}
