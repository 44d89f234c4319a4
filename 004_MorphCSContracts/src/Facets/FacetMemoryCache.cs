using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Morph.CSContracts.Facets;

public interface IFacetMemoryCache
{
    /// <summary>
    /// Clears *all* cached facet data.
    /// </summary>
    /// <param name="retainCnt">The number of entries in the memory
    /// cache to keep (most recent ones).</param>
    public void Clear(int retainCnt = 0);

    public int[] GetOrAllocIntArray(int minLen, out bool rented);

    public void BatchAddToPool(List<int[]> arrays);

    public void AddToPool(int[] array);
}

/// <summary>
/// Pool that never keeps arrays: every request allocates a new zeroed array and every add is
/// ignored.
/// </summary>
public class NoMemoryCache : IFacetMemoryCache
{
    public static NoMemoryCache Instance = new();

    public void Clear(int retainCnt = 0)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public int[] GetOrAllocIntArray(int minLen, out bool rented)
    {
        // Callers can use rented to tell whether the array came from a pool; here it is always
        // false.
        rented = false;
        return new int[minLen];
    }

    public void BatchAddToPool(List<int[]> arrays)
    {
    }

    public void AddToPool(int[] array)
    {
    }
}
