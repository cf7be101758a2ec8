using System.Collections.ObjectModel;

namespace Client.Global.CustomCollections;

/// <summary>
/// A KeyedCollection whose key is taken from each item by the given function.
/// </summary>
public class ConcreteKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
{
    private readonly Func<TItem, TKey> keySelector;

    public ConcreteKeyedCollection(Func<TItem, TKey> keySelector)
    {
        this.keySelector = keySelector;
    }

    public void AddRange(IEnumerable<TItem> items)
    {
        foreach (TItem item in items)
            Add(item);
    }

    protected override TKey GetKeyForItem(TItem item) => keySelector(item);
}
