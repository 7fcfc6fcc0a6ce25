/*
 * Wraps a plain Dictionary and passes every read straight through. Each write path (indexer set,
 * Add, a successful Remove, Clear) first changes the inner dictionary and then raises
 * PropertyChanged with the indexer name. Handlers therefore always see the new contents, run
 * synchronously on the writer's thread, and are not told which key changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// A dictionary that raises PropertyChanged when an entry is added, replaced or removed.
    /// </summary>
    public class NotifyingDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyPropertyChanged
    {
        /// <summary>
        /// The only store behind this class. Keys, Values and enumeration expose this dictionary's
        /// own collections, which are read-only views, so every change has to go through the
        /// members that notify.
        /// </summary>
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get => items[key];
            set
            {
                // Adds the key when it is absent and overwrites it otherwise; the event fires in
                // both cases, even when the new value equals the old one.
                items[key] = value;
                OnChanged();
            }
        }

        public ICollection<TKey> Keys => items.Keys;

        public ICollection<TValue> Values => items.Values;

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key before OnChanged runs, so
            // a failed add raises nothing.
            items.Add(key, value);
            OnChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!items.Remove(key))
            {
                return false;
            }

            OnChanged();
            return true;
        }

        /// <summary>
        /// Removes only when both the key and the value match, the value by its default equality;
        /// e.g. with {1:"a"}, removing the pair (1,"b") returns false and leaves the entry in
        /// place.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            // Raises the event even when the dictionary was already empty.
            items.Clear();
            OnChanged();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item);

        public bool ContainsKey(TKey key) => items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)items).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnChanged()
        {
            // "Item[]" is the property name WPF data binding watches for indexer changes, so
            // bindings to any key refresh together.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
