// Stand-in for the SerializableDictionary<TKey, TValue> helper the project imported from an asset: a dictionary the
// engine serializer can store, as the parallel lists `keys` / `values` (kept in sync with the lookup).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    public List<TKey> keys = new List<TKey>();
    public List<TValue> values = new List<TValue>();

    [NonSerialized] private Dictionary<TKey, int> _index;
    [NonSerialized] private List<TKey> _indexedKeys;
    [NonSerialized] private int _indexedCount = -1;

    /// <summary>Key -> position in the lists, rebuilt when the lists were replaced or resized from outside
    /// (e.g. by the serializer writing new lists).</summary>
    private Dictionary<TKey, int> Index
    {
        get
        {
            if (keys == null) keys = new List<TKey>();
            if (values == null) values = new List<TValue>();
            if (_index == null || !ReferenceEquals(_indexedKeys, keys) || _indexedCount != keys.Count)
            {
                while (values.Count < keys.Count) values.Add(default(TValue));
                if (values.Count > keys.Count) values.RemoveRange(keys.Count, values.Count - keys.Count);
                _index = new Dictionary<TKey, int>();
                for (int i = 0; i < keys.Count; i++)
                {
                    if (keys[i] != null) _index[keys[i]] = i; // a duplicate key: the last one wins
                }
                _indexedKeys = keys;
                _indexedCount = keys.Count;
            }
            return _index;
        }
    }

    public void OnBeforeSerialize() { }

    public void OnAfterDeserialize()
    {
        _index = null;
    }

    public TValue this[TKey key]
    {
        get
        {
            int i;
            if (!Index.TryGetValue(key, out i)) throw new KeyNotFoundException("The given key '" + key + "' was not present in the dictionary.");
            return values[i];
        }
        set
        {
            int i;
            if (Index.TryGetValue(key, out i)) values[i] = value;
            else Add(key, value);
        }
    }

    public int Count { get { return Index.Count; } }

    public bool IsReadOnly { get { return false; } }

    public ICollection<TKey> Keys
    {
        get
        {
            var result = new List<TKey>();
            foreach (var pair in this) result.Add(pair.Key);
            return result;
        }
    }

    public ICollection<TValue> Values
    {
        get
        {
            var result = new List<TValue>();
            foreach (var pair in this) result.Add(pair.Value);
            return result;
        }
    }

    public void Add(TKey key, TValue value)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (Index.ContainsKey(key)) throw new ArgumentException("An item with the same key has already been added. Key: " + key);
        keys.Add(key);
        values.Add(value);
        _index[key] = keys.Count - 1;
        _indexedCount = keys.Count;
    }

    public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

    public bool ContainsKey(TKey key) { return key != null && Index.ContainsKey(key); }

    public bool TryGetValue(TKey key, out TValue value)
    {
        int i;
        if (key != null && Index.TryGetValue(key, out i))
        {
            value = values[i];
            return true;
        }
        value = default(TValue);
        return false;
    }

    public bool Remove(TKey key)
    {
        int i;
        if (key == null || !Index.TryGetValue(key, out i)) return false;
        keys.RemoveAt(i);
        values.RemoveAt(i);
        _index = null;
        return true;
    }

    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        TValue value;
        if (TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value)) return Remove(item.Key);
        return false;
    }

    public void Clear()
    {
        keys.Clear();
        values.Clear();
        _index = null;
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        TValue value;
        return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        foreach (var pair in this) array[arrayIndex++] = pair;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        var index = Index;
        for (int i = 0; i < keys.Count; i++)
        {
            int at;
            if (keys[i] != null && index.TryGetValue(keys[i], out at) && at == i)
            {
                yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
