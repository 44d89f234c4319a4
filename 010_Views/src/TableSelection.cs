/*
 * Pairs a grid control with a sorted set of selected row indices.
 */
using System.Collections.Generic;
using Views;

internal sealed class TableSelection
{
    private GridHostControl _table;
    private SortedSet<int> _selectedRows = new SortedSet<int>();

    /// <summary>
    /// The set is stored by reference, so later changes the caller makes to it show through
    /// GetSelectedRows.
    /// </summary>
    public TableSelection(GridHostControl table, SortedSet<int> selectedRows)
    {
        SetTable(table);
        SetSelectedRows(selectedRows);
    }

    public GridHostControl GetTable() => _table;
    public void SetTable(GridHostControl table) => _table = table;

    public SortedSet<int> GetSelectedRows() => _selectedRows;
    public void SetSelectedRows(SortedSet<int> selectedRows) => _selectedRows = selectedRows;
}
