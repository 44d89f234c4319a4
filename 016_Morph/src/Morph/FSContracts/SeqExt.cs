using System;
using System.Collections.Generic;

namespace Morph.FSContracts
{
    /// <summary>Sequence helpers callers use as extension methods.</summary>
    public static class SeqExt
    {
        /// <summary>Calls action with each index and element, in order.</summary>
        public static void IterateIndexed<T>(this T[] array, Action<int, T> action)
        {
            for (int i = 0; i < array.Length; i++)
            {
                action(i, array[i]);
            }
        }

        /// <summary>Calls action with each element, in order.</summary>
        public static void Iterate<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
