using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Morph.FSContracts
{
    /// <summary>
    /// A filtered view over a fixed array of values (the unique values of a field, as the desktop's value lists show
    /// them): as a list it holds the values the last ApplyFilter kept, in their order, or all of them after
    /// ClearFilter. The list is read-only; Length counts all the values.
    /// </summary>
    public sealed class Projection<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly T[] items;
        private int[] visible;

        public Projection(T[] items)
        {
            this.items = items ?? Array.Empty<T>();
        }

        /// <summary>
        /// The number of all the values, whatever the filter keeps.
        /// </summary>
        public int Length => items.Length;

        /// <summary>
        /// Keeps the values the predicate accepts; a cancelled filter leaves the previous one.
        /// </summary>
        public void ApplyFilter(Func<T, bool> predicate, CancellationToken token)
        {
            List<int> kept = new List<int>();
            for (int i = 0; i < items.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                if (predicate(items[i]))
                {
                    kept.Add(i);
                }
            }
            visible = kept.ToArray();
        }

        public void ClearFilter()
        {
            visible = null;
        }

        public int Count => visible?.Length ?? items.Length;

        public T this[int index]
        {
            get => items[visible == null ? index : visible[index]];
            set => throw new NotSupportedException();
        }

        public bool IsReadOnly => true;

        public int IndexOf(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < Count; i++)
            {
                if (comparer.Equals(this[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(T item) => throw new NotSupportedException();

        public void Insert(int index, T item) => throw new NotSupportedException();

        public bool Remove(T item) => throw new NotSupportedException();

        public void RemoveAt(int index) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();
    }
}
