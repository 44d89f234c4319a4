/*
 * Pools arrays of at least a minimum length in a list kept sorted by ascending length, with every
 * access guarded by one lock. GetOrAlloc takes the shortest pooled array that fits. Add and
 * AddRange return arrays to the pool. Trim and the 128-array cap drop arrays from either end of
 * the order.
 */
namespace Morph.CSContracts.Facets;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// lightweight pool of arrays
/// </summary>
public class BasicBufferPool<T>
{
  private List<T[]> arrs = [];
  private readonly object mutx = new();
  /// <summary>
  /// Requests and returns below this length bypass the pool entirely; it defaults to 1024.
  /// </summary>
  private readonly int minSizeLimit = 1024;

  #region CONSTRUCTORS

  public BasicBufferPool()
  { }

  public BasicBufferPool(int minSize) => minSizeLimit = minSize;

  /// <summary>
  /// Sorts the caller's list in place and adopts that same list as storage, so the ordering other
  /// methods rely on holds from the start.
  /// </summary>
  public BasicBufferPool(List<T[]> several)
  {
    several.Sort(ArrLenAscComparer<T>.Instance);
    arrs = several;
  }

  #endregion

  public int PoolSize
  {
    get
    {
      lock (mutx)
      {
        return arrs.Count;
      }
    }
  }

  /// <summary>
  /// Rented is true only when the array came from the pool, and a pooled array may be longer than
  /// requested. With pooled lengths 2048 and 4096, a request for 3000 returns the 4096 array and
  /// leaves 2048.
  /// </summary>
  public T[] GetOrAlloc(int minSize, out bool rented)
  {
    if (minSize < minSizeLimit)
    {
      rented = false;
      return new T[minSize];
    }
    else
    {
      lock (mutx)
      {
        for (var i = 0; i < arrs.Count; i++)
        {
          if (arrs[i].Length >= minSize)
          {
            var arr = arrs[i];
            arrs.RemoveAt(i);

            rented = true;
            return arr;
          }
        }

        rented = false;
        return new T[minSize];
      }
    }
  }

  public void Add(T[] array)
  {
    var sw = Stopwatch.StartNew();

    if (array == null
      || array.Length < minSizeLimit)
      return;

    const int maxArrCount = 0x80;

    lock (mutx)
    {
      // At the cap, the last and therefore longest array is dropped to make room.
      if (arrs.Count == maxArrCount)
        arrs.RemoveAt(arrs.Count - 1);

      // A negative result is the complement of the insertion point, so ~i restores it and the
      // insertion keeps the ascending order.
      var i = arrs.BinarySearch(array, ArrLenAscComparer<T>.Instance);
      if (i < 0)
        i = ~i;

      arrs.Insert(i, array);
    }
  }

  public void AddRange(List<T[]> several)
  {
    if (several == null
      || several.Count == 0)
      return;

    var sw = Stopwatch.StartNew();

    lock (mutx)
    {
      arrs.AddRange(several.Where(EligibleArrFilterPred));
      // The whole list is re-sorted because appended arrays arrive in any order.
      arrs.Sort(ArrLenAscComparer<T>.Instance);
    }

    Trim(0x80);
  }

  public void Clear()
  {
    lock (mutx)
    {
      arrs.Clear();
    }
  }

  /// <summary>
  /// Removing the smallest cuts from the front of the sorted list, otherwise from the back. For
  /// example, with 10 arrays and retainArrCnt 4, six are removed.
  /// </summary>
  public void Trim(int retainArrCnt = 4, bool removeSmallest = true)
  {
    if (retainArrCnt < 0)
      retainArrCnt = 0;

    lock (mutx)
    {
      if (arrs.Count <= retainArrCnt)
        return;

      if (removeSmallest)
      {
        arrs.RemoveRange(0, arrs.Count - retainArrCnt);
      }
      else
      {
        arrs.RemoveRange(retainArrCnt, arrs.Count - retainArrCnt);
      }
    }
  }

  #region HELPERS

  private bool EligibleArrFilterPred(T[] a)
  {
    return a != null
      && a.Length >= minSizeLimit;
  }

  #endregion

  private class ArrLenAscComparer<T1>
    : IComparer<T1[]>
  {
    public static readonly ArrLenAscComparer<T1> Instance = new();

    /// <summary>
    /// Nulls sort before every array.
    /// </summary>
    public int Compare(T1[] a, T1[] b)
    {
      if (a == null
        && b == null)
      return 0;

      if (a == null)
        return -1;

      if (b == null)
        return 1;

      return a.Length.CompareTo(b.Length);
    }
  }
}
