namespace Views
{
    /// <summary>
    /// One row of a column mapping list (ColumnMappingControl, ColumnMappingView, ListDataSelectControl): a source
    /// column, the database column it is written to, whether the row is mapped (its check box), whether its source
    /// column is missing from the input, and the source column's position in the input (-1 where there is none).
    /// </summary>
    internal sealed class ColumnMappingItem
    {
        public ColumnMappingItem(string columnName, string dbColumnName, bool isSelected, bool isMissing, int index)
        {
            ColumnName = columnName;
            DbColumnName = dbColumnName;
            IsSelected = isSelected;
            IsMissing = isMissing;
            Index = index;
        }

        public string ColumnName { get; }

        public string DbColumnName { get; set; }

        public bool IsSelected { get; set; }

        public bool IsMissing { get; }

        public int Index { get; }
    }
}
