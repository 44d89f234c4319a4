/*
 * Models the three ways a pack can fail validation: it is missing, it has expired, or its capacity
 * has dropped. Each case carries the pack name and an assignment count, and the reduced-capacity
 * case also carries the new capacity. Callers build values only through the New* factories,
 * because each case constructor is internal, and then branch on Tag or the Is* properties.
 * Ordering compares case tags first and passes equal-tag pairs to shared structural helpers, which
 * equality and hashing also use. The nested debug-view classes show each case's fields in the
 * debugger.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;

namespace Morph.Server.FSLogic.Models.DynamicLicenses
{
  /// <summary>
  /// Abstract base of the case set; RequireQualifiedAccess makes F# callers write the type name
  /// before a case name.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [RequireQualifiedAccess]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class PackValidationError : IEquatable<PackValidationError>, IComparable<PackValidationError>, IComparable, IStructuralEquatable, IStructuralComparable
  {
    /// <summary>
    /// Internal, so code outside this assembly can get instances only from the factory methods.
    /// </summary>
    [DebuggerNonUserCode]
    internal PackValidationError()
    {
    }

    /// <summary>
    /// Returns the case as the base type, so callers tell the cases apart with Tag, the Is*
    /// properties or a type test.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static PackValidationError NewMissingPack(string _packName, int _assignmentsCount)
    {
      return new MissingPack(_packName, _assignmentsCount);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMissingPack => this is MissingPack;

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static PackValidationError NewExpired(string _packName, int _assignmentsCount)
    {
      return new Expired(_packName, _assignmentsCount);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsExpired => this is Expired;

    /// <summary>
    /// Only this case stores a third value, and newCapacity is kept as given, with no check against
    /// assignmentsCount.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static PackValidationError NewReducedCapacity(string _packName, int _assignmentsCount, int _newCapacity)
    {
      return new ReducedCapacity(_packName, _assignmentsCount, _newCapacity);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsReducedCapacity => this is ReducedCapacity;

    /// <summary>
    /// Worked out by type test rather than read from a field: ReducedCapacity gives 2, Expired
    /// gives 1, and anything else, including MissingPack, gives 0. Both CompareTo overloads repeat
    /// this same mapping, so all three must change together.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag => this is ReducedCapacity ? 2 : this is Expired ? 1 : 0;

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      // Uses a different format string from ToString, so the debugger's one-line display can
      // differ from the ToString text.
      return PrintFormatToString(new PrintfFormat<FSharpFunc<PackValidationError, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString()
    {
      // Formats the case name and its field values through F# structured printf formatting.
      return PrintFormatToString(new PrintfFormat<FSharpFunc<PackValidationError, string>, Unit, string, string, PackValidationError>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Sorts by case first, in the order MissingPack, then Expired, then ReducedCapacity. For
    /// example, an Expired value (tag 1) compared with a ReducedCapacity value (tag 2) returns 1 -
    /// 2 = -1 without reading any fields.
    /// </summary>
    public int CompareTo(PackValidationError obj)
    {
      if (this == null)
      {
        return obj != null ? -1 : 0;
      }

      // A non-null value sorts after a null argument.
      if (obj == null)
      {
        return 1;
      }

      int tag = this is ReducedCapacity ? 2 : this is Expired ? 1 : 0;
      int otag = obj is ReducedCapacity ? 2 : obj is Expired ? 1 : 0;

      // Fields are compared only when both values are the same case.
      return tag == otag ?
          Closures.StructuralOperations.PackValidationError_cmp(this, obj, null)
          : tag - otag;
    }

    public int CompareTo(object obj)
    {
      // A non-null argument of another type makes this cast throw InvalidCastException, while null
      // passes through and yields 1.
      return CompareTo((PackValidationError)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // The cast runs before the null checks, so an argument of the wrong type throws before any
      // comparison.
      PackValidationError source = (PackValidationError)obj;
      if (this == null)
      {
        return source != null ? -1 : 0;
      }

      if ((PackValidationError)obj == null)
      {
        return 1;
      }

      int tag = this is ReducedCapacity ? 2 : this is Expired ? 1 : 0;
      int otag = source is ReducedCapacity ? 2 : source is Expired ? 1 : 0;

      // Uses the structural comparison helper instead of the one that the typed CompareTo uses;
      // the tag rule is the same.
      return tag == otag ?
          Closures.StructuralOperations.PackValidationError_cmpStructural(this, source, null)
          : tag - otag;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      // Equal values must give equal hashes, so a change to the equality helpers needs a matching
      // change here.
      return this != null ? Closures.StructuralOperations.PackValidationError_hcode(this, null) : 0;
    }

    /// <summary>
    /// Sealed, so the case classes cannot replace hashing and break its agreement with Equals.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (this == null)
      {
        return obj == null;
      }

      // An object of another type returns false instead of throwing.
      return obj is PackValidationError && Closures.StructuralOperations.PackValidationError_eqStructural(this, (PackValidationError)obj, null);
    }

    public bool Equals(PackValidationError obj)
    {
      // The argument goes to the equality helper unchanged, even when it is null.
      return this != null ? Closures.StructuralOperations.PackValidationError_eq(this, obj, null) : obj == null;
    }

    public sealed override bool Equals(object obj)
    {
      // The as-cast gives null both for a null argument and for an object of another type, so each
      // of these returns false before the typed Equals runs.
      PackValidationError other = obj as PackValidationError;
      return other != null && this.Equals(other);
    }

    /// <summary>
    /// Case with tag 0; its fields are readonly and set only in the internal constructor, so a
    /// value cannot change after it is created.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(MissingPackDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MissingPack : PackValidationError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _packName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _assignmentsCount;

      [DebuggerNonUserCode]
      internal MissingPack(string _packName, int _assignmentsCount)
      {
        this._packName = _packName;
        this._assignmentsCount = _assignmentsCount;
      }

      /// <summary>
      /// The lowercase property names match the case's field names; the mapping attribute records
      /// case 0, field 0.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public string packName => _packName;

      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _assignmentsCount;
    }

    /// <summary>
    /// Case with tag 1; it has the same two fields as MissingPack, but the two cases never compare
    /// as equal because their tags differ.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ExpiredDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Expired : PackValidationError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _packName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _assignmentsCount;

      [DebuggerNonUserCode]
      internal Expired(string _packName, int _assignmentsCount)
      {
        this._packName = _packName;
        this._assignmentsCount = _assignmentsCount;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public string packName => _packName;

      [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _assignmentsCount;
    }

    /// <summary>
    /// Case with tag 2 and the only case that has three fields.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ReducedCapacityDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ReducedCapacity : PackValidationError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _packName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _assignmentsCount;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _newCapacity;

      [DebuggerNonUserCode]
      internal ReducedCapacity(string _packName, int _assignmentsCount, int _newCapacity)
      {
        this._packName = _packName;
        this._assignmentsCount = _assignmentsCount;
        this._newCapacity = _newCapacity;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string packName => _packName;

      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _assignmentsCount;

      [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
      [DebuggerNonUserCode]
      public int newCapacity => _newCapacity;
    }

    /// <summary>
    /// The debugger shows this proxy's properties in place of the hidden raw fields; each property
    /// reads the wrapped case's internal field directly.
    /// </summary>
    [SpecialName]
    internal class MissingPackDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal MissingPack _obj;

      [DebuggerNonUserCode]
      public MissingPackDebugView(MissingPack obj)
      {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public string packName => _obj._packName;

      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _obj._assignmentsCount;
    }

    /// <summary>
    /// Debugger proxy for Expired that follows the same pattern as the MissingPack view.
    /// </summary>
    [SpecialName]
    internal class ExpiredDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Expired _obj;

      [DebuggerNonUserCode]
      public ExpiredDebugView(Expired obj)
      {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public string packName => _obj._packName;

      [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _obj._assignmentsCount;
    }

    /// <summary>
    /// Debugger proxy for ReducedCapacity that also shows newCapacity.
    /// </summary>
    [SpecialName]
    internal class ReducedCapacityDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ReducedCapacity _obj;

      [DebuggerNonUserCode]
      public ReducedCapacityDebugView(ReducedCapacity obj)
      {
        _obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string packName => _obj._packName;

      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      [DebuggerNonUserCode]
      public int assignmentsCount => _obj._assignmentsCount;

      [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
      [DebuggerNonUserCode]
      public int newCapacity => _obj._newCapacity;
    }
  }
}
