/*
 * A multiset kept as a dictionary from each distinct item to its number of copies, under an
 * optional equality comparer. Add and Remove move the count up or down, Contains checks presence
 * only, and enumeration repeats each key as many times as its count, grouped by key in dictionary
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Xpf.Gantt.Native {
	// Supports duplicate items
	sealed class HashMultiset<T> : ICollection<T> {
		readonly Dictionary<T, int> data;
		/// <summary>
		/// Keeps the given dictionary itself, so changes made through either are seen by both.
		/// </summary>
		public HashMultiset(Dictionary<T, int> data) {
			this.data = data;
		}
		public HashMultiset(IEqualityComparer<T> comparer = null) {
			this.data = new Dictionary<T, int>(comparer);
		}
		public HashMultiset(IEnumerable<T> enumerable, IEqualityComparer<T> comparer = null) {
			this.data = enumerable.GroupBy(x => x, comparer).ToDictionary(x => x.Key, x => x.Count(), comparer);
		}
		/// <summary>
		/// Summed on each call, costing one pass over the distinct items.
		/// </summary>
		public int Count => data.Values.Sum();
		public bool IsReadOnly => false;
		public void Add(T item) {
			if(data.TryGetValue(item, out int count))
				data[item] = count + 1;
			else
				data.Add(item, 1);
		}
		public void Clear() => data.Clear();
		public bool Contains(T item) => data.ContainsKey(item);
		public void CopyTo(T[] array, int arrayIndex) {
			foreach(var item in this) {
				array[arrayIndex++] = item;
			}
		}
		public bool Remove(T item) {
			if(!data.TryGetValue(item, out int count))
				return false;
			// A count never stays at 0: the key is removed instead, which keeps Contains accurate.
			if(count == 1)
				data.Remove(item);
			else
				data[item] = count - 1;
			return true;
		}
		public IEnumerator<T> GetEnumerator() {
			foreach(var item in data)
				for(int i = item.Value - 1; i >= 0; --i)
					yield return item.Key;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
