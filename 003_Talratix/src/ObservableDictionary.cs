using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Talratix
{
    /// <summary>
    /// Dictionary that raises CollectionChanged (items as key/value pairs) and PropertyChanged.
    /// When Validate is set, a value written through the indexer is validated first: a valid
    /// value is stored as parsed, an invalid one only when AddOnValidationFail is set.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public delegate bool ValidateFn(TValue oldValue, TValue newValue, TKey key, out TValue parsedValue);

        private readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ValidateFn Validate { get; set; }
        public bool AddOnValidationFail { get; set; }

        public TValue this[TKey key]
        {
            // A missing key throws KeyNotFoundException, as the inner Dictionary does.
            get => dict[key];
            set
            {
                // For a new key, oldValue is default(TValue), and that is what Validate receives.
                bool exists = dict.TryGetValue(key, out var oldValue);
                var newValue = value;
                // On success the parsed value is stored, not the raw one.
                if (Validate != null && !Validate(oldValue, value, key, out newValue))
                {
                    if (!AddOnValidationFail)
                        return;
                    // With AddOnValidationFail set, the raw value is stored as given.
                    newValue = value;
                }
                // A new key goes through Add, so listeners get an Add event and a Count change,
                // not Replace.
                if (!exists)
                {
                    Add(key, newValue);
                    return;
                }
                // When the stored value would not change, nothing is written and no event is
                // raised.
                if (EqualityComparer<TValue>.Default.Equals(oldValue, newValue))
                    return;
                dict[key] = newValue;
                // Items are key/value pairs, the new one first and the old one second. Count is
                // unchanged, so only "Item[]" is raised.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, newValue), new KeyValuePair<TKey, TValue>(key, oldValue)));
                OnPropertyChanged("Item[]");
            }
        }

        public ICollection<TKey> Keys => dict.Keys;
        public ICollection<TValue> Values => dict.Values;
        public int Count => dict.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here before any event is raised.
            dict.Add(key, value);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value)));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged("Item[]");
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!dict.TryGetValue(key, out var value))
                return false;
            dict.Remove(key);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value)));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged("Item[]");
            return true;
        }

        /// <summary>
        /// Removes only when both the key and the value match.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            dict.Clear();
            // Reset carries no items and is raised even when the dictionary was already empty.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged("Item[]");
        }

        public bool ContainsKey(TKey key) => dict.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => dict.TryGetValue(key, out value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)dict).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)dict).CopyTo(array, arrayIndex);
        /// <summary>
        /// This enumerates the inner dictionary, so changing the dictionary during a loop throws.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => dict.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => dict.GetEnumerator();

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
