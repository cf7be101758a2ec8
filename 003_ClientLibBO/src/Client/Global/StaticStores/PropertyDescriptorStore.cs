using System.Collections.Concurrent;
using System.ComponentModel;

namespace Client.Global.StaticStores;

/// <summary>
/// The property descriptors of each type, read once and then served from memory.
/// </summary>
public static class PropertyDescriptorStore
{
    private static readonly ConcurrentDictionary<Type, PropertyDescriptorCollection> store = new();

    public static PropertyDescriptorCollection GetPropertyDescriptorCollection(Type type) => store.GetOrAdd(type, TypeDescriptor.GetProperties);

    public static PropertyDescriptorCollection GetPropertyDescriptorCollection(object obj) => GetPropertyDescriptorCollection(obj.GetType());
}
