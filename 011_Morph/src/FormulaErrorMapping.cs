/*
 * Keeps one shared F# function, assigned once in the static constructor, that turns optimization
 * error info into formula error info for reuse across callers.
 */
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Optimization;

internal static class FormulaErrorMapping
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpFunc<FormulaErrorInfo<OptimizationError>, FormulaErrorInfo<FormulaError>> ErrorInfoConverter;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int Revision;


  static FormulaErrorMapping()
  {
    FormulaErrorMapping.ErrorInfoConverter = FormulaErrorModule.OptimizationErrorConverter.Instance;
  }
}
