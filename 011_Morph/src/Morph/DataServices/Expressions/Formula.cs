/*
 * Pairs a FormulaMetaInfo with an execute delegate that takes an int and a Dataset and returns a
 * Cell, both fixed at construction. Equality and hashing are structural over the two fields. The
 * delegate is handled by the F# generic equality and hash helpers, and the meta info by its own
 * Equals and GetHashCode. ToString prints the record with the F# "%+A" format.
 */
namespace Morph.DataServices.Expressions
{
  using System;
  using System.Linq.Expressions;
  using System.Collections;

  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Reflection;
  using Microsoft.FSharp.Collections;

  using Morph.DataServices;
  using Morph.FSContracts;

  [Serializable]
  public sealed partial class Formula : IEquatable<Formula>, IStructuralEquatable
  {
    internal FormulaMetaInfo metaInfo;
    /// <summary>
    /// Callers run a formula by invoking this delegate, so a Formula is only as usable as the
    /// delegate it was built with.
    /// </summary>
    internal Func<int, Dataset, Cell> execute;
    public Formula(FormulaMetaInfo metaInfo, Func<int, Dataset, Cell> execute)
    {
      this.metaInfo = metaInfo;
      this.execute = execute;
    }
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FormulaMetaInfo MetaInfo
    {
      get
      {
        return this.metaInfo;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public Func<int, Dataset, Cell> Execute
    {
      get
      {
        return this.execute;
      }
    }
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Formula, string>>(new PrintfFormat<FSharpFunc<Formula, string>, Unit, string, string, Formula>("%+A")).Invoke(this);
    }
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        // The hash folds the delegate first and the meta info second. Equality checks them in the
        // opposite order, which is fine because only the set of fields has to match.
        int num = 0;
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Func<int, Dataset, Cell>>(comp, this.execute) + ((num << 6) + (num >> 2)));
        return -1640531527 + (this.metaInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      }
      return 0;
    }
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    public bool Equals(Formula obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // The meta info is compared first and short-circuits, so the delegates are only compared
          // when the meta info already matches.
          return this.metaInfo.Equals(obj.metaInfo, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Func<int, Dataset, Cell>>(comp, this.execute, obj.execute);
        }
        return false;
      }
      return obj == null;
    }
    public bool Equals(object obj, IEqualityComparer comp)
    {
      Formula self = this;
      Formula formula = obj as Formula;
      return formula != null && self.Equals(formula, comp);
    }
    public bool Equals(Formula obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // This path uses the meta info's own Equals without a comparer, unlike the
          // comparer-taking overload above.
          if (this.metaInfo.Equals(obj.metaInfo))
          {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Func<int, Dataset, Cell>>(this.execute, obj.execute);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public sealed override bool Equals(object obj)
    {
      Formula formula = obj as Formula;
      // A null or non-Formula argument yields false rather than throwing.
      return formula != null && this.Equals(formula);
    }
  }
}
