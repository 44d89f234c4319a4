using System.Collections.ObjectModel;
using App.Controls;
using Morph.Controls.DataGrid;

/// <summary>
/// Holds the DataGridColumn's of a grid and passes each inserted column the grid and the current width adjustment ratio.
/// </summary>
// ReSharper disable once InconsistentNaming
internal sealed class DataGridColumnCollection : Collection<DataGridColumn>
{
    private ScrollingGridControl _dataGrid = null!;
    /// <summary>
    /// The ratio starts at 1, so new columns start with no width adjustment.
    /// </summary>
    private double _widthAdjustmentRatio = 1;

    public DataGridColumnCollection(ScrollingGridControl dataGrid)
    {
        _dataGrid = dataGrid;
    }

    /// <summary>
    /// Each column inserted gets the owning grid and the current width ratio before it is stored.
    /// </summary>
    protected override void InsertItem(int index, DataGridColumn newItem)
    {
        newItem.DataGrid = _dataGrid;
        newItem.WidthAdjustmentRatio = _widthAdjustmentRatio;
        base.InsertItem(index, newItem);
    }

    private sealed class ColumnLabelHolder
    {
        public string Label = null!;
    }
}
