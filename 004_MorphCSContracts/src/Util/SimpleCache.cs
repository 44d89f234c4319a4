using System;
using System.Collections.Concurrent;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// A thread-safe cache of values by text key (keys compared as given, so a caller that wants case-insensitive
    /// lookups lowercases its keys). Entries stay until removed or cleared.
    /// </summary>
    public class SimpleCache<T>
    {
        private readonly ConcurrentDictionary<string, T> entries = new ConcurrentDictionary<string, T>(StringComparer.Ordinal);

        public bool TryGetValue(string key, out T value)
        {
            if (key == null)
            {
                value = default(T);
                return false;
            }
            return entries.TryGetValue(key, out value);
        }

        public void Set(string key, T value)
        {
            if (key != null)
            {
                entries[key] = value;
            }
        }

        public bool Remove(string key)
        {
            return key != null && entries.TryRemove(key, out _);
        }

        public void Clear()
        {
            entries.Clear();
        }

        public int Count => entries.Count;
    }
}
