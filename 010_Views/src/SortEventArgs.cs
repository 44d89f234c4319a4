/*
 * Event data naming the column to sort by and the direction to sort in.
 */
using System;
using System.ComponentModel;

public sealed class SortEventArgs : EventArgs
{
    private string _columnName = string.Empty;
    private ListSortDirection _direction;

    /// <summary>
    /// The column name is stored as given, so a null argument replaces the empty-string default.
    /// </summary>
    public SortEventArgs(string columnName, ListSortDirection direction)
    {
        SetColumnName(columnName);
        SetDirection(direction);
    }

    public string GetColumnName() => _columnName;
    public void SetColumnName(string columnName) => _columnName = columnName;

    public ListSortDirection GetDirection() => _direction;
    public void SetDirection(ListSortDirection direction) => _direction = direction;
}
