/*
 * Wraps a List<T> and sends on two UniRx subjects an event for each item that enters or leaves,
 * with its index and value. Add, Remove and Clear all go through Insert or RemoveAt; the indexer
 * setter sends a remove and then an add at the same index. Each event is sent after the inner list
 * has changed, so an observer reading the list sees the new contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Seltevel
{
    public struct ListAddEvent<T>
    {
        /// <summary>
        /// The index the item now has; items at and after it have already moved up by one.
        /// </summary>
        public int Index;
        public T Value;
    }

    public struct ListRemoveEvent<T>
    {
        /// <summary>
        /// The index the item had before removal; later items have already moved down by one.
        /// </summary>
        public int Index;
        public T Value;
    }

    /// <summary>A list that tells its observers each item added (also by replacing) and removed.</summary>
    public class ReactiveList<T> : IList<T>
    {
        readonly List<T> items = new List<T>();
        readonly UniRx.Subject<ListAddEvent<T>> added = new UniRx.Subject<ListAddEvent<T>>();
        readonly UniRx.Subject<ListRemoveEvent<T>> removed = new UniRx.Subject<ListRemoveEvent<T>>();

        public IObservable<ListAddEvent<T>> ObserveAdd() => added;
        public IObservable<ListRemoveEvent<T>> ObserveRemove() => removed;

        public T this[int index]
        {
            get => items[index];
            set
            {
                var old = items[index];
                items[index] = value;
                // Remove goes before add so an index-mirroring observer drops the old value and
                // then fills the same slot: setting index 1 of [a,b,c] to x sends remove(1,b),
                // then add(1,x).
                removed.OnNext(new ListRemoveEvent<T> { Index = index, Value = old });
                added.OnNext(new ListAddEvent<T> { Index = index, Value = value });
            }
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(T item) => Insert(items.Count, item);

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            added.OnNext(new ListAddEvent<T> { Index = index, Value = item });
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed.
            var index = items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = items[index];
            items.RemoveAt(index);
            removed.OnNext(new ListRemoveEvent<T> { Index = index, Value = item });
        }

        /// <summary>
        /// Removes from the end so each event's index is still valid: [a,b,c] sends remove(2,c),
        /// remove(1,b), remove(0,a); an empty list sends nothing.
        /// </summary>
        public void Clear()
        {
            while (items.Count > 0) RemoveAt(items.Count - 1);
        }

        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
