/*
 * Represents a formula warning with one case, a variable that is not used, holding that variable's
 * name. Outside code builds instances through NewNotUsedVariable, and Tag is always 0. Equality,
 * hashing and ordering all depend only on the name: string.Equals decides equality, an ordinal
 * string comparison decides order, and the hash is derived from the name's hash, so equal warnings
 * hash alike. F# structured printf formatting produces the text forms.
 */
namespace Morph.DataServices.Expressions
{
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;




[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class FormulaWarning : IEquatable<FormulaWarning>, IComparable<FormulaWarning>, System.IComparable, IStructuralEquatable, IStructuralComparable
{
  /// <summary>
  /// The only state; it may be null, and equality, ordering and hashing all accept a null name.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal readonly string _variableName;
  [DebuggerNonUserCode]
  [TypeMemberAccess((DynamicallyAccessedMemberTypes)1632, typeof(FormulaWarning))]
  internal FormulaWarning(string _variableName) {
    this._variableName = _variableName;
  }
  [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
  [DebuggerNonUserCode]
  public static FormulaWarning NewNotUsedVariable(string _variableName) {
    return new FormulaWarning(_variableName);
  }
  [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
  [DebuggerNonUserCode]
  public string variableName {
    [DebuggerNonUserCode]
    get {
      return this._variableName;
    }
  }
  [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public int Tag {
    [DebuggerNonUserCode]
    get {
      return 0;
    }
  }
  [SpecialName]
  [DebuggerNonUserCode]
  internal object __DebugDisplay() {
    // The debugger display uses "%+0.8A", while ToString uses plain "%+A".
    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormulaWarning, string>>(new PrintfFormat<FSharpFunc<FormulaWarning, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
  }
  public override string ToString() {
    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormulaWarning, string>>(new PrintfFormat<FSharpFunc<FormulaWarning, string>, Unit, string, string, FormulaWarning>("%+A")).Invoke(this);
  }
  /// <summary>
  /// A null object sorts before any instance, and a null name sorts before any string. Ordinal
  /// comparison means "a" against "B" is positive, because 97 exceeds 66.
  /// </summary>
  public int CompareTo(FormulaWarning obj) {
    if (object.ReferenceEquals(this, null)) {
      return object.ReferenceEquals(obj, null) ? 0 : -1;
    }
    if (object.ReferenceEquals(obj, null)) {
      return 1;
    }
    FormulaWarning _ = this;
    FormulaWarning __ = obj;
    IComparer comp = LanguagePrimitives.GenericComparer;
    return string.CompareOrdinal(_._variableName, __._variableName);
  }
  /// <summary>
  /// An argument that is not a FormulaWarning throws InvalidCastException, while null reaches the
  /// typed overload and returns 1.
  /// </summary>
  public int CompareTo(object obj) {
    return this.CompareTo((FormulaWarning)obj);
  }
  /// <summary>
  /// Gives the same ordinal result as the typed CompareTo, whatever comparer is passed.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
    var objTyped = ((FormulaWarning)obj);
    if (object.ReferenceEquals(this, null)) {
      return object.ReferenceEquals(objTyped, null) ? 0 : -1;
    }
    if (object.ReferenceEquals(objTyped, null)) {
      return 1;
    }
    FormulaWarning _ = this;
    FormulaWarning __ = objTyped;
    return string.CompareOrdinal(_._variableName, __._variableName);
  }
  public int GetHashCode(IEqualityComparer comp) {
    if (object.ReferenceEquals(this, null)) {
      return 0;
    }
    FormulaWarning _ = this;
    int num = 0;
    // Because num starts at 0, the shift terms add nothing, so a name hash of 10 gives -1640531517
    // and a null name gives the constant alone; overflow wraps.
    num = -1640531527 + ((_._variableName == null ? 0 : _._variableName.GetHashCode()) + (num << 6) + (num >> 2));
    return num;
  }
  public sealed override int GetHashCode() {
    return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
  }
  public bool Equals(FormulaWarning obj, IEqualityComparer comp) {
    if (object.ReferenceEquals(this, null)) {
      return object.ReferenceEquals(obj, null);
    }
    if (object.ReferenceEquals(obj, null)) {
      return false;
    }
    FormulaWarning _ = this;
    FormulaWarning __ = obj;
    // Ordinal and case-sensitive, and two null names count as equal, which matches the hash.
    return string.Equals(_._variableName, __._variableName);
  }
  /// <summary>
  /// Null, or any object of another type, yields false.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
    FormulaWarning _ = this;
    FormulaWarning formulaWarning;
    if ((formulaWarning = obj as FormulaWarning) != null) {
      return _.Equals(formulaWarning, comp);
    }
    return false;
  }
  public bool Equals(FormulaWarning obj) {
    if (object.ReferenceEquals(this, null)) {
      return object.ReferenceEquals(obj, null);
    }
    if (object.ReferenceEquals(obj, null)) {
      return false;
    }
    FormulaWarning _ = this;
    FormulaWarning __ = obj;
    return string.Equals(_._variableName, __._variableName);
  }
  public sealed override bool Equals(object obj) {
    FormulaWarning formulaWarning;
    if ((formulaWarning = obj as FormulaWarning) != null) {
      return this.Equals(formulaWarning);
    }
    return false;
  }
}

}
