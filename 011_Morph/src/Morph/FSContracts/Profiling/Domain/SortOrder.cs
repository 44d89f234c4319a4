/*
 * Represents a two-valued sort direction as a sealed class whose instances carry an integer tag: 0
 * for ascending and 1 for descending. Asc and Desc hand out two cached static instances. The
 * constructor is internal, so callers outside the assembly can obtain only those two values.
 * Equality, hashing and ordering all reduce to comparing the tags. The debugger display and
 * ToString both render through the F# core printf formatter.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Domain {
  /// <summary>
  /// The order of a value as per a sort.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public sealed class SortOrder : IEquatable<SortOrder>, IStructuralEquatable, IComparable<SortOrder>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly SortOrder AscInstance = new SortOrder(0);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly SortOrder DescInstance = new SortOrder(1);

    [DebuggerNonUserCode]
    internal SortOrder([In] int a) {
      this._tag = a;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static SortOrder Asc {
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get {
        return AscInstance;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAsc {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 0;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static SortOrder Desc {
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get {
        return DescInstance;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDesc {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 1;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag {
      [DebuggerNonUserCode]
      get {
        return this._tag;
      }
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() {
      // Backs the DebuggerDisplay attribute with the %+0.8A format, while ToString uses plain %+A.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SortOrder, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SortOrder, string>, Unit, string, string, SortOrder>("%+A")).Invoke(
                  this);
    }

    /// <summary>
    /// A null sorts before any instance; otherwise the result is the tag difference. Asc compared
    /// with Desc gives 0 - 1 = -1, so ascending sorts first, and Desc against Asc gives 1.
    /// </summary>
    public int CompareTo([In] SortOrder obj) {
      if (this == null) {
        if (obj == null) {
          return 0;
        } else {
          return -1;
        }
      } else {
        if (obj == null) {
          return 1;
        } else {
          int i = this._tag;
          int j = obj._tag;
          if (i == j) {
            return 0;
          } else {
            return i - j;
          }
        }
      }
    }

    public int CompareTo([In] object obj) {
      // An argument that is not a SortOrder makes the cast throw InvalidCastException; a null
      // argument reaches the null branch and yields 1.
      return this.CompareTo((SortOrder) obj);
    }

    /// <summary>
    /// The comparer argument is never consulted, so the result always matches CompareTo(SortOrder).
    /// </summary>
    public int CompareTo(
      [In] object obj, [In] IComparer comp) {
      SortOrder _obj = (SortOrder) obj;
      if (this == null) {
        if ((SortOrder) obj == null) {
          return 0;
        } else {
          return -1;
        }
      } else {
        if ((SortOrder) obj == null) {
          return 1;
        } else {
          int i = this._tag;
          int j = _obj._tag;
          if (i == j) {
            return 0;
          } else {
            return i - j;
          }
        }
      }
    }

    public int GetHashCode([In] IEqualityComparer comp) {
      if (this == null) {
        return 0;
      } else {
        // The hash is the tag itself (Asc hashes to 0, Desc to 1), which stays consistent with
        // Equals comparing only tags.
        return this._tag;
      }
    }

    public sealed override int GetHashCode() {
      // Routes through the comparer overload with the F# generic equality comparer, which that
      // overload ignores.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Two instances are equal exactly when their tags match; the comparer plays no part.
    /// </summary>
    public bool Equals([In] SortOrder obj, [In] IEqualityComparer comp) {
      if (this == null) {
        return obj == null;
      } else {
        if (obj == null) {
          return false;
        } else {
          int i = this._tag;
          int j = obj._tag;
          return i == j;
        }
      }
    }

    public bool Equals([In] object obj, [In] IEqualityComparer comp) {
      SortOrder _obj = this;
      // A null or non-SortOrder argument fails the as-cast and yields false before any tag
      // comparison.
      SortOrder _objAsUnion = obj as SortOrder;
      if (_objAsUnion == null) {
        return false;
      } else {
        return _obj.Equals(_objAsUnion, comp);
      }
    }

    public bool Equals([In] SortOrder obj) {
      if (this == null) {
        return obj == null;
      } else {
        if (obj == null) {
          return false;
        } else {
          int i = this._tag;
          int j = obj._tag;
          return i == j;
        }
      }
    }

    public sealed override bool Equals([In] object obj) {
      // A null or foreign-type argument returns false; otherwise the typed Equals compares tags.
      SortOrder _obj = obj as SortOrder;
      if (_obj == null) {
        return false;
      } else {
        return this.Equals(_obj);
      }
    }
  }
}
