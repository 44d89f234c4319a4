using System.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Profiling;

/// <summary>
/// Ordering of ProfileLine records field by field, in declaration order (value, count,
/// isSelected, totalCount), as an F# record compares. A null line sorts before any other.
/// </summary>
internal static class ProfileLineComparer
{
  internal static int Compare(ProfileLine a, ProfileLine b, Unit c) =>
    Compare(LanguagePrimitives.GenericComparer, a, b, b, c);

  /// <summary>
  /// obj is the untyped argument of IStructuralComparable.CompareTo and other the same object
  /// typed; a null other sorts this line after it.
  /// </summary>
  internal static int Compare(IComparer comp, ProfileLine a, object obj, ProfileLine other, Unit c)
  {
    if (other is null)
      return 1;
    int r = a.value.CompareTo(other.value, comp);
    if (r != 0)
      return r;
    r = a.count.CompareTo(other.count);
    if (r != 0)
      return r;
    r = a.isSelected.CompareTo(other.isSelected);
    if (r != 0)
      return r;
    return a.totalCount.CompareTo(other.totalCount);
  }
}
