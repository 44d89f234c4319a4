/*
 * Null-checked array helpers that return the first element or the default value and test whether
 * an array is non-empty. A null array throws ArgumentNullException.
 */
using System;

internal static class ArrayHelpers
{
    internal static T FirstOrDefaultItem<T>(T[] items)
    {
        if (items == null) throw new ArgumentNullException();
        return items.Length != 0 ? items[0] : default;
    }

    internal static bool HasItems<T>(T[] items)
    {
        if (items == null) throw new ArgumentNullException();
        return items.Length != 0;
    }
}
