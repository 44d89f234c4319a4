using Morph.DataServices.Aux.Containers;

namespace Morph.DataServices;

/// <summary>
/// Finds, for a row of one dataset, the equal rows of another dataset indexed by row hash.
/// </summary>
public interface IDatasetHashRowFinder : ITwoRowsMapPredicate
{
    /// <summary>Whether an equal row exists.</summary>
    bool Exists(int row);

    /// <summary>One equal row, or -1.</summary>
    int Find(int row);

    /// <summary>Writes every equal row into found (grown when too small) and returns their count.</summary>
    int FindAll(int row, ref int[] found);
}
