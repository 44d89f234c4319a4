using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataDrivers.PowerBi;

namespace Morph.CSContracts;

/// <summary>
/// Detects Power BI column types for dataset fields from a sample of their values.
/// </summary>
public static class PowerBiFieldTypeDetector
{
    #region constants
    /// <summary>
    /// One step inside the long range, so values at the exact limits are typed Decimal rather than
    /// Int64.
    /// </summary>
    private static readonly decimal MAX = new(long.MaxValue - 1);
    private static readonly decimal MIN = new(long.MinValue + 1);
    /// <summary>
    /// Order is priority: the first candidate surviving every sampled cell wins, so keep narrower
    /// types before wider ones and String last as the catch-all.
    /// </summary>
    private static readonly Candidate[] candidates = [
        new Candidate(PowerBiColumnType.DateTime, cell => DateTime.TryParse(cell.Content, out _)),
        new Candidate(PowerBiColumnType.Int64, cell => decimal.TryParse(cell.Content, out var value) && value >= MIN && value <= MAX),
        new Candidate(PowerBiColumnType.Decimal, cell => decimal.TryParse(cell.Content, out _)),
        new Candidate(PowerBiColumnType.Double, cell => double.TryParse(cell.Content, out _)),
        new Candidate(PowerBiColumnType.Boolean, cell => bool.TryParse(cell.Content, out _)),
        new Candidate(PowerBiColumnType.String, cell => true),
    ];
    #endregion

    /// <summary>
    /// Detects the Power BI column type for a given field by sampling its cells.
    /// </summary>
    /// <param name="field">Field to analyse.</param>
    /// <returns>Detected <see cref="PowerBiColumnType"/> (defaults to <see cref="PowerBiColumnType.String"/>).</returns>
    public static PowerBiColumnType DetectFieldType(Field field)
    {
        // Only up to 100 cells are checked, so a later value outside the detected type can still
        // occur.
        var sample = field.Sample(100, true);
        if (sample.Length == 0)
        {
            return PowerBiColumnType.String;
        }

        var list = candidates.ToList();
        foreach (var cell in sample)
        {
            // A candidate is dropped as soon as one cell fails its test; removal is permanent
            // across cells.
            var found = list.Where(x => !x.Func(cell))
                            .ToArray();
            if (found.Length == 0)
            {
                continue;
            }
            foreach (var x in found)
            {
                list.Remove(x);
            }
            // String accepts every cell, so in practice the list never empties; this only stops
            // early if that candidate changes.
            if (list.Count == 0)
            {
                break;
            }
        }
        var result = list.Select(x => x.Type).ToArray();
        if (result.Length == 0)
        {
            return PowerBiColumnType.String;
        }
        return result.First();
    }

    /// <summary>
    /// Convenience overload: returns <see cref="PowerBiColumnType.String"/> if the index is out of range.
    /// </summary>
    /// <param name="ds">Source dataset.</param>
    /// <param name="fieldIndex">Zero-based field index.</param>
    /// <returns>Detected <see cref="PowerBiColumnType"/>.</returns>
    public static PowerBiColumnType DetectFieldType(Dataset? ds, int fieldIndex)
    {
        // Null or empty datasets and indexes outside 0 to Fields.Length - 1 all fall back to
        // String.
        if (ds is null || ds.Length == 0 || !fieldIndex.IsBetween(0, ds.Fields.Length - 1, true, true))
        {
            return PowerBiColumnType.String;
        }
        return DetectFieldType(ds.Fields[fieldIndex]);
    }

    private sealed class Candidate
    {
        public Candidate(PowerBiColumnType type, Func<Cell, bool> func)
        {
            Func = func;
            Type = type;
        }

        public PowerBiColumnType Type { get; }

        public Func<Cell, bool> Func { get; }
    }
}
