/*
 * Finds the smallest and largest numeric values in one named column of a dataset. The column index
 * is looked up once in the constructor. CalculateRange scans every row through GetNumberValue,
 * which yields null for anything that is not a number cell, and stores the bounds for GetMinimum
 * and GetMaximum.
 */
using Morph.FSContracts;
using System.Linq;

internal sealed class ColumnRangeCalculator
{
    private readonly IDataset _dataset;
    private readonly int _columnIndex;
    private decimal? _minimum;
    private decimal? _maximum;
    private int _rowCount;
    private readonly string _columnName = string.Empty;

    public ColumnRangeCalculator(IDataset dataset, string columnName)
    {
        _dataset = dataset;
        _columnName = columnName;
        // IndexOf gives -1 when no field has this name, and GetNumberValue then returns null for
        // every row.
        _columnIndex = _dataset.FieldNames.ToList().IndexOf(_columnName);
        // The row count is captured once here, while CalculateRange reads the dataset's current
        // Length instead.
        SetRowCount(_dataset.Length);
    }

    public decimal? GetMinimum()
    {
        return _minimum;
    }

    public void SetMinimum(decimal? value)
    {
        _minimum = value;
    }

    public decimal? GetMaximum()
    {
        return _maximum;
    }

    public void SetMaximum(decimal? value)
    {
        _maximum = value;
    }

    public int GetRowCount()
    {
        return _rowCount;
    }

    private void SetRowCount(int value)
    {
        _rowCount = value;
    }

    public decimal? GetNumberValue(int row)
    {
        if (_dataset == null || string.IsNullOrEmpty(_columnName) || _columnIndex < 0)
        {
            return null;
        }

        var cell = _dataset.RefCell(_columnIndex, row);
        if (cell.IsNumber)
        {
            return ((Cell.Number)cell).Item;
        }

        return null;
    }

    public void CalculateRange()
    {
        SetMinimum(null);
        SetMaximum(null);
        if (_dataset == null)
        {
            return;
        }

        for (int row = 0; row < _dataset.Length; row++)
        {
            var value = GetNumberValue(row);
            if (!value.HasValue)
            {
                continue;
            }

            // A comparison against a null bound is false, so the HasValue check is what seeds the
            // first value. Example: the cells 5, text, -2, 9 give a minimum of -2 and a maximum of
            // 9. A column with no numbers leaves both bounds null.
            if (!GetMinimum().HasValue || value < GetMinimum())
            {
                SetMinimum(value);
            }

            if (!GetMaximum().HasValue || value > GetMaximum())
            {
                SetMaximum(value);
            }
        }
    }
}
