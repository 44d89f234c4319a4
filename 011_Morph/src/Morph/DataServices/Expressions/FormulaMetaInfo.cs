/*
 * Holds an immutable record of facts gathered about a formula. These are sets of parameter, field,
 * declared-variable, used-variable and nested-formula names, three flags, and an array of
 * warnings. Structural equality, ordering and hashing are handed to FormulaMetaInfoOps, with null
 * checks around the calls. ToString uses F# printf formatting. HasFields is derived from the
 * field-name set rather than stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class FormulaMetaInfo : IEquatable<FormulaMetaInfo>, IStructuralEquatable, IComparable<FormulaMetaInfo>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpSet<string> parameterNames;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpSet<string> fieldNames;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpSet<string> declaredVariables;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpSet<string> usedVariables;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpSet<string> nestedFormulas;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool hasNestedFormula;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool isConstant;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool isDeterministic;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FormulaWarning[] warnings;

    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FormulaMetaInfo))]
    public FormulaMetaInfo(FSharpSet<string> parameters, FSharpSet<string> fields, FSharpSet<string> declaredVariables, FSharpSet<string> usedVariables, FSharpSet<string> nestedFormulas, bool hasNestedFormula, bool isConstant, bool isDeterministic, FormulaWarning[] warnings)
    {
      // Every argument is stored by reference. The warnings array is the caller's own array, so
      // later writes to it show through Warnings.
      this.parameterNames = parameters;
      this.fieldNames = fields;
      this.declaredVariables = declaredVariables;
      this.usedVariables = usedVariables;
      this.nestedFormulas = nestedFormulas;
      this.hasNestedFormula = hasNestedFormula;
      this.isConstant = isConstant;
      this.isDeterministic = isDeterministic;
      this.warnings = warnings;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FSharpSet<string> Parameters => this.parameterNames;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpSet<string> Fields => this.fieldNames;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpSet<string> DeclaredVariables => this.declaredVariables;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public FSharpSet<string> UsedVariables => this.usedVariables;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public FSharpSet<string> NestedFormulas => this.nestedFormulas;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 5)]
    public bool HasNestedFormula => this.hasNestedFormula;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 6)]
    public bool IsConstant => this.isConstant;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 7)]
    public bool IsDeterministic => this.isDeterministic;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 8)]
    public FormulaWarning[] Warnings => this.warnings;

    public override string ToString()
    {
      // The printf format text is fetched from FormatStringSource by key. The two record types in
      // Parsing.FST.cs use the same key.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FormulaMetaInfo, string>, Unit, string, string, FormulaMetaInfo>(FormatStringSource.GetString(-1288353767))).Invoke(this);
    }

    /// <summary>
    /// Ordering is decided by CompareMetaInfoSafe, which receives obj even when it is null.
    /// </summary>
    public int CompareTo(FormulaMetaInfo obj)
    {
      if (this != null)
      {
        return FormulaMetaInfoOps.CompareMetaInfoSafe(this, obj, null);
      }
      if (obj != null)
      {
        return -1;
      }
      return 0;
    }

    public int CompareTo(object obj)
    {
      // A null argument passes through the cast. Any other type throws InvalidCastException,
      // unlike Equals(object), which returns false.
      return this.CompareTo((FormulaMetaInfo)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      var other = (FormulaMetaInfo)obj;
      if (this != null)
      {
        // Both the untyped argument and its cast form are passed, together with the caller's
        // comparer.
        return FormulaMetaInfoOps.CompareMetaInfoBoxed(comp, this, obj, other, null);
      }
      if ((FormulaMetaInfo)obj != null)
      {
        return -1;
      }
      return 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        return FormulaMetaInfoOps.HashMetaInfo(comp, this, null);
      }
      return 0;
    }

    public sealed override int GetHashCode()
    {
      // Routes through the structural overload with F#'s generic equality comparer, so plain
      // hashing follows F# structural rules.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(FormulaMetaInfo obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return FormulaMetaInfoOps.EqualMetaInfoWith(this, obj, comp, null);
        }
        return false;
      }
      return !(obj != null);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      // Nulls and objects of other types give false here rather than throwing.
      FormulaMetaInfo formulaMetaInfo = obj as FormulaMetaInfo;
      if (formulaMetaInfo != null)
      {
        return this.Equals(formulaMetaInfo, comp);
      }
      return false;
    }

    /// <summary>
    /// True as soon as one field name is recorded. For example, an info built by
    /// FormulaMetaInfoModule.fromField("A") has HasFields true.
    /// </summary>
    public bool HasFields => !this.fieldNames.IsEmpty;

    public bool Equals(FormulaMetaInfo obj)
    {
      if (this != null)
      {
        // The typed overload uses EqualsMetaInfo and no comparer. The overload with a comparer
        // uses EqualMetaInfoWith.
        return FormulaMetaInfoOps.EqualsMetaInfo(this, obj, null);
      }
      return !(obj != null);
    }

    public sealed override bool Equals(object obj)
    {
      FormulaMetaInfo formulaMetaInfo = obj as FormulaMetaInfo;
      if (formulaMetaInfo != null)
      {
        return this.Equals(formulaMetaInfo);
      }
      return false;
    }
  }
}
