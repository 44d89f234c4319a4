/*
 * Backs the facet memory cache with a single pool of int arrays. Callers put arrays back through
 * the add methods and later ask for an array of at least a given length. The out flag from the
 * pool tells them whether that array came from the pool or was newly allocated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Morph.CSContracts.Facets;

public class DefaultMemoryCache : IFacetMemoryCache
{
    BasicBufferPool<int> intBufferPool = new();

    public DefaultMemoryCache() { }

    public void BatchAddToPool(List<int[]> arrays)
    {
        intBufferPool.AddRange(arrays);
    }

    public void AddToPool(int[] array)
    { 
        intBufferPool.Add(array);
    }

    public int[] GetOrAllocIntArray(int minLen, out bool rented)
    {
        var w = Stopwatch.StartNew();
        return intBufferPool.GetOrAlloc(minLen, out rented);
    }

    public void Clear(int retainCnt = 0)
    {
        intBufferPool.Trim(8, true);
    }

    public void PrintStats()
    {
    }

}
