/*
 * Provides a text-length score step for column matching. applyScore and LengthRangeConfig return
 * values kept on TextLengthScoreSettings. TextLengthRangeFunction scores a ScoredFieldMatch by
 * passing it, together with LengthRangeConfig, to RangeScore.applyScore. TextLengthCellFunction
 * turns a cell into its text length as an optional double. Both function classes hold no state and
 * are reached through their single Instance fields.
 */
using System;
using Microsoft.FSharp.Core;


namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class TextLengthScore
  {
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.RangeScore.RangeScoreConfig LengthRangeConfig
    {
      get
      {
        return global::TextLengthScoreSettings.avn;
      }
    }
    
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> applyScore
    {
      get
      {
        return global::TextLengthScoreSettings.avo;
      }
    }
    
    [global::System.Serializable()]
    internal sealed class TextLengthRangeFunction : FSharpFunc<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch, FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>>
    {
      internal static readonly global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores.TextLengthScore.TextLengthRangeFunction Instance = new global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores.TextLengthScore.TextLengthRangeFunction();
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal TextLengthRangeFunction()
      {
      }
      
      public override FSharpOption<global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch> Invoke(global::Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch match)
      {
        // LengthRangeConfig is read on every call, so whatever configuration the settings hold at
        // that moment is the one applied.
        return global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.RangeScore.applyScore(global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores.TextLengthScore.LengthRangeConfig, match);
      }
    }
    
    [global::System.Serializable()]
    internal sealed class TextLengthCellFunction : FSharpFunc<global::Morph.FSContracts.Cell, FSharpOption<double>>
    {
      internal static readonly global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores.TextLengthScore.TextLengthCellFunction Instance = new global::Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores.TextLengthScore.TextLengthCellFunction();
      
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal TextLengthCellFunction()
      {
      }
      
      public override FSharpOption<double> Invoke(global::Morph.FSContracts.Cell cell)
      {
        // Only the Text case, tag 3, yields a length; every other kind of cell falls through to
        // None.
        if (cell.Tag == 3)
        {
          string text = ((global::Morph.FSContracts.Cell.Text)cell).Item;
          // Empty text gives None rather than Some 0.0, so blank text is treated like a missing
          // value; for example "abc" gives Some 3.0.
          if (text.Length > 0)
            return FSharpOption<double>.Some((double)text.Length);
        }
        // A null FSharpOption is None.
        return null;
      }
    }
  }
}
