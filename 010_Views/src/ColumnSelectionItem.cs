/*
 * Holds one selectable column with its display and database names and its selection and missing
 * flags. The shown name is built through FormatAsMissing from IsMissing.
 */
using Morph.CSContracts.Util;

internal class ColumnSelectionItem
{
    public ColumnSelectionItem(string columnName, string dbColumnName, bool isSelected, bool isMissing, int index)
    {
        ColumnName = columnName;
        DbColumnName = dbColumnName;
        IsSelected = isSelected;
        IsMissing = isMissing;
    }

    public string ColumnName { get; set; } = string.Empty;

    public string DbColumnName { get; set; } = string.Empty;

    public bool IsSelected { get; set; }

    public bool IsMissing { get; set; }

    public string DisplayColumnName => ColumnName.FormatAsMissing(IsMissing);

    public override string ToString()
    {
        // Joins the two names with a single space, e.g. "Price price_col".
        return ColumnName + " " + DbColumnName;
    }
}
