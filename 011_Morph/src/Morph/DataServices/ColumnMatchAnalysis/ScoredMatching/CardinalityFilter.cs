namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching;

using Microsoft.FSharp.Core;
using Morph.FSContracts;

/// <summary>
/// A simple filter matching on whether a Field has a high enough Cardinality.
/// </summary>
public static class CardinalityFilter {
    internal static double CutoffThreshold() => 0.90;

    /// <summary>
    ///  Returns the cardinality ratio of a field. In case this returns 'None', no value with certainty can be deferred.
    ///  An empty field has no known cardinality.
    ///  A Constant Column yields 1 / Length.
    ///  A Compressed Column with an exact vocabulary yields (Vocabulary.Length - 1) / Vector.Length.
    ///  Otherwise, we cannot really compute cardinality.
    /// </summary>
    internal static FSharpOption<double> CardinalityRatio(Field field) {
        if (field.Length == 0) {
            // Null is the F# None, so an empty field counts as unknown rather than zero.
            return null;
        }

        var column = field.Column;
        if (column is ConstantColumn) {
            // A constant column has one distinct value, so 10 rows give 0.1.
            return FSharpOption<double>.Some(1.0 / field.Length);
        }

        if (column is CompressedColumn ccx && ccx.IsVocabularyExact) {
            // The vocabulary count minus one is divided by the vector length, e.g. 10 entries over
            // 9 rows gives 1.0.
            return FSharpOption<double>.Some(((double)(ccx.Vocabulary.Length - 1)) / ccx.Vector.Length);
        }

        return null;
    }

    /// <summary>
    /// Apply the filter to a not-null column
    /// </summary>
    public static bool apply(Field field) {
        var cardinality = CardinalityRatio(field);
        // A missing ratio passes the filter, so only a known ratio below 0.90 rejects the field.
        return !(cardinality is not null && (cardinality.Value < CutoffThreshold()));
    }
}
