/*
 * Mirrors an external data source as an ObservableCollection of wrapper items built by a supplied
 * factory, keeping the two aligned index by index. SetDataSource extracts an IList, subscribes to
 * its ListChanged when it is a binding list, and hands it to the data controller. It then replays
 * a Reset to build every wrapper. Each change is turned into attach, detach, update or collection
 * edits. For lists that do not raise observable notifications, Add, RemoveAt and AddNew raise the
 * matching event themselves so the mirror still follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Gantt.Native {
    internal sealed class DataSourceHandler<T> {
        public void Unsubscribe() {
            extractedList.AsEnabledBindingList().Do(x => {
                x.ListChanged -= OnListChanged;
            });
        }
        /// <summary>
        /// A property-level ItemChanged only refreshes the existing wrapper by property name.
        /// stopProcessing is consulted only for the other events, and a true result unhooks the
        /// handler.
        /// </summary>
        void OnListChanged(object sender, ListChangedEventArgs e) {
            if(e.ListChangedType == ListChangedType.ItemChanged && e.PropertyDescriptor != null) {
                update(items[e.NewIndex], e.PropertyDescriptor.Name);
                return;
            }

            if(stopProcessing()) {
                Unsubscribe();
                return;
            }

            switch(e.ListChangedType) {
                case ListChangedType.Reset:
                    foreach(var item in items)
                        detach(item);
                    // Old wrappers are detached before replacement, and a null extracted list
                    // yields an empty collection.
                    items = new ObservableCollection<T>(extractedList?.Cast<object>().Select(createItem) ?? Enumerable.Empty<T>());
                    foreach(var item in items)
                        attach(item);
                    setCollection(this.items);
                    break;
                case ListChangedType.ItemAdded:
                    var add_itemData = extractedList[e.NewIndex];
                    //ideally, we need check that extractedList[index] equals items[index].Content, but it is very heavy operation. I use a simplified check.
                    if(items.Count == 0 && !beginAddFirstItem(add_itemData))
                        break;
                    var add_item = createItem(add_itemData);
                    attach(add_item);
                    items.Insert(e.NewIndex, add_item);
                    break;
                case ListChangedType.ItemDeleted:
                    var delete_item = items[e.NewIndex];
                    detach(delete_item);
                    items.RemoveAt(e.NewIndex);
                    break;
                case ListChangedType.ItemMoved:
                    // A move to the same index is treated as a whole-item refresh, with a null
                    // property name.
                    if(e.NewIndex == e.OldIndex) {
                        update(items[e.NewIndex], null);
                        break;
                    }

                    // Shifts the items in between one step toward OldIndex, then places the moved
                    // wrapper at NewIndex. For example, OldIndex 4 and NewIndex 1 copies items 3,
                    // 2, 1 into 4, 3, 2 and puts the old item 4 at 1. Each indexer assignment
                    // raises a Replace, not a Move.
                    if(e.NewIndex < e.OldIndex) {
                        var removed = items[e.OldIndex];
                        for(int i = e.OldIndex; i > e.NewIndex; i--) {
                            items[i] = items[i - 1];
                        }
                        items[e.NewIndex] = removed;
                    } else {
                        var removed = items[e.OldIndex];
                        for(int i = e.OldIndex; i < e.NewIndex; i++) {
                            items[i] = items[i + 1];
                        }
                        items[e.NewIndex] = removed;
                    }
                    break;
                // An ItemChanged without a property descriptor rebuilds the wrapper from the
                // source element at that index.
                case ListChangedType.ItemChanged:
                    var oldItem = items[e.NewIndex];
                    detach(oldItem);
                    var newItem = createItem(extractedList[e.NewIndex]);
                    attach(newItem);
                    items[e.NewIndex] = newItem;
                    break;
            }
        }
        /// <summary>
        /// Tries, in order: a caller-supplied new item, the binding list's own AddNew, a
        /// caller-extracted value, then a new instance of the list's item type. Returns the index
        /// in extractedList, which is also the wrapper's index while the mirror is in step.
        /// </summary>
        int AddNewCore(Func<object> tryAddingNew, Func<object> extractValue, Action addingNewFailed) {
            Func<object, int> add = (item) => {
                if(extractedList == null)
                    throw new Exception("Target collection is null.");
                var newIndex = extractedList.Add(item);
                // Observable binding lists raise ItemAdded themselves; for other lists the event
                // is synthesised so the mirror gets the item.
                if(extractedList.AsObservableBindingList() == null)
                    OnListChanged(null, new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex));
                return newIndex;
            };
            var bindingList = extractedList.AsActualEnabledBindingList();
            var newItem = tryAddingNew();
            if(newItem != null) {
                return add(newItem);
            }
            if(bindingList != null && bindingList.AllowNew) {
                var newIndex = -1;
                // The regular handler is detached during AddNew, so the item is mirrored once, by
                // the explicit ItemAdded after EndNew. The temporary handler only captures the new
                // index; if no event arrives, the index stays -1 and the call throws.
                bindingList.ListChanged -= OnListChanged;
                try {
                    ListChangedEventHandler handler = (_, e) => { newIndex = e.NewIndex; };
                    bindingList.ListChanged += handler;
                    try {
                        bindingList.AddNew();
                        if(newIndex < 0)
                            throw new InvalidOperationException();
                    } finally {
                        bindingList.ListChanged -= handler;
                    }
                    (bindingList as ICancelAddNew)?.EndNew(newIndex);
                } finally {
                    bindingList.ListChanged += OnListChanged;
                }
                OnListChanged(null, new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex));
                return newIndex;
            }

            var value = extractValue();
            if(value != null)
                return add(value);

            // With no known item type, or one without a public parameterless constructor,
            // addingNewFailed runs before the exception.
            var itemType = DataSourceHandler.GetItemType(extractedList);
            if(itemType == null || itemType.GetConstructor(Type.EmptyTypes) == null) {
                addingNewFailed();
                throw new InvalidOperationException();
            }

            return add(Activator.CreateInstance(itemType));
        }
        ObservableCollection<T> items = new ObservableCollection<T>();

        readonly Func<ObservablePropertySchemeNode[]> observablePropertyScheme;
        readonly Action<IList> setDataControllerSource;
        readonly Func<object, T> createItem;
        readonly Action<T> attach;
        readonly Action<T> detach;
        readonly Action<T, string> update;
        readonly Func<bool> stopProcessing;
        readonly Func<object, bool> beginAddFirstItem;
        readonly Action<ObservableCollection<T>> setCollection;
        IList extractedList;

        public DataSourceHandler(Func<ObservablePropertySchemeNode[]> observablePropertyScheme, Action<IList> setDataControllerSource, Func<object, T> createItem, Action<T> attach, Action<T> detach, Action<T, string> update, Func<bool> stopProcessing, Func<object, bool> beginAddFirstItem, Action<ObservableCollection<T>> setCollection) {
            this.observablePropertyScheme = observablePropertyScheme;
            this.createItem = createItem;
            this.attach = attach;
            this.detach = detach;
            this.update = update;
            this.stopProcessing = stopProcessing;
            this.beginAddFirstItem = beginAddFirstItem;
            this.setDataControllerSource = setDataControllerSource;
            this.setCollection = setCollection;
        }
        public Item_Index<T> AddNew(Func<object> tryAddingNew, Func<object> extractValue, Action addingNewFailed) {
            var itemIndex = AddNewCore(tryAddingNew, extractValue, addingNewFailed);
            return Item_Index.Create(items[itemIndex], itemIndex);
        }
        public int IndexOf(T item) {
            return items.IndexOf(item);
        }
        /// <summary>
        /// Removes by the item's position in the mirror, deleting the source element at that same
        /// index.
        /// </summary>
        public int Remove(T item) {
            var index = items.IndexOf(item);
            RemoveAt(index);
            return index;
        }
        public void Add(int index, object itemContent) {
            extractedList.Insert(index, itemContent);
            if(extractedList.AsObservableBindingList() == null)
                OnListChanged(null, new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }
        public void RemoveAt(int index) {
            extractedList.RemoveAt(index);
            if(extractedList.AsObservableBindingList() == null)
                OnListChanged(null, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }
        /// <summary>
        /// Unsubscribing first keeps the previous list's events from reaching the new mirror. The
        /// closing Reset detaches the old wrappers and builds new ones.
        /// </summary>
        public void SetDataSource(object dataSource) {
            Unsubscribe();
            extractedList = ExtractList(dataSource);
            (extractedList as BindingListAdapter).Do(x => {
                x.ObservablePropertyScheme = observablePropertyScheme();
            });
            extractedList.AsEnabledBindingList().Do(x => {
                x.ListChanged += OnListChanged;
            });
            setDataControllerSource(extractedList);
            OnListChanged(null, new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Collection views are unwrapped with PropertyChanged-only item notifications; other
        /// sources use ItemPropertyNotificationMode.All.
        /// </summary>
        static IList ExtractList(object dataSource) {
            if(dataSource is ICollectionView collectionView)
                return DataBindingHelper.ExtractDataSourceFromCollectionView(collectionView, ItemPropertyNotificationMode.PropertyChanged);
            return DataBindingHelper.ExtractDataSource(dataSource, ItemPropertyNotificationMode.All, false, false, true, false);
        }
    }
}
