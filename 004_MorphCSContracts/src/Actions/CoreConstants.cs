namespace Morph.CSContracts.Interfaces
{
    /// <summary>
    /// Action category names and the XML element and attribute names that the import actions
    /// (plain text, Power BI, Pipedrive) save their settings under.
    /// </summary>
    public static class CoreConstants
    {
        public const string ACTION_CATEGORY_IMPORT = "Import";
        public const string ACTION_CATEGORY_IMPORT_APP = "App/Cloud";
        public const string ACTION_CATEGORY_IMPORT_FILE = "File";

        public const string TAG_DATA_CONNECTOR_DEFINITION = "DataConnectorDefinition";
        public const string TAG_INPUT_FILE_DEFINITION = "InputFileDefinition";
        public const string TAG_TEXT_ENCODING = "TextEncoding";
        public const string TAG_WORKSPACE_DEFINITION = "WorkspaceDefinition";
        public const string TAG_SEMANTIC_MODEL_NAME = "SemanticModelName";
        public const string TAG_TABLE_NAME = "TableName";
        public const string TAG_TOP_ROWS = "TopRows";
        public const string TAG_CUSTOM_DAX_QUERY = "CustomDaxQuery";
        public const string TAG_FILTER_NAME = "FilterName";
        public const string TAG_ATTRIBUTES = "Attributes";

        public const string ATTRIBUTE_MODE = "Mode";
        public const string ATTRIBUTE_IMPORT_MODE = "ImportMode";
        public const string ATTRIBUTE_COLUMN_NAME = "ColumnName";
        public const string ATTRIBUTE_USE_TOP_ROWS = "UseTopRows";
        public const string ATTRIBUTE_ENTITY = "Entity";
        public const string ATTRIBUTE_IMPORT_DEALS_OPTION = "ImportDealsOption";
        public const string ATTRIBUTE_IMPORT_ALL_ATTRIBUTES = "ImportAllAttributes";

        public const string DAX = "DAX";
    }
}
