namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching;

/// <summary>
/// A function comparing two columns computing a qualitative measure for their probability of being matching.
/// </summary>
public static class FuzzyNameMatchScore {
    /// <summary>
    /// The maximum score of a name comparison
    /// </summary>
    internal static double MaxScore() => 100.0;
}
