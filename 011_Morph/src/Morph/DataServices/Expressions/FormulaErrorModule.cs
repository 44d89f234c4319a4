/*
 * Turns parse errors and optimization errors into one error record,
 * FormulaErrorInfo<FormulaError>. Each error's value is wrapped in the matching FormulaError case,
 * and its location detail is kept unchanged. fromParse does the parse side. fromOptimization hands
 * out, as an F# function value, the converter held by FormulaErrorMapping.
 * OptimizationErrorConverter is a stateless function object that wraps optimization errors.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Parsing;
using Morph.DataServices.Expressions.Optimization;

namespace Morph.DataServices.Expressions
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class FormulaErrorModule
  {
    public static FormulaErrorInfo<FormulaError> fromParse(ParseError parseError)
    {
      // Anything that is not the Lex case is cast to Par. That cast throws InvalidCastException if
      // the value is neither case.
      if (parseError.IsLex)
      {
        var lexerError = ((ParseError.Lex)parseError).Item;
        return new FormulaErrorInfo<FormulaError>(FormulaError.NewLexerError(lexerError.ErrorValue), lexerError.LocationDetail);
      }
      else
      {
        var parserError = ((ParseError.Par)parseError).Item;
        return new FormulaErrorInfo<FormulaError>(FormulaError.NewParserError(parserError.ErrorValue), parserError.LocationDetail);
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    public static FSharpFunc<FormulaErrorInfo<OptimizationError>, FormulaErrorInfo<FormulaError>> fromOptimization
    {
      get
      {
        return FormulaErrorMapping.ErrorInfoConverter;
      }
    }

    [Serializable]
    internal sealed class OptimizationErrorConverter : FSharpFunc<FormulaErrorInfo<OptimizationError>, FormulaErrorInfo<FormulaError>>
    {
      [DebuggerNonUserCode]
      internal OptimizationErrorConverter()
      {
      }

      /// <summary>
      /// The converter has no state, so this one shared instance can serve every caller.
      /// </summary>
      internal static readonly OptimizationErrorConverter Instance = new OptimizationErrorConverter();

      /// <summary>
      /// Only the error value is rewrapped. The same LocationDetail object is passed to the new
      /// record.
      /// </summary>
      public override FormulaErrorInfo<FormulaError> Invoke(FormulaErrorInfo<OptimizationError> errorInfo)
      {
        return new FormulaErrorInfo<FormulaError>(FormulaError.NewOptimizationError(errorInfo.ErrorValue), errorInfo.LocationDetail);
      }
    }
  }
}
