/*
 * Supplies an expression that calls Dataset.RefCell(fieldIndex, rowIndex) on a dataset expression.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Morph.DataServices.Expressions.Compilation {
    public static class DatasetExpressions {
        /// <summary>
        /// Resolves the RefCell overload taking two ints, looked up on each access.
        /// </summary>
        internal static MethodInfo GetCellMethod {
            get {
                return typeof(Morph.FSContracts.Dataset).GetMethod(nameof(Morph.FSContracts.Dataset.RefCell), new[] { typeof(int), typeof(int) });
            }
        }

        public static Expression GetCell(Expression dataset, Expression fieldIndex, Expression rowIndex) {
            return Expression.Call(dataset, DatasetExpressions.GetCellMethod, fieldIndex, rowIndex);
        }
    }
}
