using DynamicData;
using System;
using Client.UI.Extensions.Internal;

namespace Client.UI.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Merges change sets from source and the items within by and item in source when it is removed.  
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TDestination">The type of the destination.</typeparam>
        /// <typeparam name="TDestinationKey">The type of the destination key.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="observableSelector">Observable selector.</param>
        /// <returns>An observable which emits a change set</returns>
        /// <exception cref="ArgumentNullException">source or observableSelector</exception>
        public static IObservable<IChangeSet<TDestination, TDestinationKey>> MergeManyAndRemoveOnDispose<TObject, TKey, TDestination, TDestinationKey>(this IObservable<IChangeSet<TObject, TKey>> source, Func<TObject, IObservableCache<TDestination, TDestinationKey>> observableSelector)
        {
            // Both arguments are checked up front so a null fails on call, not on subscribe.
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (observableSelector == null) throw new ArgumentNullException(nameof(observableSelector));

            return new MergeManyAndRemoveOnDispose<TObject, TKey, TDestination, TDestinationKey>(source, observableSelector).Run();
        }
    }
}
