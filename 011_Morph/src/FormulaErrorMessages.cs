/*
 * Caches one F# function, built once on first use, that converts formula error info from
 * FormulaError values to strings.
 */
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static class FormulaErrorMessages
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly FSharpFunc<FormulaErrorInfo<FormulaError>, FormulaErrorInfo<string>> ErrorInfoConverter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitFlag;

    static FormulaErrorMessages()
    {
        // The static constructor builds this instance once, so every caller shares it.
        ErrorInfoConverter = new FormulaModule.ErrorInfoStringMapper(FormulaModule.FormulaErrorToStringFunc.Instance);
    }
}
