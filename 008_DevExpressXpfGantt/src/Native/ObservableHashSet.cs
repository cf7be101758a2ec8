/*
 * A set with change notification. Items live in an ObservableCollection exposed read-only, and map
 * records the index of each item there so Contains and Remove need no scan. CollectionChanged and
 * PropertyChanged from the inner collection are raised again with the set as sender.
 */
namespace DevExpress.Xpf.Gantt.Native {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using DevExpress.Mvvm.Native;

    public sealed class ObservableHashSet<T> : ReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged {
        public event NotifyCollectionChangedEventHandler? CollectionChanged;
        new ObservableCollection<T> Items => (ObservableCollection<T>)base.Items;

        event PropertyChangedEventHandler? propertyChanged;
        event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        readonly Dictionary<T, int> map = new Dictionary<T, int>();
        public ObservableHashSet() : base(new ObservableCollection<T>()) {
            Items.CollectionChanged += (_, e) => CollectionChanged.Do(x => x(this, e));
            var iprop = (INotifyPropertyChanged)Items;
            iprop.PropertyChanged += (_, e) => propertyChanged.Do(x => x(this, e));
        }

        public bool Contains(T key) => map.ContainsKey(key);
        public bool Add(T key) {
            if (map.ContainsKey(key)) return false;
            // The new item's index is the count before it is appended.
            map.Add(key, Items.Count);
            Items.Add(key);
            return true;
        }

        public bool Remove(T key) {
            if (!map.TryGetValue(key, out var index)) return false;
            // Swap-remove: the last item moves into the slot and the removed one to the end, then
            // the end is dropped, so order is not kept and two Move events precede the Remove.
            // E.g. removing b from [a,b,c,d] gives [a,d,b,c], then [a,d,c,b], then [a,d,c].
            if (index != Items.Count - 1) {
                Items.Move(Items.Count - 1, index);
                Items.Move(index + 1, Items.Count - 1);
                map[Items[index]] = index;
            }
            map.Remove(key);
            Items.RemoveAt(Items.Count - 1);
            return true;
        }

        public void Clear() {
            map.Clear();
            Items.Clear();
        }

    }
}
