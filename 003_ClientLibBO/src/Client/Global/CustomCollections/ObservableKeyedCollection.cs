using System.Collections.ObjectModel;

namespace Client.Global.CustomCollections;

/// <summary>
/// An observable collection that can also be reached by a key taken from each item when it is
/// added. Keys must be unique; an item whose key changes after it was added stays under its old
/// key.
/// </summary>
public class ObservableKeyedCollection<TKey, TItem> : ObservableCollection<TItem>
{
    private readonly Func<TItem, TKey> keySelector;
    private readonly Dictionary<TKey, TItem> items = new();

    public ObservableKeyedCollection(Func<TItem, TKey> keySelector)
    {
        this.keySelector = keySelector;
    }

    public TItem this[TKey key] => items[key];

    public bool Contains(TKey key) => items.ContainsKey(key);

    public bool TryGetValue(TKey key, out TItem item) => items.TryGetValue(key, out item);

    public bool Remove(TKey key) => items.TryGetValue(key, out TItem item) && Remove(item);

    public void AddRange(IEnumerable<TItem> newItems)
    {
        foreach (TItem item in newItems.ToList())
            Add(item);
    }

    /// <summary>
    /// Orders the items by the given key, keeping the order of equal keys, by moving them in place.
    /// </summary>
    public void Sort<TSortKey>(Func<TItem, TSortKey> sortKeySelector)
    {
        List<TItem> sorted = this.OrderBy(sortKeySelector).ToList();
        for (int i = 0; i < sorted.Count; i++)
            Move(IndexOf(sorted[i]), i);
    }

    public void ForEach(Action<TItem> action)
    {
        foreach (TItem item in this.ToList())
            action(item);
    }

    protected override void InsertItem(int index, TItem item)
    {
        items.Add(keySelector(item), item);
        base.InsertItem(index, item);
    }

    protected override void SetItem(int index, TItem item)
    {
        items.Remove(keySelector(this[index]));
        items.Add(keySelector(item), item);
        base.SetItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        items.Remove(keySelector(this[index]));
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        items.Clear();
        base.ClearItems();
    }
}
