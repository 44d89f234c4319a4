/*
 * Equality comparer for ulong keys that hashes by XOR of the two 32-bit halves, so 0x1_00000002
 * hashes to 3.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

public struct ULongComparer : IEqualityComparer<ulong>
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(ulong x, ulong y)
    {
        return x == y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetHashCode(ulong k)
    {
        return (int)(k ^ (k >> 32));
    }
}
