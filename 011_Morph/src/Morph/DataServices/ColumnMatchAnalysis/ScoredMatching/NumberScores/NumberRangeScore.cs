/*
 * Supplies range-based scoring pieces for numeric field matches. These are a default range
 * configuration, a public filter function taken from the range defaults, and a function object
 * that applies RangeScore.applyScore with that configuration. It also provides a converter that
 * turns number cells into doubles.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.NumberScores
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class NumberRangeScore
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static RangeScore.RangeScoreConfig Config => RangeScoreDefaults.DefaultRangeScoreConfig;

        /// <summary>
        /// Exposes RangeScoreDefaults.ScoredFieldFilter directly rather than RangeScoreApplier.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> applyScore => RangeScoreDefaults.ScoredFieldFilter;

        [Serializable]
        internal sealed class RangeScoreApplier : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
        {
            [DebuggerNonUserCode]
            internal RangeScoreApplier()
            {
            }

            /// <summary>
            /// Shared instance holding no state; Invoke reads Config on each call.
            /// </summary>
            internal static readonly RangeScoreApplier Instance = new RangeScoreApplier();

            public override FSharpOption<ScoredFieldMatch> Invoke(ScoredFieldMatch _arg)
            {
                return RangeScore.applyScore(Config, _arg);
            }
        }

        [Serializable]
        internal sealed class NumberCellToDouble : FSharpFunc<Cell, FSharpOption<double>>
        {
            [DebuggerNonUserCode]
            internal NumberCellToDouble()
            {
            }

            internal static readonly NumberCellToDouble Instance = new NumberCellToDouble();

            /// <summary>
            /// Number cells convert from decimal to double, which can round values that exceed
            /// double precision. Every other cell kind gives None, so callers can skip it.
            /// </summary>
            public override FSharpOption<double> Invoke(Cell _arg)
            {
                if (_arg.Tag == Cell.Tags.Number)
                {
                    decimal item = ((Cell.Number)_arg).Item;
                    return FSharpOption<double>.Some(Convert.ToDouble(item));
                }

                return FSharpOption<double>.None;
            }
        }
    }
}
