using System;

namespace Morph.FSContracts
{
    /// <summary>Array helpers callers use as extension methods.</summary>
    public static class ArrayExt
    {
        /// <summary>Calls action with each index and element, in order.</summary>
        public static void IterateIndexed<T>(this T[] array, Action<int, T> action)
        {
            for (int i = 0; i < array.Length; i++)
            {
                action(i, array[i]);
            }
        }
    }
}
