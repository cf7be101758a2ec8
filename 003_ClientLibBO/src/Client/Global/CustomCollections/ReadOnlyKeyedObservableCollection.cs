using System.Collections.Specialized;
using System.ComponentModel;

namespace Client.Global.CustomCollections;

/// <summary>
/// A read-only keyed view that passes on the change notices of the collection it wraps.
/// </summary>
public class ReadOnlyKeyedObservableCollection<TKey, TItem> : ReadOnlyKeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged
{
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    public ReadOnlyKeyedObservableCollection(ObservableKeyedCollection<TKey, TItem> source) : base(source)
    {
        source.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
        ((INotifyPropertyChanged)source).PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
    }
}
