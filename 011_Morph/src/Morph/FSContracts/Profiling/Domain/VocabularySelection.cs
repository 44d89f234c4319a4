/*
 * Models a choice between an entire vocabulary and a subset of it, using two cases. The All case
 * is exposed as one shared instance, and the Partial case wraps a BitArrayInline built through
 * NewPartial. Case checks use runtime type tests rather than a stored tag, and Tag reports 1 for
 * Partial and 0 otherwise. Equality, hashing and ordering first compare the case, and they consult
 * the wrapped BitArrayInline only when both sides are Partial, so All ranks before any Partial.
 * Nested debug-view classes supply a debugger proxy for each case.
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
  /// The subset of a vocabulary to include.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class VocabularySelection : IEquatable<VocabularySelection>, IStructuralEquatable, IComparable<VocabularySelection>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly VocabularySelection AllInstance = new VocabularySelection.AllCase();

    /// <summary>
    /// An internal constructor means every subclass, and so every case, must be defined in this
    /// assembly.
    /// </summary>
    [DebuggerNonUserCode]
    internal VocabularySelection() {
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static VocabularySelection All {
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get {
        return AllInstance;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAll {
      [DebuggerNonUserCode]
      get {
        return this is VocabularySelection.AllCase;
      }
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static VocabularySelection NewPartial([In] BitArrayInline item) {
      return new VocabularySelection.Partial(item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsPartial {
      [DebuggerNonUserCode]
      get {
        return this is VocabularySelection.Partial;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag {
      [DebuggerNonUserCode]
      get {
        // Any instance that is not Partial, All included, reports tag 0, matching the 0/1 case
        // numbers used in comparisons.
        if (this is VocabularySelection.Partial) {
          return 1;
        } else {
          return 0;
        }
      }
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VocabularySelection, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VocabularySelection, string>, Unit, string, string, VocabularySelection>("%+A")).Invoke(
                    this);
    }

    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof (VocabularySelection.PartialDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Partial : VocabularySelection {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly BitArrayInline item;

      [DebuggerNonUserCode]
      internal Partial([In] BitArrayInline a) {
        this.item = a;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public BitArrayInline Item {
        [DebuggerNonUserCode]
        get {
          return this.item;
        }
      }
    }

    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof (VocabularySelection.AllDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal sealed class AllCase : VocabularySelection {
      [DebuggerNonUserCode]
      internal AllCase() {
      }
    }

    [SpecialName]
    internal sealed class PartialDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal VocabularySelection.Partial PartialCase;

      [DebuggerNonUserCode]
      public PartialDebugView(VocabularySelection.Partial a) {
        this.PartialCase = a;
      }
    }

    [SpecialName]
    internal sealed class AllDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal VocabularySelection.AllCase AllCase;

      [DebuggerNonUserCode]
      public AllDebugView(VocabularySelection.AllCase a) {
        this.AllCase = a;
      }
    }

    /// <summary>
    /// A null sorts first; otherwise each side maps to 0 for All or 1 for Partial. When the cases
    /// differ the difference is returned, so All against Partial gives -1. Two Alls give 0, and two
    /// Partials defer to a structural comparison of their arrays using the F# generic comparer.
    /// </summary>
    public int CompareTo([In] VocabularySelection obj) {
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
          int i;
          int j2;
          VocabularySelection _this1 = this;
          if (_this1 is VocabularySelection.Partial) {
            i = 1;
          } else {
            i = 0;
          }
          if (obj is VocabularySelection.Partial) {
            j2 = 1;
          } else {
            j2 = 0;
          }
          int j = j2;
          if (i == j) {
            if (this is VocabularySelection.Partial) {
              VocabularySelection.Partial _that1 = (VocabularySelection.Partial) this;
              VocabularySelection.Partial _that2 = (VocabularySelection.Partial) obj;
              return _that1.item.CompareTo(_that2.item, LanguagePrimitives.GenericComparer);
            } else {
              return 0;
            }
          } else {
            return i - j;
          }
        }
      }
    }

    public int CompareTo([In] object obj) {
      // An argument that is not a VocabularySelection makes the cast throw InvalidCastException.
      return this.CompareTo((VocabularySelection) obj);
    }

    /// <summary>
    /// Follows the same case ordering as CompareTo(VocabularySelection), except that the supplied
    /// comparer, not the generic one, is passed down when comparing two Partial arrays.
    /// </summary>
    public int CompareTo(
      [In] object obj, [In] IComparer comp) {
      VocabularySelection _obj = (VocabularySelection) obj;
      if (this == null) {
        if ((VocabularySelection) obj == null) {
          return 0;
        } else {
          return -1;
        }
      } else {
        if ((VocabularySelection) obj == null) {
          return 1;
        } else {
          int i;
          int j2;
          VocabularySelection _this1 = this;
          if (_this1 is VocabularySelection.Partial) {
            i = 1;
          } else {
            i = 0;
          }
          if (_obj is VocabularySelection.Partial) {
            j2 = 1;
          } else {
            j2 = 0;
          }
          int j = j2;
          if (i == j) {
            if (this is VocabularySelection.Partial) {
              VocabularySelection.Partial _that1 = (VocabularySelection.Partial) this;
              VocabularySelection.Partial _that2 = (VocabularySelection.Partial) _obj;
              return _that1.item.CompareTo(_that2.item, comp);
            } else {
              return 0;
            }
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
        // For Partial, hashStart is 1, so (1 << 6) + (1 >> 2) = 64 is added to the array's hash
        // along with the constant offset. For example, an array hash of 10 gives -1640531527 + 74
        // = -1640531453.
        int hashStart = 0;
        if (this is VocabularySelection.Partial) {
          VocabularySelection.Partial _this1 = (VocabularySelection.Partial) this;
          hashStart = 1;
          return -1640531527 + (_this1.item.GetHashCode(comp) + ((hashStart << 6) + (hashStart >> 2)));
        } else {
          // An All value hashes to 0, which agrees with Equals treating every All as equal.
          VocabularySelection _this2 = this;
          if (_this2 is VocabularySelection.Partial) {
            return 1;
          } else {
            return 0;
          }
        }
      }
    }

    public sealed override int GetHashCode() {
      // Uses the F# generic equality comparer, so a Partial's hash comes from the array's
      // comparer-aware GetHashCode.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Values are equal only when both sides are the same case. Two Alls are always equal, while
    /// two Partials defer to the arrays' Equals with the given comparer.
    /// </summary>
    public bool Equals([In] VocabularySelection obj, [In] IEqualityComparer comp) {
      if (this == null) {
        return obj == null;
      } else {
        if (obj == null) {
          return false;
        } else {
          int i;
          int j2;
          VocabularySelection _this1 = this;
          if (_this1 is VocabularySelection.Partial) {
            i = 1;
          } else {
            i = 0;
          }
          if (obj is VocabularySelection.Partial) {
            j2 = 1;
          } else {
            j2 = 0;
          }
          int j = j2;
          if (i == j) {
            if (this is VocabularySelection.Partial) {
              VocabularySelection.Partial _that1 = (VocabularySelection.Partial) this;
              VocabularySelection.Partial _that2 = (VocabularySelection.Partial) obj;
              BitArrayInline _arg1 = _that1.item;
              BitArrayInline obj1 = _that2.item;
              return _arg1.Equals(obj1, comp);
            } else {
              return true;
            }
          } else {
            return false;
          }
        }
      }
    }

    public bool Equals([In] object obj, [In] IEqualityComparer comp) {
      VocabularySelection _obj = this;
      // A null or non-VocabularySelection argument fails the as-cast and yields false.
      VocabularySelection _objAsUnion = obj as VocabularySelection;
      if (_objAsUnion == null) {
        return false;
      } else {
        return _obj.Equals(_objAsUnion, comp);
      }
    }

    /// <summary>
    /// Performs the same case check as the comparer overload, but two Partials are compared with
    /// the array's Equals overload that takes no comparer.
    /// </summary>
    public bool Equals([In] VocabularySelection obj) {
      if (this == null) {
        return obj == null;
      } else {
        if (obj == null) {
          return false;
        } else {
          int i;
          int j2;
          VocabularySelection _this1 = this;
          if (_this1 is VocabularySelection.Partial) {
            i = 1;
          } else {
            i = 0;
          }
          if (obj is VocabularySelection.Partial) {
            j2 = 1;
          } else {
            j2 = 0;
          }
          int j = j2;
          if (i == j) {
            if (this is VocabularySelection.Partial) {
              VocabularySelection.Partial _that1 = (VocabularySelection.Partial) this;
              VocabularySelection.Partial _that2 = (VocabularySelection.Partial) obj;
              return _that1.item.Equals(_that2.item);
            } else {
              return true;
            }
          } else {
            return false;
          }
        }
      }
    }

    public sealed override bool Equals([In] object obj) {
      // A null or foreign-type argument returns false; otherwise the typed Equals decides, so the
      // case check and array comparison apply.
      VocabularySelection _obj = obj as VocabularySelection;
      if (_obj == null) {
        return false;
      } else {
        return this.Equals(_obj);
      }
    }
  }
}
