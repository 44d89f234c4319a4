using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evaluated = Morph.DataServices.Expressions.Library.Evaluation.Functions;

namespace Morph.DataServices.Expressions.Library.Compilation.Functions
{
    /// <summary>
    /// The methods of each group of evaluated functions by method name: the targets that compiled
    /// formulas call (FunctionLibrary looks each one up by its key).
    /// </summary>
    internal static class FunctionsMethodInfo
    {
        private static IDictionary<string, MethodInfo> MethodsOf(Type type) =>
            type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .GroupBy(m => m.Name)
                .ToDictionary(g => g.Key, g => g.First());

        internal static readonly IDictionary<string, MethodInfo> functionsNumberMethods = MethodsOf(typeof(Evaluated.FunctionsNumber));

        internal static readonly IDictionary<string, MethodInfo> functionsTextMethods = MethodsOf(typeof(Evaluated.FunctionsText));

        internal static readonly IDictionary<string, MethodInfo> functionsDateTimeMethods = MethodsOf(typeof(Evaluated.FunctionsDateTime));

        internal static readonly IDictionary<string, MethodInfo> functionsMiscMethods = MethodsOf(typeof(Evaluated.FunctionsMisc));

        internal static readonly IDictionary<string, MethodInfo> functionsWebMethods = MethodsOf(typeof(Evaluated.FunctionsWeb));
    }
}
