using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Talratix;

namespace System.Collections.ObjectModel;

/// <summary>
/// Custom implementation of dictionary where the keys are automatically managed as a list, and provides access as a list
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
// Implements Dictionary and List
internal class DictionaryList<TKey, TValue> : IDictionary<TKey, TValue>, IList<TValue>
{
    /// <summary>
    /// The base delegate use for ID generation of auto-manage array lists
    /// </summary>
    /// <param name="item">The item passed from an InsertAt position</param>
    /// <returns>The unique key itself</returns>
    public delegate TKey GenerateDefaultKeyDelegate(TValue item);

    private PhantomList asList;
    private PhantomDictionary asDictionary;

    private GenerateDefaultKeyDelegate defaultKeyDelegate;

    public PhantomList AsList
    {
        get
        {
            return asList;
        }
    }

    public PhantomDictionary AsDictionary
    {
        get
        {
            return asDictionary;
        }
    }

    // We store the dictionary and the list separately.
    private ObservableDictionary<TKey, TValue> internalDictionary = new ObservableDictionary<TKey, TValue>();
    private ObservableCollection<TKey> internalList = new ObservableCollection<TKey>();

    /// <summary>
    /// Constructs a new dictionary list with an optional auto key method.
    /// </summary>
    /// <param name="defaultKey">Generates the key for an item passed with an <i>Add</i> or <i>InsertAt</i> operation. Int keys are not supported.</param>
    public DictionaryList(GenerateDefaultKeyDelegate defaultKey)
    {
        // Int keys are rejected because this[int] is positional access, and an int TKey would give
        // this[TKey] the same signature.
        if (typeof(TKey) == typeof(int))
        {
            throw new NotSupportedException("Type int is not supported as a key type as it conflicts with list indexing");
        }

        internalDictionary.CollectionChanged += InternalDictionary_CollectionChanged;
        internalDictionary.PropertyChanged += InternalDictionary_PropertyChanged;
        internalList.CollectionChanged += InternalList_CollectionChanged;

        defaultKeyDelegate = defaultKey;

        // Both views hold a back-reference and route every change through this object, which keeps
        // the dictionary and the key list in step.
        asList = new PhantomList(this);
        asDictionary = new PhantomDictionary(this);
    }

    /// <summary>
    /// Turns the key list's notices into notices that carry values, so list bindings see items
    /// rather than keys.
    /// </summary>
    private void InternalList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        NotifyCollectionChangedEventArgs args = null;

        switch (e.Action)
        {
            // When an item is added, we can use the key to find the appropriate item in the dictionary
            case NotifyCollectionChangedAction.Add:
                // The key must already be in the dictionary when the list raises Add. That is why
                // every add path writes the dictionary first and the list second.
                args = new NotifyCollectionChangedEventArgs(e.Action, internalDictionary[(TKey)e.NewItems[0]], e.NewStartingIndex);
                break;
            // When an item is moved, we can use the key to find the appropriate item in the dictionary
            case NotifyCollectionChangedAction.Move:
                args = new NotifyCollectionChangedEventArgs(e.Action, internalDictionary[(TKey)e.NewItems[0]], e.NewStartingIndex, e.OldStartingIndex);
                break;
            // When an item is removed, we can use the key to find the appropriate item in the dictionary
            case NotifyCollectionChangedAction.Remove:
                // The list must drop a key before the dictionary does, as in Remove and RemoveAt,
                // so this lookup can still find the value being removed.
                args = new NotifyCollectionChangedEventArgs(e.Action, internalDictionary[(TKey)e.OldItems[0]], e.OldStartingIndex);
                break;
            // When an item is replaced, we can use the key to find the appropriate item in the dictionary
            case NotifyCollectionChangedAction.Replace:
                args = new NotifyCollectionChangedEventArgs(e.Action, internalDictionary[(TKey)e.NewItems[0]], internalDictionary[(TKey)e.OldItems[0]], e.NewStartingIndex);
                break;
            // When the whole collection changes, we can return the same call
            case NotifyCollectionChangedAction.Reset:
                // Reset carries no items, so nothing is looked up. This matters because Clear
                // empties the dictionary before the list.
                args = e;
                break;
        }

