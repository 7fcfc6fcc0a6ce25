/*
 * Keeps entries in a ConcurrentDictionary so several threads can read and write. After each change
 * it raises CollectionChanged carrying the affected value rather than the key: one Add per new
 * value, one Remove per dropped value, and Reset when cleared. Events use the single-item form
 * with no index and run synchronously on the writing thread after the store has already changed.
 * No PropertyChanged is raised.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// A thread-safe dictionary whose CollectionChanged carries the values: NewItems on add,
    /// OldItems on remove, and Reset on clear. An overwrite through the indexer is raised as a
    /// Remove of the old value followed by an Add of the new one.
    /// </summary>
    public class ValueNotifyingConcurrentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        /// <summary>
        /// Keys and Values of this store are copies taken at the moment of the call, so they do not
        /// follow later changes. Enumeration does not throw when other threads change the store.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TValue> items = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public TValue this[TKey key]
        {
            get => items[key];
            set
            {
                TValue old = default;
                bool replaced = false;
                // The update lambda runs only when the key is already present, and it records the
                // displaced value. E.g. setting key 3 to B while it holds A raises Remove(A) then
                // Add(B); on an absent key only Add(B) is raised.
                items.AddOrUpdate(key, value, (k, existing) =>
                {
                    old = existing;
                    replaced = true;
                    return value;
                });
                if (replaced)
                {
                    // The object cast selects the single-item constructor, so OldItems holds
                    // exactly this one value even when the value is itself a list.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (object)old));
                }

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)value));
            }
        }

        public ICollection<TKey> Keys => items.Keys;

        public ICollection<TValue> Values => items.Values;

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // A false result from TryAdd on an existing key becomes an ArgumentException, as
            // Dictionary.Add would throw, and no event is raised.
            if (!items.TryAdd(key, value))
            {
                throw new System.ArgumentException("An item with the same key has already been added.", nameof(key));
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)value));
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            // TryRemove hands back the removed value, which becomes the single OldItems entry; a
            // missing key returns false and raises nothing.
            if (!items.TryRemove(key, out TValue old))
            {
                return false;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (object)old));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            items.Clear();
            // Reset carries no items, so listeners holding values must drop them all and re-read;
            // it is raised even when nothing was stored.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item);

        public bool ContainsKey(TKey key) => items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)items).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
