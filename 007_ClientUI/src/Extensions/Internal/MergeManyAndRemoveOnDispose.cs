/*
 * Flattens a stream of change sets of source items into one stream of change sets taken from the
 * cache that each item maps to. When a source item is removed, it also emits removals for that
 * cache's current contents. Run subscribes to each item's cache through SubscribeMany and forwards
 * that cache's change sets. The subscription to the change sets passed through SubscribeMany then
 * walks their Remove changes and builds the matching Remove change sets.
 */
using DynamicData;
using DynamicData.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;

namespace Client.UI.Extensions.Internal
{
    internal class MergeManyAndRemoveOnDispose<TObject, TKey, TDestination, TDestinationKey>
    {
        private readonly IObservable<IChangeSet<TObject, TKey>> _source;
        private readonly Func<TObject, TKey, IObservableCache<TDestination, TDestinationKey>> _observableSelector;

        public MergeManyAndRemoveOnDispose(IObservable<IChangeSet<TObject, TKey>> source, Func<TObject, TKey, IObservableCache<TDestination, TDestinationKey>> observableSelector)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _observableSelector = observableSelector ?? throw new ArgumentNullException(nameof(observableSelector));
        }

        public MergeManyAndRemoveOnDispose(IObservable<IChangeSet<TObject, TKey>> source, Func<TObject, IObservableCache<TDestination, TDestinationKey>> observableSelector)
        {
            if (observableSelector == null)
                throw new ArgumentNullException(nameof(observableSelector));

            _source = source ?? throw new ArgumentNullException(nameof(source));
            // Adapts a key-less selector to the two-argument form, so Run handles both
            // constructors alike.
            _observableSelector = (t, key) => observableSelector(t);
        }

        public IObservable<IChangeSet<TDestination, TDestinationKey>> Run()
        {
            return Observable.Create<IChangeSet<TDestination, TDestinationKey>>(observer =>
            {
                // SubscribeMany keeps one inner subscription per source key and disposes it when
                // that key is removed or the whole subscription is disposed. Inner errors and
                // completions are dropped, so one failing cache does not end the merged stream.
                var merger = _source.SubscribeMany((t, key) => _observableSelector(t, key).Connect()
                                     .Subscribe(x => observer.OnNext(x),
                                                ex => { },
                                                () => { })).Subscribe(t =>
                                                    {
                                                        foreach (var removedItem in t.Where(c => c.Reason == ChangeReason.Remove))
                                                        {
                                                            // The selector is called again for the removed item,
                                                            // so the removals describe whatever cache it returns
                                                            // now, read through KeyValues at this moment. An
                                                            // empty cache yields an empty change set.
                                                            var observableCache = _observableSelector(removedItem.Current, removedItem.Key);
                                                            var changes = observableCache.KeyValues.Select(x => new Change<TDestination, TDestinationKey>(ChangeReason.Remove, x.Key, x.Value, x.Value));
                                                            observer.OnNext(new ChangeSet<TDestination, TDestinationKey>(changes));
                                                        }
                                                    },
                                                    ex => observer.OnError(ex));
                return merger;
            });
        }
    }
}
