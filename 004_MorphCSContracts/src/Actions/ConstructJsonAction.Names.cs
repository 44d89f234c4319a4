namespace Morph.CSContracts.Actions
{
    public partial class ConstructJsonAction
    {
        /// <summary>
        /// The property names the settings are validated under.
        /// </summary>
        private static class PropertyDisplayNames
        {
            public const string ColumnName = "Column name";
        }

        private const string EmptyGroupColumns = "No column to group by is selected.";

        /// <summary>
        /// Description and documentation texts.
        /// </summary>
        private const string ConstructJsonColumn = "Construct JSON in column ";

        private const string JsonOneRow = " (one object per row)";

        private const string ConstructJsonMultiple = "Construct JSON from all rows";

        private const string whichContains = ", which contains one JSON object per row. ";

        private const string matchingColumnNames = "Property names are the column names. ";

        private const string SingleObjectsInArray = "A single object is put into an array. ";

        private const string SingleObjectsNotInArray = "A single object is not put into an array. ";

        private const string ConstructJsonMultipleForDescription = "Construct one JSON from all rows. ";

        private const string ExcludeNull = "Null values are left out of arrays. ";

        private const string putIntoOneJSON = "Rows with the same values in the following columns are put into one JSON:";
    }
}
