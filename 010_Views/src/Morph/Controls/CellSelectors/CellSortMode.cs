namespace Morph.Controls.CellSelectors
{
    /// <summary>
    /// How the cell selector orders its values: by the cell value, or by how often a value occurs
    /// (most frequent first). The item comparer reads the two modes as NAME and USAGE.
    /// </summary>
    internal enum CellSortMode
    {
        ByValue,
        ByCount,
        NAME = ByValue,
        USAGE = ByCount
    }
}
