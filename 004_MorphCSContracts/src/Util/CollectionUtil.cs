using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Checks and helpers over collections.
    /// </summary>
    public static class CollectionUtil
    {
        /// <summary>
        /// True for null or for a collection with no item.
        /// </summary>
        public static bool IsListNullOrEmpty(this IEnumerable list)
        {
            if (list == null)
            {
                return true;
            }

            if (list is ICollection collection)
            {
                return collection.Count == 0;
            }

            IEnumerator enumerator = list.GetEnumerator();
            try
            {
                return !enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        public static bool IsEnumerableNullOrEmpty(this IEnumerable enumerable)
        {
            return IsListNullOrEmpty(enumerable);
        }

        public static bool IsListNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return IsListNullOrEmpty((IEnumerable)list);
        }

        /// <summary>
        /// The name the desktop calls IsListNullOrEmpty by (a conversion report, a list of names).
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return IsListNullOrEmpty((IEnumerable)list);
        }

        public static bool IsEnumerableNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return IsListNullOrEmpty((IEnumerable)enumerable);
        }

        public static bool IsGenericListNullOrEmpty<T>(IList<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsDictionaryNullOrEmpty(IDictionary dictionary)
        {
            return dictionary == null || dictionary.Count == 0;
        }

        /// <summary>
        /// True when both hold the same distinct items, in any order (two nulls are equal; null and empty are
        /// equal).
        /// </summary>
        public static bool AreSetsEqual<T>(IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            HashSet<T> a = new HashSet<T>(first ?? Enumerable.Empty<T>(), comparer ?? EqualityComparer<T>.Default);
            return a.SetEquals(second ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// The numbers from start to end (inclusive) in steps of step (1 when not given): IntList(0, 55, 5) gives 0, 5, ..., 55.
        /// </summary>
        public static List<int> IntList(int start, int end, int step = 1)
        {
            if (step <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(step), step, "The step must be positive.");
            }

            List<int> result = new List<int>();
            for (int i = start; i <= end; i += step)
            {
                result.Add(i);
            }
            return result;
        }

        /// <summary>
        /// True when the numbers, sorted, follow each other without a gap (an empty set is not adjacent).
        /// </summary>
        public static bool IsSortedSetAdjacent(IEnumerable<int> numbers)
        {
            List<int> sorted = (numbers ?? Enumerable.Empty<int>()).Distinct().OrderBy(n => n).ToList();
            if (sorted.Count == 0)
            {
                return false;
            }
            return sorted[sorted.Count - 1] - sorted[0] == sorted.Count - 1;
        }

        /// <summary>
        /// The items in consecutive lists of at most size items, in order.
        /// </summary>
        public static IEnumerable<List<T>> Batch<T>(IEnumerable<T> items, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), size, "The batch size must be positive.");
            }

            List<T> batch = new List<T>(size);
            foreach (T item in items)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }

            if (batch.Count > 0)
            {
                yield return batch;
            }
        }
    }
}
