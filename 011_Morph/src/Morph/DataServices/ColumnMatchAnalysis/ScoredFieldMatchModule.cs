using Microsoft.FSharp.Core;

namespace Morph.DataServices.ColumnMatchAnalysis
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ScoredFieldMatchModule
    {
        /// <summary>
        /// The same pair with the score of one more test added to the score it has so far; the
        /// scoring steps composed by ScoringModule.compose add up this way.
        /// </summary>
        public static ScoredFieldMatch addScore(double score, ScoredFieldMatch fieldMatch)
        {
            return new ScoredFieldMatch(fieldMatch.scoredField, fieldMatch.scoredMatchedField, fieldMatch.matchScore + score);
        }
    }
}
