/*
 * Provides a base for index comparers that check a cancellation token before every comparison, so
 * a long sort stops by throwing once cancellation is requested. Subclasses supply the ordering in
 * CompareImpl.
 */
using System.Collections.Generic;
using Morph.CSContracts.Facets;

namespace Morph.CSContracts.Facets;

/// <summary>
/// IComparer over indices that honours a cancellation token
/// </summary>
public abstract class CancellableComparer : IComparer<int>
{
  /// <summary>
  /// A default token is never cancelled; assign one before sorting.
  /// </summary>
  public System.Threading.CancellationToken Token = default;

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public abstract int CompareImpl(int x, int y);

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public int Compare(int x, int y)
  {
    Token.ThrowIfCancellationRequested();
    return CompareImpl(x, y);
  }
}
