namespace Morph.CSContracts
{
    public static partial class Strings
    {
        /// <summary>
        /// MicrosoftDataverseAttributes: the attribute's XML name and the element name of an attribute item.
        /// </summary>
        public const string NAME = "Name";
        public const string SALESFORCE_ATTRIBUTE = "Attribute";

        /// <summary>
        /// PowerBiWorkspaceDefinition: the label of the shared workspace name.
        /// </summary>
        public const string SharedWorkspaceName = "Shared workspace name";

        /// <summary>
        /// The end of a sentence.
        /// </summary>
        public const string Dot = ".";

        // TrimTableAction: XML names (RowCount is also the count's label).
        public const string RowCount = "RowCount";
        public const string RemoveRows = "RemoveRows";
        public const string ProcessBottomRows = "ProcessBottomRows";

        // TrimTableAction: messages and texts.
        public const string Integer = "The number of rows must be a whole number not less than 0.";
        public const string RemoveTheFirstOr = "Remove ";
        public const string KeepTheFirstOr = "Keep ";
        public const string TopRows = "top ";
        public const string BottomRows = "bottom ";
        public const string Row = "row";
        public const string Rows = "{0} given by the first value in";
        public const string TrimTheTableByAction = "Trim the table: ";
        public const string RowCountOfColumn = "as many ";
        public const string ForTheFirstRowOfColumn = " rows as the first value of ";

        // UnpivotAction: XML names (also the column names' labels).
        public const string LabelsColumnName = "LabelsColumnName";
        public const string DataColumnName = "DataColumnName";
        public const string ExceptColumnNames = "ExceptColumnNames";

        // UnpivotAction: description and documentation texts.
        public const string DoNotUnpivot = "Unpivot columns";
        public const string Columns = ", except columns: ";
        public const string AndSave = ", and save column names into ";
        public const string Labels = "Labels";
        public const string ColumnName = " and values into ";
        public const string Data = "Data";
        public const string UnpivotColumnsExceptTheFirst = "Unpivot columns, putting column names into ";
        public const string LabelsSquareBracket = "[Labels]";
        public const string ColumnToContainColumnNamesAndColumn = " and the values into ";
        public const string DataSquareBracket = "[Data]";
        public const string ToContainTheValuesOfTheColumns = "";
        public const string SkippingTwo = ", except the following columns:";
    }
}
