namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Names of the export steps (ExportGoogleSheetsAction, ExportPlainTextAction, ExportPowerBiAction): XML element
    /// names their Save writes and ReadOverride reads back (each must stay a valid XML name), and the labels their
    /// validation, descriptions and documentation show.
    /// </summary>
    public static class UINameTable
    {
        // XML element names, also used as property labels.
        public const string DataConnector = "DataConnector";
        public const string WorkspaceDefinition = "WorkspaceDefinition";
        public const string DatasetName = "DatasetName";
        public const string TableName = "TableName";
        public const string Columns = "Columns";
        public const string FileName = "FileName";
        public const string Encoding = "Encoding";

        // Labels.
        public const string DataDestination = "Data destination";
        public const string FileDestination = "File destination";
        public const string TextEncoding = "text encoding";
        public const string NameNotSet = "(name not set)";
        public const string ColumnName = "Column name";
        public const string ColumnType = "Type";
    }
}
