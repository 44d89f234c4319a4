/*
 * Implements Google's IDataStore entirely in memory, on a dictionary from string keys to JSON
 * text. Each entry's key is the caller's key prefixed with the full name of the stored type, and
 * each value is serialized with NewtonsoftJsonSerializer. The store is loaded from a
 * KeyValuePairCollection and can be exported back to one, which is how the owning connector
 * persists it and how Clone makes an independent copy. Every Task-returning method does its work
 * synchronously and returns an already-completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Json;
using Google.Apis.Util.Store;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// See: http://stackoverflow.com/questions/27899562/getting-system-exception-needs-to-be-wrapped-using-system-runtime-remoting-exce
    /// </summary>
    public class GoogleConnectorDataStore : IDataStore
    {

        #region ctor

        public GoogleConnectorDataStore(KeyValuePairCollection storedData)
        {
            if (storedData == null)
            {
                throw new ArgumentNullException(nameof(storedData));
            }
            else
            {
                // ToDictionary throws if the collection holds the same key twice, so a persisted
                // collection must have unique keys.
                this.Dictionary = storedData.ToDictionary(p => p.Key, p => p.Value);
            }
        }

        #endregion

        #region ToKeyValuePairCollection()

        public KeyValuePairCollection ToKeyValuePairCollection()
        {
            // Builds new pairs for every entry, so callers can change the returned values without
            // touching this store's dictionary.
            return new KeyValuePairCollection(this.Dictionary.Select(p => new KeyValuePair(p.Key, p.Value)));
        }

        #endregion

        #region Clone()

        public GoogleConnectorDataStore Clone()
        {
            // Round-trips through the exported collection, so the copy gets its own dictionary and
            // changes to one store never show in the other.
            return new GoogleConnectorDataStore(this.ToKeyValuePairCollection());
        }

        #endregion

        #region IDataStore
        private Dictionary<string, string> Dictionary;

        /// <summary>
        /// Shared by every Task-returning member that has no result; a Task&lt;int&gt; can be
        /// returned wherever a plain Task is expected.
        /// </summary>
        private static readonly Task s_completedTask = Task.FromResult(0);
        public bool HasEntries
        {
            get
            {
                return this.Dictionary.Count > 0;
            }
        }

        public bool Contains<T>(string key)
        {

            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }

            // The type is part of the key, so the same key stored under two different T values
            // gives two separate entries.
            string storedKey = GenerateStoredKey(key, typeof(T));
            var value = Dictionary.ContainsKey(storedKey);

            return value;
        }

        public Task StoreAsync<T>(string key, T value)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }
            string storedKey = GenerateStoredKey(key, typeof(T));
            string serialized = NewtonsoftJsonSerializer.Instance.Serialize(value);

            // The indexer overwrites any existing entry, so storing twice under the same key and
            // type keeps only the latest value.
            this.Dictionary[storedKey] = serialized;
            return s_completedTask;
        }

        public Task DeleteAsync<T>(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }

            string storedKey = GenerateStoredKey(key, typeof(T));
            if (Dictionary.ContainsKey(storedKey))
            {
                Dictionary.Remove(storedKey);
            }
            return s_completedTask;
        }

        public void Delete<T>(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }

            string storedKey = GenerateStoredKey(key, typeof(T));
            if (Dictionary.ContainsKey(storedKey))
            {
                Dictionary.Remove(storedKey);
            }
        }

        public Task<T> GetAsync<T>(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }

            // A missing or empty key throws at once rather than faulting the task, while a
            // deserialization failure comes back as a faulted task.
            var taskCompletionSource = new TaskCompletionSource<T>();
            string storedKey = GenerateStoredKey(key, typeof(T));
            if (Dictionary.ContainsKey(storedKey))
            {
                try
                {
                    taskCompletionSource.SetResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(Dictionary[storedKey]));
                }
                catch (Exception ex)
                {
                    taskCompletionSource.SetException(ex);
                }
            }
            else
            {
                // An absent entry is not an error: the caller gets default(T), which is null for
                // reference types such as TokenResponse.
                taskCompletionSource.SetResult(default(T));
            }
            return taskCompletionSource.Task;
        }

        public Task ClearAsync()
        {
            Dictionary.Clear();
            return s_completedTask;
        }

        public static string GenerateStoredKey(string key, Type t)
        {
            // For example, key "user" with type TokenResponse gives
            // "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user".
            return string.Format("{0}-{1}", t.FullName, key);
        }

        #endregion
    }
}
