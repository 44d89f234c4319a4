using System.Collections;
using System.Collections.Generic;
using JobDeduplication;

namespace Morph.Scheduler
{
    public partial class ConcurrentList<T>
    {
        public void Add(T item)
        {
            lock (_lock) _storage.Add(item);
        }

        public bool Remove(T item)
        {
            lock (_lock) return _storage.Remove(item);
        }

        public void Clear()
        {
            lock (_lock) new ConcurrentListClosures.ListClearer<T>(_storage).Invoke(null);
        }

        public int Count
        {
            get { lock (_lock) return _storage.Count; }
        }

        public T this[int index]
        {
            get { lock (_lock) return new ConcurrentListClosures.ConcurrentListItemGetter<T>(this).Invoke(index); }
        }

        /// <summary>
        /// A copy of the items as they are now.
        /// </summary>
        public T[] ToArray()
        {
            lock (_lock) return _storage.ToArray();
        }

        /// <summary>
        /// Enumerates a copy, so the list may change while it is enumerated.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
