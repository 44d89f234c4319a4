/*
 * Null-checked helpers that read an array's first element, or report whether it has any, throwing
 * ArgumentNullException for a null array.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelpers
{
    internal static T FirstElement<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }
        if (array.Length != 0)
        {
            return array[0];
        }
        // An empty array yields default(T), such as null or 0, which callers cannot tell apart
        // from a stored default.
        return default(T);
    }

    internal static bool HasElements<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }
        return !(array.Length == 0);
    }
}
