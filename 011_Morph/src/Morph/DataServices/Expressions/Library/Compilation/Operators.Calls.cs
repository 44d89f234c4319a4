using System.Linq.Expressions;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Compilation
{
    public static partial class Operators
    {
        /// <summary>
        /// A call of the evaluation operator of the same name, so that a compiled formula gives
        /// the cells the evaluator gives.
        /// </summary>
        private static Expression CallEvaluation(string name, Expression arg1, Expression arg2) =>
            Expression.Call(typeof(Evaluation.Operators).GetMethod(name, new[] { typeof(Cell), typeof(Cell) }), arg1, arg2);

        public static Expression concat(Expression arg1, Expression arg2) => CallEvaluation(nameof(Evaluation.Operators.opConcat), arg1, arg2);

        public static Expression equal(Expression arg1, Expression arg2) => CallEvaluation(nameof(Evaluation.Operators.opEqual), arg1, arg2);

        public static Expression notEqual(Expression arg1, Expression arg2) => CallEvaluation(nameof(Evaluation.Operators.opNotEqual), arg1, arg2);
    }
}
