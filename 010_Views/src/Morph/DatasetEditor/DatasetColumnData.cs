/*
 * Pairs a column name with its array of cells. The array is stored and returned by reference, so
 * changes made to it show through GetCells.
 */
#region Using Directives

using Morph.FSContracts;
using System;

#endregion

namespace Morph.DatasetEditor;

[Serializable]
internal sealed class DatasetColumnData
{
    public string ColumnName { get; set; } = string.Empty;
    private Cell?[] _values = Array.Empty<Cell?>();

    public DatasetColumnData(string name, Cell?[] values)
    {
        ColumnName = name;
        SetCells(values);
    }

    public Cell?[] GetCells() => _values;

    public void SetCells(Cell?[] values) => _values = values;
}
