/*
 * Resolves once, by reflection, a method of the F# map from strings to FormulaFieldInfo and caches
 * its MethodInfo.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class FormulaFieldLookup
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly MethodInfo FindMethod;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int LookupFlag;

    static FormulaFieldLookup()
    {
        // GetMethod yields null unless a public method with the name from FormatStringSource.awh
        // takes exactly one string parameter.
        FindMethod = typeof(FSharpMap<string, FormulaFieldInfo>).GetMethod(FormatStringSource.awh(-1288354052), new Type[] { typeof(string) });
    }
}
