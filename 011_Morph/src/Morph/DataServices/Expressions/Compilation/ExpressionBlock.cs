/*
 * Holds an immutable expression block made of a result expression, a list of declared variable
 * parameters and a list of assignment expressions, all fixed by the constructor and exposed
 * through read-only properties. Equality and hashing are structural over all three parts. The two
 * Equals overloads that take an IEqualityComparer pass it down to every part, while the others use
 * F# generic equality. ToString prints the record with the F# "%+A" format.
 */
namespace Morph.DataServices.Expressions.Compilation
{
  using System;
  using System.Linq.Expressions;
  using System.Collections;

  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Reflection;
  using Microsoft.FSharp.Collections;

  [Serializable]
  public sealed partial class ExpressionBlock : IEquatable<ExpressionBlock>, IStructuralEquatable
  {
    internal Expression resultExpression;
    internal FSharpList<ParameterExpression> declaredVariables;
    internal FSharpList<Expression> assignExpressions;
    public ExpressionBlock(Expression resultExpression, FSharpList<ParameterExpression> declaredVariables, FSharpList<Expression> assignExpressions)
    {
      this.resultExpression = resultExpression;
      this.declaredVariables = declaredVariables;
      this.assignExpressions = assignExpressions;
    }
    /// <summary>
    /// The CompilationMapping index gives this property's position among the record fields (0, 1,
    /// 2), and F# reflection uses it to read the fields in order.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public Expression ResultExpression
    {
      get
      {
        return this.resultExpression;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpList<ParameterExpression> DeclaredVariables
    {
      get
      {
        return this.declaredVariables;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpList<Expression> AssignExpressions
    {
      get
      {
        return this.assignExpressions;
      }
    }
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ExpressionBlock, string>>(new PrintfFormat<FSharpFunc<ExpressionBlock, string>, Unit, string, string, ExpressionBlock>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Hashing and Equals(ExpressionBlock, IEqualityComparer) must agree on the comparer, so equal
    /// blocks under one comparer must hash alike under it.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        // The fields are folded in a fixed order (assignment list, then variables, then result),
        // each step adding a field hash to num shifted left by 6 plus num shifted right by 2 plus
        // a constant. Starting from num = 0, the first step yields the constant plus the
        // assignment list's hash, so reordering the steps changes every hash.
        int num = 0;
        num = -1640531527 + (this.assignExpressions.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.declaredVariables.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Expression>(comp, this.resultExpression) + ((num << 6) + (num >> 2)));
      }
      return 0;
    }
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    public bool Equals(ExpressionBlock obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // The result expression is compared first and short-circuits, so the two lists are only
          // compared when the results already match.
          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Expression>(comp, this.resultExpression, obj.resultExpression))
          {
            return this.declaredVariables.Equals((object)obj.declaredVariables, comp) && this.assignExpressions.Equals((object)obj.assignExpressions, comp);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public bool Equals(object obj, IEqualityComparer comp)
    {
      ExpressionBlock self = this;
      ExpressionBlock expressionBlock = obj as ExpressionBlock;
      // A null or non-ExpressionBlock argument gives false rather than throwing.
      return expressionBlock != null && self.Equals(expressionBlock, comp);
    }
    public bool Equals(ExpressionBlock obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Without a comparer, each field goes through F#'s generic equality, checked in field
          // order and stopping at the first mismatch.
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Expression>(this.resultExpression, obj.resultExpression))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<ParameterExpression>>(this.declaredVariables, obj.declaredVariables))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Expression>>(this.assignExpressions, obj.assignExpressions);
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public sealed override bool Equals(object obj)
    {
      ExpressionBlock expressionBlock = obj as ExpressionBlock;
      // Routes untyped comparisons to the typed overload, so both paths give the same answer.
      return expressionBlock != null && this.Equals(expressionBlock);
    }
  }
}
