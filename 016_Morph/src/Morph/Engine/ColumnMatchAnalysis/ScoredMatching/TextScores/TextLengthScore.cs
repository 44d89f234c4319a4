/*
 * Scores a field match by handing it, together with this module's range configuration, to
 * RangeScore.applyScore. Separately, it offers a per-cell measure that turns a non-empty text cell
 * into its character count.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Diagnostics;

namespace Morph.Engine.ColumnMatchAnalysis.ScoredMatching.TextScores
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class TextLengthScore
  {
    internal static RangeScore.RangeScoreConfig rangeConfig()
    {
      return ar.mt;
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    public static FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> applyScore
    {
      get
      {
        return ar.mu;
      }
    }

    [Serializable]
    internal sealed class ApplyScoreFunc : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
    {
      [DebuggerNonUserCode]
      internal ApplyScoreFunc()
      {
      }

      public override FSharpOption<ScoredFieldMatch> Invoke(ScoredFieldMatch a)
      {
        // The configuration is fetched through rangeConfig on each call rather than being stored
        // in the closure.
        return RangeScore.applyScore(TextLengthScore.rangeConfig(), a);
      }
    }

    [Serializable]
    internal sealed class TextLengthOf : FSharpFunc<Cell, FSharpOption<double>>
    {
      [DebuggerNonUserCode]
      internal TextLengthOf()
      {
      }

      public override FSharpOption<double> Invoke(Cell a)
      {
        // Only Tag 3 is treated as text here, matching the cast to Cell.Text. Any other cell kind
        // falls through to None.
        if (a.Tag == 3)
        {
          string item = ((Cell.Text) a).item;
          // Empty text is excluded, so "" yields None rather than Some 0.0, while "abc" yields
          // Some 3.0.
          if (item.Length > 0)
          {
            string text = ((Cell.Text) a).item;
            return FSharpOption<double>.Some((double) text.Length);
          }
        }
        // A null FSharpOption is F#'s None.
        return null;
      }
    }
  }
}
