/*
 * Holds one column's name, selection and missing flags, an optional column type and a position.
 * The constructor sets all five, and they can be changed later through properties or get/set
 * method pairs that do no checking. DisplayColumnName formats the name through FormatAsMissing
 * using IsMissing, and ToString returns only the name.
 */
using Morph.CSContracts.Util;
using Morph.DataServices;

internal sealed class ColumnTypeItem
{
    private string _columnName = string.Empty;
    private bool _isSelected;
    private bool _isMissing;
    /// <summary>
    /// Null means no column type has been set.
    /// </summary>
    private ColumnType? _columnType;
    /// <summary>
    /// The position passed to the constructor as index, read through GetPosition and replaced
    /// through SetPosition.
    /// </summary>
    private int _index;

    public ColumnTypeItem(string columnName, bool isSelected, bool isMissing, ColumnType? columnType, int index)
    {
        ColumnName = columnName;
        IsSelected = isSelected;
        IsMissing = isMissing;
        SetColumnType(columnType);
        SetPosition(index);
    }

    public string ColumnName
    {
        get
        {
            return _columnName;
        }
        set
        {
            _columnName = value;
        }
    }

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value;
        }
    }

    public bool IsMissing
    {
        get
        {
            return _isMissing;
        }
        set
        {
            _isMissing = value;
        }
    }

    public ColumnType? GetColumnType()
    {
        return _columnType;
    }

    public void SetColumnType(ColumnType? columnType)
    {
        _columnType = columnType;
    }

    public int GetPosition()
    {
        return _index;
    }

    public void SetPosition(int index)
    {
        _index = index;
    }

    public string DisplayColumnName => ColumnName.FormatAsMissing(IsMissing);

    public override string ToString()
    {
        return ColumnName;
    }
}
