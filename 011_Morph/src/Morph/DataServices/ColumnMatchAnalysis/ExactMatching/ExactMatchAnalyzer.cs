/*
 * Decides which name-based candidate pairs count as exact matches. getExactMatches takes the pairs
 * that ExactNameMatch produces for a group and keeps only those IsExactMatch accepts. IsExactMatch
 * requires both fields to get the same suggested column type. It then runs a type-specific scorer
 * over the pair and accepts it only when the scorer yields a result. The small FSharpFunc
 * subclasses wrap the text alphabet scorer and the filter predicate as shared, stateless F#
 * function values.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.DataServices.ColumnMatchAnalysis.ScoredMatching;
using Morph.FSContracts;
using System;
using System.Diagnostics;

namespace Morph.DataServices.ColumnMatchAnalysis.ExactMatching
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ExactMatchAnalyzer
    {
        /// <summary>
        /// These confidence and weight values are passed to TypeDetector for both fields, so both
        /// sides are typed with identical settings.
        /// </summary>
        [DebuggerNonUserCode]
        internal static int DefaultConfidence() => 100;

        [DebuggerNonUserCode]
        internal static double DefaultWeight() => 1.0;

        /// <summary>
        /// For example, a Text field and an Integer field fail at once, while two Text fields go
        /// through the length and alphabet scorers. Any type other than Text, Integer or Float gets
        /// no scorer and is rejected.
        /// </summary>
        internal static bool IsExactMatch(FieldMatch match)
        {
            ColumnType sourceType = TypeDetector.suggestColumnTypeWithConfig(DefaultConfidence(), DefaultWeight(), match.sourceField);
            if (sourceType != TypeDetector.suggestColumnTypeWithConfig(DefaultConfidence(), DefaultWeight(), match.candidateField))
                return false;
            // The starting score of 0.0 only seeds the scorers; the value they return is never
            // read, only whether one comes back.
            ScoredFieldMatch scoredMatch = new ScoredFieldMatch(match.sourceField, match.candidateField, 0.0);
            FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> fsharpOption = null;
            switch (sourceType)
            {
                case ColumnType.Text:
                    // The length and alphabet scores are joined into one function with
                    // ScoringModule.compose.
                    FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> textLengthScore = ScoringModule.compose(ScoredMatching.TextScores.TextLengthScore.applyScore, (FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>) TextAlphabetScoreFunc.Instance);
                    fsharpOption = FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>.Some(textLengthScore);
                    break;
                case ColumnType.Integer:
                case ColumnType.Float:
                    fsharpOption = FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>.Some(ScoredMatching.NumberScores.NumberRangeScore.applyScore);
                    break;
            }
            FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> optionF = fsharpOption;
            if ((object) optionF == null)
                return false;
            // An F# None is represented as null, so a non-null result means the scorer accepted
            // the pair.
            return optionF.Value.Invoke(scoredMatch) != null;
        }

        public static FieldMatch[] getExactMatches(MatchGroup group) => ArrayModule.Filter<FieldMatch>((FSharpFunc<FieldMatch, bool>) ExactMatchFilter.Instance, ExactNameMatch.getMatches(group));

        [Serializable]
        internal sealed class TextAlphabetScoreFunc : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
        {
            internal static readonly TextAlphabetScoreFunc Instance = new TextAlphabetScoreFunc();

            [DebuggerNonUserCode]
            internal TextAlphabetScoreFunc()
            {
            }

            public override FSharpOption<ScoredFieldMatch> Invoke(ScoredFieldMatch p) => ScoredMatching.TextScores.TextAlphabetScore.applyScore(p);
        }

        [Serializable]
        internal sealed class ExactMatchFilter : FSharpFunc<FieldMatch, bool>
        {
            internal static readonly ExactMatchFilter Instance = new ExactMatchFilter();

            [DebuggerNonUserCode]
            internal ExactMatchFilter()
            {
            }

            public override bool Invoke(FieldMatch match) => ExactMatchAnalyzer.IsExactMatch(match);
        }
    }
}
