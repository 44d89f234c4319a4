/*
 * Maps each key to a bag of values, allowing duplicate values under one key. Add creates the bag
 * on first use. Removal never edits a bag in place: it builds a new bag without the matching
 * values and swaps it in only if the key still holds the bag that was read, retrying on a lost
 * race. GetValues hands back a copied list, so later changes don't show in it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Util;

public class ConcurrentMultiValueDictionary<TKey, TValue>
{
    private readonly IEqualityComparer<TValue> valueComparer;

    private readonly ConcurrentDictionary<TKey, ConcurrentBag<TValue>> dictionary;

    /// <summary>
    /// Null comparers fall back to the default equality of each type.
    /// </summary>
    public ConcurrentMultiValueDictionary(IEqualityComparer<TKey> comparer = null, IEqualityComparer<TValue> valueComparer = null)
    {
        this.valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;

        this.dictionary = new ConcurrentDictionary<TKey, ConcurrentBag<TValue>>(comparer ?? EqualityComparer<TKey>.Default);
    }

    public void Add(TKey key, TValue value)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        this.dictionary.GetOrAdd(key, (TKey a) => new ConcurrentBag<TValue>()).Add(value);
    }

    /// <summary>
    /// Removes every value equal to the given one, not just one copy: e.g. removing 1 from {1,1,2}
    /// leaves {2}. Returns false when the key or the value is absent, and throws
    /// InvalidOperationException after 10 failed swaps.
    /// </summary>
    public bool TryRemove(TKey key, TValue value)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        int attempts = 0;
        bool itemRemoved = false;
        while (attempts++ < 10)
        {
            if (!this.dictionary.TryGetValue(key, out var values))
            {
                return false;
            }

            var array = values.ToArray();
            var newList = new List<TValue>(array.Length);

            foreach (var item in array)
            {
                if (valueComparer.Equals(item, value))
                {
                    itemRemoved = true;
                }
                else
                {
                    newList.Add(item);
                }
            }

            if (!itemRemoved)
            {
                return false;
            }

            // Handle removal
            if (newList.Count == 0)
            {
                // When no values remain, the key is removed only if it still maps to the same bag;
                // if it doesn't, the loop tries again.
                if (dictionary.TryRemove(new KeyValuePair<TKey, ConcurrentBag<TValue>>(key, values)))
                {
                    return true;
                }
            }
            else
            {
                var newValuesBag = new ConcurrentBag<TValue>(newList);
                if (dictionary.TryUpdate(key, newValuesBag, values))
                {
                    return true;
                }

                // If update failed, retry
                continue;
            }
        }

        throw new InvalidOperationException("Failed to remove the item after multiple attempts.");
    }

    public bool TryRemoveKey(TKey key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        return this.dictionary.TryRemove(key, out _);
    }

    public void Clear() => this.dictionary.Clear();

    public IEnumerable<TValue> GetValues(TKey key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (!this.dictionary.TryGetValue(key, out var values))
        {
            return Enumerable.Empty<TValue>();
        }

        return values.ToList();
    }
}
