/*
 * Keeps one shared ExpressionBlock whose body is Expression.Empty(), a void no-op, with empty F#
 * lists for both its parameter and expression lists. The static constructor creates it once.
 */
using Microsoft.FSharp.Collections;
using Morph.DataServices.Expressions.Compilation;
using System.Diagnostics;
using System.Linq.Expressions;

internal static class EmptyBlockHolder
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly ExpressionBlock EmptyBlock;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int BlockCounter;

  static EmptyBlockHolder()
	{
    EmptyBlockHolder.EmptyBlock = new ExpressionBlock(Expression.Empty(), FSharpList<ParameterExpression>.Empty, FSharpList<Expression>.Empty);
  }
}
