/*
 * Wraps expressions in blocks in which each expression is assigned to its own fresh Cell variable.
 * create starts a block with one assignment, and add extends an existing block. Both set the
 * newest variable as the block's first constructor argument.
 */
using Microsoft.FSharp.Collections;
using System.Linq.Expressions;

namespace Morph.DataServices.Expressions.Compilation
{
    public static partial class ExpressionBlockModule
    {
        /// <summary>
        /// Each call makes a new unnamed variable, so repeated expressions never share a slot.
        /// Expression.Assign throws if expr's type cannot be assigned to Cell.
        /// </summary>
        internal static (ParameterExpression, Expression) assignToVariable(Expression expr) {
            ParameterExpression variable = Expression.Variable(typeof(Morph.FSContracts.Cell));
            return (variable, Expression.Assign(variable, expr));
        }
        public static ExpressionBlock create(Expression expr) {
            var logic = assignToVariable(expr);
            var var = logic.Item1;
            var assignmentExpr = logic.Item2;
            // The single variable appears both as the result and as the only declared variable.
            return new ExpressionBlock(var, FSharpList<ParameterExpression>.Cons(var, FSharpList<ParameterExpression>.Empty), FSharpList<Expression>.Cons(assignmentExpr, FSharpList<Expression>.Empty));
        }
        public static ExpressionBlock add(Expression expr, ExpressionBlock block) {
            var logic = assignToVariable(expr);
            var var = logic.Item1;
            var assignmentExpr = logic.Item2;
            // F# list append puts the new variable and assignment at the end, keeping evaluation
            // order. The input block is left as it was.
            return new ExpressionBlock(var, Microsoft.FSharp.Core.Operators.op_Append(block.declaredVariables, FSharpList<ParameterExpression>.Cons(var, FSharpList<ParameterExpression>.Empty)),
                                        Microsoft.FSharp.Core.Operators.op_Append(block.assignExpressions, FSharpList<Expression>.Cons(assignmentExpr, FSharpList<Expression>.Empty)));
        }
        public static ExpressionBlock empty => EmptyBlockHolder.EmptyBlock;
    }
}
