namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Texts and XML names of the ServiceNow table import command: property names for validation messages,
    /// the words of its description and documentation, and the names it reads and writes.
    /// </summary>
    internal static class CSTextResources
    {
        // Property names and messages
        public const string ImportServiceNow_TableCountName = "Table name";
        public const string ImportServiceNow_NoSelectedFields = "No fields are selected.";
        public const string Import_TopRows_Count_NameProper = "Number of rows";

        // Description
        public const string ImportServiceNow_ImportingTable = "Import ";
        public const string ImportServiceNow_TablePropertyName = "table ";
        public const string Dataset_SingularText = "\"";
        public const string DataConnector_Period = " from ";

        // The column of row ids
        public const string IdColumnName = "sys_id";

        // XML names
        public const string ImportServiceNow_TablePropertyName_XML = "TableName";
        public const string ImportServiceNow_ServiceNowFiltersProperty = "Filters";
        public const string ImportServiceNow_FieldMappingsProperty = "Fields";
        public const string ImportSelectedFields = "ImportSelectedFields";
        public const string ImportOnlyTopRows = "ImportOnlyTopRows";
        public const string ImportOnlyTopRows_Count = "TopRowsCount";
        public const string ImportIncludeRowIdsColumn = "IncludeRowIdsColumn";

        // Documentation
        public const string TableImport_ImportingFromTable = "Import the table \"";
        public const string TableImport_FromTable = "\".";
        public const string CommandDocumentation_SharedKeyword = "shared";
        public const string CommandDocumentation_EmbeddedKeyword = "embedded";
        public const string CommandDocumentation_UsingConnection = " The connection is made through the ";
        public const string CommandDocumentation_DataConnector = " data connector";
        public const string CommandDocumentation_SuppliedViaParameter = " ";
        public const string CommandDocumentation_DataConnector_Named = " data connector ";
        public const string CommandDocumentation_ParameterReference = " given by the parameter ";
        public const string ImportServiceNow_SelectFields = ". Only these fields are imported";
        public const string ImportServiceNow_SelectTableFields = ". All fields of the table are imported.";
        public const string ImportServiceNow_Filters_Header = "The rows are filtered by:";
        public const string ImportTableTop_FirstRows = "Only the first ";
        public const string Import_Table_Rows = "row";
        public const string Import_All_Rows = "{0} given by the first value in";
        public const string ImportTableTop_FromSource = " are imported.";
        public const string ImportTableTop_IncludeRowIdsColumn = "A column with the row ids (sys_id) is added.";
    }
}
