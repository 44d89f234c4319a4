using Microsoft.FSharp.Collections;
using System.Linq.Expressions;

namespace Morph.DataServices.Expressions.Compilation
{
    public static partial class ExpressionBlockModule
    {
        /// <summary>
        /// The block that runs earlier's assignments, then later's, and gives later's result: the
        /// variables and assignments of earlier come first, as add puts older ones first.
        /// </summary>
        public static ExpressionBlock merge(ExpressionBlock later, ExpressionBlock earlier) {
            return new ExpressionBlock(later.resultExpression,
                                       Microsoft.FSharp.Core.Operators.op_Append(earlier.declaredVariables, later.declaredVariables),
                                       Microsoft.FSharp.Core.Operators.op_Append(earlier.assignExpressions, later.assignExpressions));
        }
    }
}
