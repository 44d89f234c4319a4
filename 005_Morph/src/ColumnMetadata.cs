/*
 * Plain mutable holder that pairs a Field with an optional name, a PowerBiColumnType and an
 * optional format string. It does no validation, and the default constructor leaves every value at
 * its default until the setters are called.
 */
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.DataDrivers.PowerBi;

internal sealed class ColumnMetadata
{
    private Field _column;

    private string? _name;

    private PowerBiColumnType _columnType;

    private string? _format;

    public ColumnMetadata()
    {
    }

    public Field GetColumn()
    {
        return this._column;
    }

    public void SetColumn(Field column)
    {
        this._column = column;
    }

    public string? GetName()
    {
        return this._name;
    }

    public void SetName(string? name)
    {
        this._name = name;
    }

    public PowerBiColumnType GetColumnType()
    {
        return this._columnType;
    }

    public void SetColumnType(PowerBiColumnType columnType)
    {
        this._columnType = columnType;
    }

    public string? GetFormat()
    {
        return this._format;
    }

    public void SetFormat(string? format)
    {
        this._format = format;
    }
}
