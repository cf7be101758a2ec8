/*
 * A List<T> that notifies only when TriggerCollectionChange is called, and then always with a
 * single Reset. Callers can change many items and refresh bound views once.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Client.LibBO.Transactional {
    public class L2Observable<T> : List<T>, INotifyCollectionChanged {
        private readonly NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void TriggerCollectionChange() {
            if (CollectionChanged is not null) {
                CollectionChanged.Invoke(this, e);
            }
        }
    }
}
