/*
 * Keeps a list of values under each string key, using a key comparer the caller supplies. Add,
 * Set, Delete, DeleteMany, IterateKeyPair and Items lock the inner dictionary while they run. The
 * two snapshot members build new outer lists, so callers can enumerate them while keys are added
 * or removed, though Items still hands out the stored value lists.
 */
#nullable disable
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.WebRequests
{
    public class MultiValueDictionary<TElement>
    {
        /// <summary>
        /// A key can hold an empty list, through Set or through adding an empty sequence. Such a
        /// key counts in KeysCount but yields no pairs from IterateKeyPair.
        /// </summary>
        private readonly Dictionary<string, List<TElement>> dictionary;

        public MultiValueDictionary(StringComparer stringComparer)
        {
            // The comparer decides key equality; with OrdinalIgnoreCase, for example, "Id" and
            // "ID" share one list.
            dictionary = new Dictionary<string, List<TElement>>(stringComparer);
        }

        /// <summary>
        /// Gets the collection of values given a key as the argument.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IEnumerable<TElement> this[string key]
        {
            get
            {
                // Returns the stored list itself, and a missing key throws the dictionary's
                // KeyNotFoundException.
                return dictionary[key];
            }
        }

        public int KeysCount
        {
            get
            {
                return dictionary.Count;
            }
        }

        /// <summary>
        /// Adds a new value with the given key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, TElement value)
        {
            // For value-type elements this test is never true.
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            lock (dictionary)
            {
                if (dictionary.TryGetValue(key, out List<TElement> list))
                {
                    // Values are appended in call order and duplicates are kept, so adding ("a",
                    // 1) twice gives [1, 1].
                    list.Add(value);
                    return;
                }

                dictionary.Add(key, new List<TElement> { value });
            }
        }

        /// <summary>
        /// Adds a bunch of new values to existing ones.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="values"></param>
        public void Add(string key, IEnumerable<TElement> values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            lock (dictionary)
            {
                // The null check runs before the lock, so a null sequence never changes an
                // existing key.
                if (dictionary.TryGetValue(key, out List<TElement> list))
                {
                    foreach (var value in values)
                    {
                        list.Add(value);
                    }
                    return;
                }

                // The new list copies the values, so later changes to the caller's sequence have
                // no effect here. An empty sequence still creates the key.
                dictionary.Add(key, new List<TElement>(values));
            }
        }

        /// <summary>
        /// Deletes values corresponding to the key;
        /// </summary>
        /// <param name="key"></param>
        public void Delete(string key)
        {
            lock (dictionary)
            {
                // Removing a key that is absent does nothing.
                dictionary.Remove(key);
            }
        }
        public void DeleteMany(IEnumerable<string> keys)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            lock (dictionary)
            {
                foreach (var key in keys)
                {
                    dictionary.Remove(key);
                }
            }
        }

        public void Set(string key, List<TElement> newValues)
        {
            if (newValues == null)
                throw new ArgumentNullException(nameof(newValues));

            lock (dictionary)
            {
                // Replaces the key's whole list with the caller's own list object, not a copy, so
                // later changes the caller makes to that list show up here.
                dictionary[key] = newValues;
            }
        }

        /// <summary>
        /// Gets every key paired with each of its values.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TElement>> IterateKeyPair()
        {
            lock (dictionary)
            {
                // Flattens keys in dictionary order and values in list order; for example,
                // {a:[1,2], b:[3]} gives (a,1), (a,2), (b,3).
                var list = new List<KeyValuePair<string, TElement>>();
                foreach (var item in dictionary)
                {
                    foreach (var value in item.Value)
                    {
                        list.Add(new KeyValuePair<string, TElement>(item.Key, value));
                    }
                }
                return list;
            }
        }
        public IEnumerable<KeyValuePair<string, List<TElement>>> Items
        {
            get
            {
                lock (dictionary)
                {
                    // Only the outer list is new; each pair's value is the live list stored in the
                    // dictionary.
                    var list = new List<KeyValuePair<string, List<TElement>>>();
                    foreach (var item in dictionary)
                    {
                        list.Add(item);
                    }
                    return list;
                }
            }
        }
    }
}
