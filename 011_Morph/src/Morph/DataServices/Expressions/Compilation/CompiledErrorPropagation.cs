using System.Linq.Expressions;
using Morph.DataServices.Expressions.Library;
using CellExpressions = Morph.DataServices.Expressions.Library.Compilation.CompileHelpers.CellExpressions;

namespace Morph.DataServices.Expressions.Compilation {
    /// <summary>
    /// The compiled counterpart of Library.Evaluation.ErrorPropagation.propagate: wraps a compiled
    /// call so that an error argument is returned instead of the call's result.
    /// </summary>
    public static class CompiledErrorPropagation {
        /// <summary>
        /// DontPropagate returns expr as it is; PropagateFirst checks only the first argument; any
        /// other mode checks every argument, the leftmost error winning.
        /// </summary>
        public static Expression propagate(PropagateErrorMode mode, Expression[] args, Expression expr) {
            if (mode.Tag == 1) {
                return expr;
            }
            if (mode.Tag == 2) {
                return CellExpressions.PropagateError(args[0], expr);
            }
            Expression result = expr;
            for (int i = args.Length - 1; i >= 0; i--) {
                result = CellExpressions.PropagateError(args[i], result);
            }
            return result;
        }
    }
}
