/*
 * Chains score steps that each take a ScoredFieldMatch and may return None. compose wraps two
 * steps in a ComposedScoreFunction, whose Invoke runs the first step and passes its result to the
 * second through BindOption. A None from the first step ends the chain, so the second step is
 * never called for that match. Longer pipelines are built by composing composed functions, and the
 * order of the arguments fixes the order in which steps run.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.ColumnMatchAnalysis
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ScoringModule
  {
    /// <summary>
    /// This is option bind: when option holds a value, binder gets it; a null option, which is
    /// None, returns None without calling binder.
    /// </summary>
    internal static FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch> BindOption(FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> binder, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch> option)
    {
      if (option != null)
        return binder.Invoke(option.Value);
      return null;
    }
    
    /// <summary>
    /// fn1 runs before fn2; for a match m, compose(a, b) gives b applied to the value inside a(m),
    /// or None when a(m) is None.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
    public static FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> compose(FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> fn1, FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> fn2)
    {
      return new global::Morph.DataServices.ColumnMatchAnalysis.ScoringModule.ComposedScoreFunction(fn1, fn2);
    }
    
    [global::System.Serializable()]
    internal sealed class ComposedScoreFunction : FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>>
    {
      /// <summary>
      /// These fields are public and mutable, so assigning them after construction changes what
      /// later Invoke calls run.
      /// </summary>
      public FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> FirstFunction;
      public FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> SecondFunction;
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ComposedScoreFunction(FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> firstFunction, FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> secondFunction)
      {
        this.FirstFunction = firstFunction;
        this.SecondFunction = secondFunction;
      }
      
      public override FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch> Invoke(global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch match)
      {
        // FirstFunction is invoked before BindOption, so it runs for every match; SecondFunction
        // runs only when that result is Some.
        return global::Morph.DataServices.ColumnMatchAnalysis.ScoringModule.BindOption(this.SecondFunction, this.FirstFunction.Invoke(match));
      }
    }
  }
}
