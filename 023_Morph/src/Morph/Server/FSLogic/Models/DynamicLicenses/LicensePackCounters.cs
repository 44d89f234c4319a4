/*
 * Holds an immutable snapshot of four integer license counts (total capacity, assigned, available
 * and oversubscribed) and gives it value semantics, so equality and hashing depend only on these
 * four numbers. The constructor fixes the values and the getter properties only read them back.
 * Equality and hashing agree, so instances can serve as dictionary keys, and ordering is handed to
 * a shared comparison helper.
 */
#nullable disable
#pragma warning disable 1591
#pragma warning disable 0169
#pragma warning disable 0077
#pragma warning disable 1204
#pragma warning disable 2011

using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicenses{
  [global::System.Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [RequireQualifiedAccess]
  public sealed class LicensePackCounters : IEquatable<LicensePackCounters>, IComparable<LicensePackCounters>, IComparable, IStructuralEquatable, IStructuralComparable
  {
    /// <summary>
    /// Each backing field is set once in the constructor and never changed afterwards.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int TotalCapacityValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int AssignedValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int AvailableValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int OversubscribedValue;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int TotalCapacity
    {
      get {
        return this.TotalCapacityValue;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int Assigned
    {
      get {
        return this.AssignedValue;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public int Available
    {
      get {
        return this.AvailableValue;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public int Oversubscribed
    {
      get {
        return this.OversubscribedValue;
      }
    }

    /// <summary>
    /// Stores the four counts exactly as given, with no check on how they relate, so Available need
    /// not equal TotalCapacity minus Assigned.
    /// </summary>
    public LicensePackCounters(int totalCapacity, int assigned, int available, int oversubscribed) {
      this.TotalCapacityValue = totalCapacity;
      this.AssignedValue = assigned;
      this.AvailableValue = available;
      this.OversubscribedValue = oversubscribed;
    }

    public override string ToString() {
      // Renders the record through F# printf structured formatting with the %+A specifier.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicensePackCounters, string>>(new PrintfFormat<FSharpFunc<LicensePackCounters, string>, Unit, string, string, LicensePackCounters>("%+A")).Invoke(this);
    }

    public int CompareTo(LicensePackCounters obj) {
      // A null argument returns 1, so any instance sorts after null.
      if (obj == null)
        return 1;
      return Closures.StructuralOperations.CompareLicensePackCounters(this, obj, (IComparer) null);
    }

    public int CompareTo(object obj) {
      // A null obj falls through to the null check in the typed overload, while an object of
      // another type makes the cast throw InvalidCastException.
      return this.CompareTo((LicensePackCounters) obj);
    }

    public int CompareTo(object obj, IComparer comp) {
      LicensePackCounters other = (LicensePackCounters) obj;
      if (other == null)
        return 1;
      return Closures.StructuralOperations.CompareLicensePackCountersStructural(this, other, (IComparer) null);
    }

    public int GetHashCode(IEqualityComparer comp) {
      int hash = 0;
      // Folds the counts in reverse field order, adding a constant and shifted copies of the
      // running hash at each step. For example, starting from 0 with Oversubscribed = 5, this
      // first step gives -1640531527 + 5 = -1640531522. The comp argument is unused, so the hash
      // depends only on the four counts.
      hash = -1640531527 + (this.OversubscribedValue + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.AvailableValue + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.AssignedValue + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.TotalCapacityValue + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    public bool Equals(object obj, IEqualityComparer comp) {
      LicensePackCounters other = obj as LicensePackCounters;
      // Gives false for null or for another type, and otherwise requires all four counts to match.
      return other != null
        && this.TotalCapacityValue == other.TotalCapacityValue
        && this.AssignedValue == other.AssignedValue
        && this.AvailableValue == other.AvailableValue
        && this.OversubscribedValue == other.OversubscribedValue;
    }

    public bool Equals(LicensePackCounters obj) {
      return obj != null
        && this.TotalCapacityValue == obj.TotalCapacityValue
        && this.AssignedValue == obj.AssignedValue
        && this.AvailableValue == obj.AvailableValue
        && this.OversubscribedValue == obj.OversubscribedValue;
    }

    public sealed override int GetHashCode() {
      // Equal counts always give equal hashes, which keeps this consistent with Equals.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public sealed override bool Equals(object obj) {
      LicensePackCounters other = obj as LicensePackCounters;
      // Null and other types give false.
      if (other != null)
        return this.Equals(other);
      return false;
    }
  }
}
