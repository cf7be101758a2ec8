using System.Collections.ObjectModel;

namespace Client.Global.CustomCollections;

/// <summary>
/// A read-only view of an ObservableKeyedCollection, reachable by index and by key.
/// </summary>
public class ReadOnlyKeyedCollection<TKey, TItem> : ReadOnlyCollection<TItem>
{
    private readonly ObservableKeyedCollection<TKey, TItem> source;

    public ReadOnlyKeyedCollection(ObservableKeyedCollection<TKey, TItem> source) : base(source)
    {
        this.source = source;
    }

    public TItem this[TKey key] => source[key];

    public bool Contains(TKey key) => source.Contains(key);

    public bool TryGetValue(TKey key, out TItem item) => source.TryGetValue(key, out item);
}
