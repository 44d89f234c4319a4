/*
 * Represents a count of advanced spaces that is either Limited to a given int or Unlimited, in the
 * form of an F# union. Tag tells the cases apart, and comparison, equality and hashing all check
 * Tag before they look at the limit value. Every Limited value therefore sorts below Unlimited,
 * and two Limited values are ordered and compared by their ints.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class AdvancedSpacesNumber : IEquatable<AdvancedSpacesNumber>, System.Collections.IStructuralEquatable, IComparable<AdvancedSpacesNumber>, IComparable, System.Collections.IStructuralComparable {
    /// <summary>
    /// Unlimited carries no data, so one shared instance serves every use of Unlimited.
    /// </summary>
    internal static readonly AdvancedSpacesNumber unlimitedInstance = new UnlimitedCase();
    /// <summary>
    /// The internal constructor keeps new cases limited to the nested classes declared in this
    /// assembly.
    /// </summary>
    internal AdvancedSpacesNumber() { }
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static AdvancedSpacesNumber NewLimited(int item) => new Limited(item);
    public bool IsLimited => this is Limited;
    public static AdvancedSpacesNumber Unlimited { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => unlimitedInstance; }
    public bool IsUnlimited => this is UnlimitedCase;
    /// <summary>
    /// Tag is 0 for Limited and 1 for Unlimited; comparison, equality and hashing all depend on
    /// this numbering.
    /// </summary>
    public int Tag => this is UnlimitedCase ? 1 : 0;
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AdvancedSpacesNumber, string>>(new PrintfFormat<FSharpFunc<AdvancedSpacesNumber, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AdvancedSpacesNumber, string>>(new PrintfFormat<FSharpFunc<AdvancedSpacesNumber, string>, Unit, string, string, AdvancedSpacesNumber>(StringLookup.LookupString(-1667707898))).Invoke(this);
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Limited : AdvancedSpacesNumber {
      internal readonly int limitValue;
      internal Limited(int item) : base() { this.limitValue = item; }
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public int Item { [System.Diagnostics.DebuggerNonUserCode] get => limitValue; }
    }
    
    [Serializable]
    internal sealed class UnlimitedCase : AdvancedSpacesNumber {
      internal UnlimitedCase() : base() {}
    }
    public int CompareTo(AdvancedSpacesNumber obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);
    public int CompareTo(object obj) => CompareTo((AdvancedSpacesNumber) obj);
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      var obj2 = (AdvancedSpacesNumber) obj;
      if (obj2 == null) {
        return 1;
}
      int i1 = Tag, i2 = obj2.Tag;
      if (i1 != i2) {
        // Tags differ only between Limited (0) and Unlimited (1), so Limited 1000000 against
        // Unlimited returns 0 - 1 = -1 no matter how large the limit is.
        return i1 - i2;
}
      if (this is Limited cu) {
        var du = (Limited) obj2;
        int i3 = cu.limitValue, i4 = du.limitValue;
        // Subtracting two comparison flags yields -1, 0 or 1 without computing i3 - i4, which
        // could overflow. For example, 3 against 5 gives 0 - 1 = -1.
        return (i3 > i4 ? 1 : 0) - (i3 < i4 ? 1 : 0);
}
      return 0;
}
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      if (this is Limited cl) {
        int num = 0;
        // With num fixed at 0, the hash is -1640531527 plus the limit, so Limited 5 hashes to
        // -1640531522.
        return -1640531527 + (cl.limitValue + ((num << 6) + (num >> 2)));
}
      // Only Unlimited reaches this line, so it always hashes to its tag, 1.
      return Tag;
}
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    public bool Equals(AdvancedSpacesNumber obj, System.Collections.IEqualityComparer comp) {
      if (obj == null) {
        return false;
}
      if (Tag != obj.Tag) {
        return false;
}
      if (this is Limited cx) {
        // Matching tags mean obj is also Limited, so this cast cannot fail.
        return cx.limitValue == ((Limited) obj).limitValue;
}
      return true;
}
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) => ((obj is AdvancedSpacesNumber v) && (this.Equals(v, comp)));
    public bool Equals(AdvancedSpacesNumber obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);
    public sealed override bool Equals(object obj) => ((obj is AdvancedSpacesNumber v) && (Equals(v)));
  }
}
