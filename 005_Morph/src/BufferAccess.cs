/*
 * Views a buffer value's storage as TElement elements, either as a read-only span of a given
 * length or as a reference at an element offset; no bounds are checked.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal sealed class BufferAccess
{
    internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length) =>
        MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef(in buffer)), length);

    internal static ref TElement GetRefAt<TBuffer, TElement>(ref TBuffer buffer, int offset) =>
        ref Unsafe.Add(ref Unsafe.As<TBuffer, TElement>(ref buffer), offset);
}
