using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Client.LibBO.Transactional;
using DynamicData;

namespace Client.Providers.DataProviders
{
    public partial class OrderProvider
    {
        /// <summary>
        /// Two orders are equal when every public property holds the same value, so EditDiff
        /// replaces an order only when something in it changed.
        /// </summary>
        private readonly IEqualityComparer<Order> orderSLAComparer = new OrderComparer();

        private sealed class OrderComparer : IEqualityComparer<Order>
        {
            private static readonly PropertyInfo[] properties = typeof(Order).GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToArray();

            public bool Equals(Order x, Order y) => ReferenceEquals(x, y) || (x is not null && y is not null && properties.All(p => Equals(p.GetValue(x), p.GetValue(y))));

            public int GetHashCode(Order obj) => obj.ID?.GetHashCode() ?? 0;
        }
    }

    internal static class OrderCacheExtensions
    {
        /// <summary>
        /// Makes the cache hold exactly the given orders, keyed by ID: orders missing from the set
        /// are removed, new ones added, and ones the comparer finds changed are replaced.
        /// </summary>
        public static void EditDiff(this ChangeAwareCache<Order, string> cache, IEnumerable<Order> orders, IEqualityComparer<Order> comparer)
        {
            var keys = new HashSet<string>();
            foreach (var order in orders)
            {
                keys.Add(order.ID);
                var existing = cache.Lookup(order.ID);
                if (!existing.HasValue || !comparer.Equals(existing.Value, order))
                {
                    cache.AddOrUpdate(order, order.ID);
                }
            }
            cache.Remove(cache.Keys.Where(key => !keys.Contains(key)).ToList());
        }
    }
}
