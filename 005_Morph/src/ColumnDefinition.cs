/// <summary>
/// Holds one column's name, width, data type, scale and role. IsRoleKey and IsRoleValue compare
/// Role with two looked-up strings using ordinal, case-sensitive string equality, so a role that
/// differs in case or spacing matches neither.
/// </summary>
internal struct ColumnDefinition
{
    public string ColumnName;

    public int ColumnWidth;

    public string DataType;

    public int Scale;

    public string Role;

    public ColumnDefinition(string columnName, int columnWidth, string dataType, int scale, string role)
    {
        ColumnName = columnName;
        ColumnWidth = columnWidth;
        DataType = dataType;
        Scale = scale;
        Role = role;
    }

    public bool IsRoleKey()
    {
        return Role == StringResolver.Lookup(-1523369565);
    }

    public bool IsRoleValue()
    {
        return Role == StringResolver.Lookup(-1523369580);
    }
}
