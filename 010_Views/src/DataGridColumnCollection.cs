/*
 * A list of grid columns tied to one grid host and one width ratio. Each column gets the current
 * grid and ratio as it is inserted. Changing either one later pushes the new value to every column
 * already in the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Morph.Controls.DataGrid;
using Views;

internal sealed class DataGridColumnCollection : Collection<DataGridColumn>
{
    private GridHostControl _grid;
    private double _widthAdjustmentRation = 1.0;

    public DataGridColumnCollection(GridHostControl grid)
    {
        _grid = grid;
    }

    public GridHostControl GetGrid()
    {
        return _grid;
    }

    public void SetGrid(GridHostControl grid)
    {
        _grid = grid;

        foreach(var column in this)
            column.DataGrid = _grid;
    }

    public void AddColumn(string name, int maximumWidth)
    {
        Add(new DataGridColumn(name, maximumWidth));
    }

    /// <summary>
    /// Null when no column has the name. SingleOrDefault throws if two columns share it.
    /// </summary>
    public DataGridColumn FindColumn(string name)
    {
        return this.SingleOrDefault(c => c.Name == name);
    }

    public bool ContainsColumn(string name)
    {
        return FindColumn(name) is not null;
    }

    public void SetWidthRatio(double ratio)
    {
        _widthAdjustmentRation = ratio;

        foreach(var column in this)
            column.WidthAdjustmentRatio = _widthAdjustmentRation;
    }

    /// <summary>
    /// Collection&lt;T&gt;.Add and Insert route through here, so columns added by AddColumn or Add
    /// get the grid and ratio too.
    /// </summary>
    protected override void InsertItem(int index, DataGridColumn item)
    {
        item.DataGrid = _grid;
        item.WidthAdjustmentRatio = _widthAdjustmentRation;
        base.InsertItem(index, item);
    }
}
