/*
 * ObservableCollection that can mute its change events and adds bulk add and remove. DisableEvent
 * and EnableEvent must be paired: while muted no CollectionChanged is raised, and EnableEvent
 * sends one Reset so bound views reload everything.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DynamicData;

namespace Client.UI.Data
{
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void DisableEvent()
        {
            _suppressNotification = true;
        }

        public void EnableEvent()
        {
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Inserts items at the front. One item uses Insert, fewer than check go straight through
        /// AddOrInsertRange, and at or above check events are muted and one Reset follows; with the
        /// default, 500 items take the muted path and 499 do not.
        /// </summary>
        public void AddRange(IEnumerable<T> items, int check = 500)
        {
            lock (this)
            {
                var Count = items.Count();
                if (Count == 1)
                {
                    Insert(0, items.First());
                }
                else if(Count < check)
                {
                    this.AddOrInsertRange(items, 0);
                }
                else
                {
                    DisableEvent();
                    this.AddOrInsertRange(items, 0); 
                    EnableEvent();
                }
            }
        }
        /// <summary>
        /// Removes with the same thresholds as AddRange; only these two methods take the lock on
        /// this collection.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items, int check = 500)
        {
            lock(this)
            {
                var Count = items.Count();
                if(Count == 1)
                {
                    Remove(items.First());
                }
                else if(Count < check)
                {
                    this.RemoveMany(items);
                }
                else
                {
                    DisableEvent();
                    this.RemoveMany(items);
                    EnableEvent();
                }
            }
        }
    }
}
