/*
 * Builds a text fingerprint of objects by joining the ToString values of their public properties,
 * read by reflection. The collection version joins the fingerprints of its items in order. Null
 * items add nothing, and neither do items the condition rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.WPF.Extensions
{
    public static class ExtensionMethods
    {
        public static string CalculateCollectionHashCode<T>(this IEnumerable<T> collection, Func<T, bool>? condition = null)
        {
            if (collection == null)
            {
                return string.Empty;
            }

            string hash = "";
            // With no condition given, every non-null item counts.
            condition ??= x => true;
            foreach (var item in collection)
            {
                if (item != null)
                {
                    hash += item.CalculateObjectHashCode(() => condition(item));
                }
            }
            return hash;
        }
        public static string CalculateObjectHashCode<T>(this T obj, Func<bool> condition)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            if (!condition())
            {
                return string.Empty;
            }

            string Hash = "";
            // An indexer shows up as a property named Item, and reading it through GetValue
            // without index arguments throws, so it is skipped along with Error.
            foreach (var property in obj.GetType().GetProperties().Where(property => property.Name != "Item" && property.Name != "Error").ToArray())
            {
                var value = property.GetValue(obj);
                if (value is decimal t)
                {

                    // A whole decimal of 1 or more is written without its scale: 5.00 / 5 = 1, so
                    // it adds "5". For 5.50, 5.50 / 5 = 1.1, so it adds "5.50". Values below 1
                    // keep their scale, so 0.50 adds "0.50".
                    if (t >= decimal.One)
                    {
                        var tt = Math.Truncate(t);
                        var ttt = t / tt;
                        if (ttt == decimal.One)
                        {
                            Hash += Math.Truncate(t).ToString();
                            continue;
                        }
                        else
                        {
                            Hash += t.ToString();
                            continue;
                        }
                    }
                }
                // Null property values add nothing.
                if (value != null)
                {
                    Hash += value?.ToString();
                }
            }
            return Hash;
        }
    }
}
