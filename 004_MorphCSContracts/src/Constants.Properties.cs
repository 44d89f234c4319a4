namespace Morph.CSContracts
{
    // Display names and descriptions the column properties of several actions share; the texts are made from
    // the member names. A property's own words follow a description (PropertyDescription's second argument).
    public static partial class Constants
    {
        public const string ColumnNameDisplayName = "Column name";
        public const string ColumnNamesDisplayName = "Column names";
        public const string ColumnNameDescriptionNew = "The name of the new column.";
        public const string ColumnNamesDescriptionMultiple = "The names of the columns; required ";
    }
}
