/*
 * Holds one Parquet export column as a bindable row, with its name, type and nullability, UTC and
 * unsigned flags, plus whether it is selected and whether it is missing. One constructor takes a
 * bare name and a given selection, and the other copies an ExportApacheParquetColumn and starts
 * selected. Only IsSelected raises PropertyChanged. ToExportColumn turns the row back into an
 * export column.
 */
using System.ComponentModel;

using Morph.CSContracts;
using Morph.CSContracts.Actions;

internal sealed class ParquetColumnItem : INotifyPropertyChanged
{
    private ApacheParquetColumnType type;
    private bool canBeNull;
    private bool isAdjustedToUTC;
    private bool unsigned;
    private bool isMissing;
    private bool isSelected;
    private string columnName = string.Empty;

    /// <summary>
    /// Type keeps its default enum value and the three format flags stay false.
    /// </summary>
    public ParquetColumnItem(string columnName, bool isSelected, bool isMissing)
    {
        ColumnName = columnName;
        IsSelected = isSelected;
        IsMissing = isMissing;
    }

    public ParquetColumnItem(ExportApacheParquetColumn parquetColumn, bool isMissing)
    {
        ColumnName = parquetColumn.Name;
        Type = parquetColumn.Type;
        CanBeNull = parquetColumn.CanBeNull;
        IsAdjustedToUTC = parquetColumn.IsAdjustedToUTC;
        Unsigned = parquetColumn.Unsigned;
        IsSelected = true;
        IsMissing = isMissing;
    }

    public string ColumnName { get { return columnName; } set { columnName = value; } }
    public ApacheParquetColumnType Type { get { return type; } set { type = value; } }
    public bool CanBeNull { get { return canBeNull; } set { canBeNull = value; } }
    public bool IsAdjustedToUTC { get { return isAdjustedToUTC; } set { isAdjustedToUTC = value; } }
    public bool Unsigned { get { return unsigned; } set { unsigned = value; } }
    public bool IsMissing { get { return isMissing; } set { isMissing = value; } }
    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            // Assigning the same value raises nothing, so re-setting a checkbox does not notify
            // listeners.
            if (isSelected != value)
            {
                isSelected = value;
                // The property name reported to listeners is resolved from resources rather than
                // written inline.
                RaisePropertyChanged(ResourceStrings.ResolveString(548613672));
            }
        }
    }

    public override string ToString()
    {
        return ColumnName;
    }

    /// <summary>
    /// IsSelected and IsMissing are not carried over, so callers decide which rows to export.
    /// </summary>
    public ExportApacheParquetColumn ToExportColumn()
    {
        return new ExportApacheParquetColumn(ColumnName, Type)
        {
            CanBeNull = CanBeNull,
            IsAdjustedToUTC = IsAdjustedToUTC,
            Unsigned = Unsigned
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(PropertyChangedEventArgs e)
    {
        // With no subscribers the null-conditional call does nothing.
        PropertyChanged?.Invoke(this, e);
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