        if (args != null)
        {
            asList.InvokeCollectionChanged(sender, args);
        }
    }

    private void InternalDictionary_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Property notices reach only the dictionary view. PhantomList does not implement
        // INotifyPropertyChanged.
        asDictionary.InvokePropertyChanged(sender, e);
    }

    private void InternalDictionary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        asDictionary.InvokeCollectionChanged(sender, e);
    }

    public TValue this[int index]
    {
        get
        {
            // Position comes from the key list, so order follows insertion or Insert and not the
            // dictionary's own enumeration.
            return internalDictionary[internalList[index]];
        }

        set
        {
            // PhantomList's setter forwards here, so positional assignment always throws through
            // either view.
            throw new NotImplementedException("the setter ['int'] is not supported. Use 'long' instead");
        }
    }

    public TValue this[TKey key]
    {
        get
        {
            return internalDictionary[key];
        }

        set
        {
            // Either replace or add the value in the dictionary using the key
            internalDictionary[key] = value;

            // This is a linear search of the key list, so setting by key is O(n).
            var index = internalList.IndexOf(key);

            // If it's a new value, add it
            if (index < 0)
            {
                internalList.Add(key);
            }
            else
            {
                // Assigning the same key back raises a Replace notice on the list, so list
                // bindings learn that the value at this position changed.
                internalList[index] = key;
            }
        }
    }

    public int Count
    {
        get
        {
            // This equals the key list's count only because every mutation updates both stores.
            return internalDictionary.Count;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return internalDictionary.IsReadOnly;
        }
    }

    public ICollection<TKey> Keys
    {
        get
        {
            return internalDictionary.Keys;
        }
    }

    public ICollection<TValue> Values
    {
        get
        {
            return internalDictionary.Values;
        }
    }

    public void Add(TValue item)
    {
        // Add can only work if we have a default key delegate assigned, as for Insert
        if (defaultKeyDelegate != null)
        {
            TKey newKey = defaultKeyDelegate(item);

            // Throw an error if the key is already used
            if (internalDictionary.ContainsKey(newKey))
            {
                throw new InvalidOperationException(string.Format("The key '{0}' already exists", newKey));
            }

            internalDictionary.Add(newKey, item);
            internalList.Add(newKey);
        }
        else
        {
            throw new InvalidOperationException("Cannot add item without a default key delegate");
        }
    }

    public void Add(KeyValuePair<TKey, TValue> item)
    {
        // A duplicate key makes the dictionary throw before the list is touched, so the two stay
        // in step.
        internalDictionary.Add(item);
        internalList.Add(item.Key);
    }

    public void Add(TKey key, TValue value)
    {
        internalDictionary.Add(key, value);
        internalList.Add(key);
    }

    public void Clear()
    {
        internalDictionary.Clear();
        internalList.Clear();
    }

    public bool Contains(TValue item)
    {
        foreach (var value in internalDictionary.Values)
        {
            if (object.Equals(value, item))
            {
                return true;
            }
        }

        return false;
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        return internalDictionary.Contains(item);
    }

    public bool ContainsKey(TKey key)
    {
        return internalDictionary.ContainsKey(key);
    }

    public void CopyTo(TValue[] array, int arrayIndex)
    {
        // Values are copied in list order. The array needs room for Count items starting at
        // arrayIndex.
        foreach (var key in internalList)
        {
            array[arrayIndex++] = internalDictionary[key];
        }
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        // Pairs are copied in the dictionary's own order, not the key list's order.
        internalDictionary.CopyTo(array, arrayIndex);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        // Enumeration follows internalDictionary, not the positional order used by this[int].
        return internalDictionary.GetEnumerator();
    }

    public int IndexOf(TValue item)
    {
        // When values repeat, this returns the position of the first match in dictionary
        // enumeration order, which need not be the lowest position.
        foreach (var keyPair in internalDictionary)
        {
            if (object.Equals(keyPair.Value, item))
            {
                return internalList.IndexOf(keyPair.Key);
            }
        }

        return -1;
    }

    public void Insert(int index, TValue item)
    {
        // Insert at index can only work if we have a default key delegate assigned
        if (defaultKeyDelegate != null)
        {
            TKey newKey = defaultKeyDelegate(item);

            // Throw an error if the key is already used
            if (internalDictionary.ContainsKey(newKey))
            {
                throw new InvalidOperationException(string.Format("The key '{0}' already exists", newKey));
            }

            internalDictionary.Add(newKey, item);
            internalList.Insert(index, newKey);
        }
        else
        {
            throw new InvalidOperationException("Cannot insert item without a default key delegate");
        }
    }

    private bool TryFindKey(TValue item, out TKey key)
    {
        key = default;
        bool found = false;
        // There is no early exit, so when values repeat, the last matching pair found is the one
        // reported.
        foreach (var keyPair in internalDictionary)
        {
            if (object.Equals(keyPair.Value, item))
            {
                found = true;
                key = keyPair.Key;
            }
        }

        return found;
    }

    public bool Remove(TValue item)
    {
        if (TryFindKey(item, out TKey key))
        {
            internalList.Remove(key);
            internalDictionary.Remove(key);
            return true;
        }

        return false;
    }

    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        // The list is removed from first so the Remove notice can still look up the value, and only
        // when the dictionary holds the pair, so a pair with another value leaves both untouched.
        return internalDictionary.Contains(item) && internalList.Remove(item.Key) && internalDictionary.Remove(item);
    }

    public bool Remove(TKey key)
    {
        return internalList.Remove(key) && internalDictionary.Remove(key);
    }

    public void RemoveAt(int index)
    {
        // An index past the end is ignored. A negative index still reaches internalList[index] and
        // throws.
        if (internalList.Count <= index)
        {
            return;
        }

        var key = internalList[index];

        // The list goes before the dictionary so the list's Remove notice can read the value.
        internalList.RemoveAt(index);
        internalDictionary.Remove(key);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        return internalDictionary.TryGetValue(key, out value);
    }

    IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
    {
        foreach (var key in internalList)
        {
            yield return internalDictionary[key];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return internalDictionary.GetEnumerator();
    }

    /// <summary>
    /// Provides list access to a DictionaryList
    /// </summary>
    internal class PhantomList : IList<TValue>, INotifyCollectionChanged
    {
        private DictionaryList<TKey, TValue> super;

        public PhantomList(DictionaryList<TKey, TValue> super)
        {
            this.super = super;
        }

        public TValue this[int index]
        {
            get
            {
                return super[index];
            }

            set
            {
                super[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return super.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return super.IsReadOnly;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal void InvokeCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The view itself is passed as sender, so handlers never see the internal collections.
            CollectionChanged?.Invoke(this, e);
        }

        public void Add(TValue item)
        {
            super.Add(item);
        }

        public void Clear()
        {
            super.Clear();
        }

        public bool Contains(TValue item)
        {
            return super.Contains(item);
        }

        public void CopyTo(TValue[] array, int arrayIndex)
        {
            super.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return ((IEnumerable<TValue>)super).GetEnumerator();
        }

        public int IndexOf(TValue item)
        {
            return super.IndexOf(item);
        }

        public void Insert(int index, TValue item)
        {
            super.Insert(index, item);
        }

        public bool Remove(TValue item)
        {
            return super.Remove(item);
        }

        public void RemoveAt(int index)
        {
            super.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Provides dictionary access to a DictionaryList
    /// </summary>
    internal class PhantomDictionary : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private DictionaryList<TKey, TValue> super;

        public PhantomDictionary(DictionaryList<TKey, TValue> super)
        {
            this.super = super;
        }

        public TValue this[TKey key]
        {
            get
            {
                return super[key];
            }

            set
            {
                super[key] = value;
            }
        }

        public int Count
        {
            get
            {
                return super.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return super.IsReadOnly;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return super.Keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return super.Values;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal void InvokeCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The view itself is passed as sender, in place of the internal dictionary.
            CollectionChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void InvokePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            super.Add(item);
        }

        public void Add(TKey key, TValue value)
        {
            super.Add(key, value);
        }

        public void Clear()
        {
            super.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return super.Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return super.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            super.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return super.GetEnumerator();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return super.Remove(item);
        }

        public bool Remove(TKey key)
        {
            return super.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return super.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)super).GetEnumerator();
        }
    }
}
