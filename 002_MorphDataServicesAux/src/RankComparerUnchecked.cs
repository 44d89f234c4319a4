/*
 * Orders int indices by the values they address in an unmanaged rank array. The ascending comparer
 * compares ranks[x] with ranks[y], and the descending one swaps the operands. The pointer is
 * stored as given, so the memory behind it must stay pinned and alive while a comparer is in use.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.DataServices.Aux;

// Ascending Rank Comparer
public sealed class AscRankComparerUnchecked : IComparer<int>
{
    private unsafe int* _ranks;
    private int _len;
    private CancellationToken _token;
    internal unsafe AscRankComparerUnchecked(int* ranks, int len) 
    { 
        _ranks = ranks; 
        _len = len;
    }
    /// <summary>
    /// Checks before any sort that no index in indexArray reaches len, so Compare can read ranks
    /// without checks for those indices.
    /// </summary>
    internal unsafe AscRankComparerUnchecked(int* ranks, int len, Span<int> indexArray, CancellationToken token) 
    { 
        _token = token;
        _ranks = ranks; 
        _len = len;
        fixed (int* idxPtr = &indexArray.GetPinnableReference())
        {
            for (int* ptr = idxPtr, end = idxPtr + indexArray.Length; ptr < end; ++ptr)
            {
                int val = *ptr;
                if (val >= len)
                    throw new IndexOutOfRangeException($"Index {val} is larger than length of rank array {len}");
            }
        }
    }

    public unsafe int Compare(int x, int y) 
    {
        // Checking the token on every comparison lets a long sort stop with
        // OperationCanceledException. With the first constructor the token is default and never
        // cancels.
        _token.ThrowIfCancellationRequested();
        return _ranks[x].CompareTo(_ranks[y]); 
    }
}

// Descending Rank Comparer
public sealed class DscRankComparerUnchecked : IComparer<int>
{
    private unsafe int* _ranks;
    private int _len;
    private CancellationToken _token;

    internal unsafe DscRankComparerUnchecked(int* ranks, int len) 
    { 
        _ranks = ranks; 
        _len = len;
    }

    internal unsafe DscRankComparerUnchecked(int* ranks, int len, Span<int> indexArray, CancellationToken token) 
    { 
        _token = token;
        _ranks = ranks; 
        _len = len;
        fixed (int* idxPtr = &indexArray.GetPinnableReference())
        {
            for (int* ptr = idxPtr, end = idxPtr + indexArray.Length; ptr < end; ++ptr)
            {
                int val = *ptr;
                if (val >= len)
                    throw new IndexOutOfRangeException($"Index {val} is larger than length of rank array {len}");
            }
        }
    }

    /// <summary>
    /// Swapping x and y reverses the ascending order.
    /// </summary>
    public unsafe int Compare(int x, int y) {return _ranks[y].CompareTo(_ranks[x]);}
   
}
