/*
 * Supplies one default configuration for range-based scoring of numeric column matches, plus a
 * shared function that applies range scoring to a scored field match. Both are created once at
 * type initialization.
 */
using System.Diagnostics;
using Microsoft.FSharp.Core;
internal static class RangeScoreDefaults {
  /// <summary>
  /// Arguments are passed by position to the RangeScoreConfig constructor. The second is the
  /// NumberCellToDouble singleton; the others are literal values.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.RangeScore.RangeScoreConfig DefaultRangeScoreConfig =
    new Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.RangeScore.RangeScoreConfig(0.8, Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.NumberScores.NumberRangeScore.NumberCellToDouble.Instance, 100, 7d, 3d, 250d, false);
  /// <summary>
  /// The result type is an FSharpOption, so applying this function to a match can yield None as
  /// well as Some. It holds the RangeScoreApplier singleton.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch,FSharpOption<Morph.DataServices.ColumnMatchAnalysis.ScoredFieldMatch>> ScoredFieldFilter =
    Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.NumberScores.NumberRangeScore.RangeScoreApplier.Instance;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int InitOrderStamp;
}
