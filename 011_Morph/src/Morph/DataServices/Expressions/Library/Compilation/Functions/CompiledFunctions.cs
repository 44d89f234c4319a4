using System.Linq.Expressions;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Cell = Morph.FSContracts.Cell;
using EvaluatedSpecial = Morph.DataServices.Expressions.Library.Evaluation.Functions.SpecialFunctions;
using EvaluatedText = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText;

namespace Morph.DataServices.Expressions.Library.Compilation.Functions
{
    /// <summary>
    /// Compiled forms of the regular-expression text functions: calls to the evaluated functions,
    /// so compiled and evaluated results are the same.
    /// </summary>
    public static class FunctionsText
    {
        private static MethodInfo Evaluated(string name) => typeof(EvaluatedText).GetMethod(name, BindingFlags.Public | BindingFlags.Static);

        private static readonly MethodInfo IsRegexMatch = Evaluated(nameof(EvaluatedText.funIsRegexMatch));
        private static readonly MethodInfo RegexMatch = Evaluated(nameof(EvaluatedText.funRegexMatch));
        private static readonly MethodInfo RegexReplace = Evaluated(nameof(EvaluatedText.funRegexReplace));

        public static Expression isregexmatch(Expression input, Expression pattern) =>
            Expression.Call(IsRegexMatch, input, pattern);

        public static Expression regexmatch(Expression input, Expression pattern) =>
            Expression.Call(RegexMatch, input, pattern);

        public static Expression regexreplace(Expression input, Expression pattern, Expression replacement) =>
            Expression.Call(RegexReplace, input, pattern, replacement);
    }

    /// <summary>
    /// Compiled forms of the special functions.
    /// </summary>
    public static class SpecialFunctions
    {
        /// <summary>
        /// A call of the evaluated columnExists over the given columns, the map embedded as a
        /// constant.
        /// </summary>
        public static Expression columnExists<T>(FSharpMap<string, T> dataset, Expression columnName)
        {
            MethodInfo method = typeof(EvaluatedSpecial).GetMethod(nameof(EvaluatedSpecial.columnExists), BindingFlags.Public | BindingFlags.Static)
                .MakeGenericMethod(typeof(T));
            return Expression.Call(method, Expression.Constant(dataset, typeof(FSharpMap<string, T>)), columnName);
        }
    }
}
