/*
 * Extension helpers: ForEach runs an action on each item in order, AddRange adds items one at a
 * time through Add, so an ObservableCollection raises one event per item, and
 * ToObservableCollection copies a sequence into a new ObservableCollection.
 */
using System.Collections.ObjectModel;

namespace Client.UI
{
    /// <summary>
    /// Collection helpers the UI calls on plain sequences and collections.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
