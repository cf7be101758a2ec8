/*
 * Batches changes by writing straight to the protected Items list, which raises no per-item
 * events, then sends a single Reset so bound views refresh once.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Client.UI.Data
{
    /// <summary>
    /// ObservableCollection that adds or removes a batch with one Reset notification.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveMany(IEnumerable<T> items)
        {
            // The snapshot lets this collection itself be passed without breaking enumeration;
            // Remove drops only the first equal match and skips absent items.
            foreach (var item in items.ToList())
                Items.Remove(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
