/*
 * Records which Cell values are selected for one named field, as an F#-style record whose equality
 * and hashing combine the name and the set. The set is stored by reference and returned as is by
 * SelectedCells, so callers share it and may change it; such a change alters the hash, so the set
 * should not be changed while the record is a key in a set or dictionary. Only equality is
 * defined, no ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Views
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class FieldSelectedState : IEquatable<FieldSelectedState>, IStructuralEquatable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string fieldName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal HashSet<Cell> selectedCells;

    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (FieldSelectedState))]
    public FieldSelectedState(string fieldName, HashSet<Cell> selectedCells)
    {
      this.fieldName = fieldName;
      this.selectedCells = selectedCells;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    [DebuggerNonUserCode]
    public string FieldName => this.fieldName;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    [DebuggerNonUserCode]
    public HashSet<Cell> SelectedCells => this.selectedCells;

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FieldSelectedState, string>>(new PrintfFormat<FSharpFunc<FieldSelectedState, string>, Unit, string, string, FieldSelectedState>(
        "%+A")).Invoke(this);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this == null)
        return 0;
      int num = 0;
      // The set is hashed first and the name second, and a null fieldName contributes 0. The name
      // uses string.GetHashCode and ignores comp, while the set is hashed through the comparer.
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<HashSet<Cell>>(comp, this.selectedCells) + ((num << 6) + (num >> 2)));
      int nameHash = this.fieldName == null ? 0 : this.fieldName.GetHashCode();
      num = -1640531527 + (nameHash + ((num << 6) + (num >> 2)));
      return num;
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(FieldSelectedState obj, IEqualityComparer comp)
    {
      // Names are compared ordinally by the static string.Equals, with null matching null, and the
      // sets are then compared through comp only if the names match.
      return this != null ? obj != null && string.Equals(this.fieldName, obj.fieldName) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HashSet<Cell>>(comp, this.selectedCells, obj.selectedCells) : obj == null;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
       // Returns false for null or any other type rather than throwing.
       return obj is FieldSelectedState &&  Equals((FieldSelectedState)obj,comp);
      
    }

    public bool Equals(FieldSelectedState obj)
    {
      // Uses F# ER equality helpers instead of a supplied comparer; the name test runs first, so
      // the sets are compared only when the names match.
      return this != null ? obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(this.fieldName, obj.fieldName) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HashSet<Cell>>(this.selectedCells, obj.selectedCells) : obj == null;
    }

    public sealed override bool Equals(object obj)
    {
      return obj is FieldSelectedState && this.Equals((FieldSelectedState) obj);
    }
  }
}
