/*
 * Wraps a header dictionary so callers can read, set and remove headers by name, while
 * GetDictionary returns a read-only view of the same instance. Nothing is copied, so changes made
 * through Set, SetItem or TryRemove appear in that view. The comparer of the passed dictionary
 * decides case sensitivity, and the builder in this folder passes a case-insensitive one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
    public class AdaptedHeaderDictionary : IAdaptedHeaderDictionary
    {
        private readonly IReadOnlyDictionary<string, StringValues> _roDictionary;
        private readonly Dictionary<string, StringValues> _dictionary;

        public AdaptedHeaderDictionary(Dictionary<string, StringValues> dictionary) 
        {
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
            // ReadOnlyDictionary keeps a reference to the dictionary rather than a snapshot, so
            // this one wrapper reflects all later edits.
            _roDictionary = new ReadOnlyDictionary<string, StringValues>(_dictionary);
        }

        public IReadOnlyDictionary<string, StringValues> GetDictionary() => _roDictionary;

        public StringValues UserAgent 
        { 
            get 
            {
                if (!_dictionary.TryGetValue("User-Agent", out StringValues strVal)) {
                    return StringValues.Empty;
                }
                return strVal;
            }
        }
        /// <summary>
        /// Returns false and leaves value at its default when the name is absent. A null name
        /// throws from the underlying Dictionary.
        /// </summary>
        public bool TryRemove(string name, out StringValues value) 
        {
            if (_dictionary.TryGetValue(name, out value)) 
            {
                _dictionary.Remove(name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the entry or overwrites it, and always returns true.
        /// </summary>
        public bool Set(string name, StringValues value) 
        {
            if (name == null) 
            {
                throw new ArgumentNullException(nameof(name));
            }

            _dictionary[name] = value;
            return true;
        }

        public bool ContainsKey(string name) 
        {
            return _dictionary.ContainsKey(name);
        }

        public bool TryGetValue(string name, out StringValues value)
        {
            return _dictionary.TryGetValue(name, out value);
        }

        public StringValues GetValueOrEmptyString(string key)
        {
            if (_dictionary == null) 
            {
                return StringValues.Empty;
            }
            if (TryGetValue(key, out var valueArray)) 
            {
                return valueArray;
            }

            return StringValues.Empty;
        }

        /// <summary>
        /// Unlike Set, a null or empty value deletes the key instead of storing it. For example,
        /// SetItem("X-A", StringValues.Empty) removes X-A.
        /// </summary>
        public void SetItem(string key, StringValues value)
        {
            if (key == null) 
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (StringValues.IsNullOrEmpty(value)) 
            {
                _dictionary?.Remove(key);
                return;
            }

            _dictionary[key] = value;
        }
    }
}
