using System.Collections;

namespace Morph.Server.Dto.Common;

/// <summary>
/// A dictionary that reads a missing key as its default value instead of throwing. Serialized as a plain JSON
/// object; the default value itself is not serialized.
/// </summary>
public sealed class DefaultDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _items;

    public DefaultDictionary(IDictionary<TKey, TValue>? items, TValue defaultValue)
    {
        _items = items is null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(items);
        DefaultValue = defaultValue;
    }

    /// <summary>The value a missing key reads as.</summary>
    public TValue DefaultValue { get; }

    public TValue this[TKey key]
    {
        get => _items.TryGetValue(key, out var value) ? value : DefaultValue;
        set => _items[key] = value;
    }

    public ICollection<TKey> Keys => _items.Keys;
    public ICollection<TValue> Values => _items.Values;
    public int Count => _items.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value) => _items.Add(key, value);
    public bool ContainsKey(TKey key) => _items.ContainsKey(key);
    public bool Remove(TKey key) => _items.Remove(key);

    public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

    public void Add(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Add(item);
    public void Clear() => _items.Clear();
    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
    public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Remove(item);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
