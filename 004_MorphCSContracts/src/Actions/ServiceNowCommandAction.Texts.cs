namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts of the ServiceNow command action: property names for validation messages, the errors it reports and
    /// the words of its description.
    /// </summary>
    internal static class ErrorStringConstants
    {
        public const string ColumnMappingCollectionRequired = "At least one column mapping is required.";
        public const string ServiceNowColumnNameMissing = "ServiceNow field name";
        public const string ServiceNowDestinationColumnAlreadyUsed = "ServiceNow field";
        public const string UnknownActionSubtype = "Unknown ServiceNow command type.";
        public const string DataConnectorProperties = "Data connector";
        public const string Table = "table ";
        public const string TableName = "Table name";
        public const string From = " in ";
        public const string TablesMissing = "The table is not specified.";
    }

    /// <summary>
    /// XML names the ServiceNow command action reads and writes.
    /// </summary>
    internal static class CommandActionConstants
    {
        public const string DataConnectorDefinitionElement = "DataConnector";
        public const string TableNameElement = "TableName";
        public const string CommandAttribute = "CommandType";
        public const string CommandTypeElement = "Command";
    }

    /// <summary>
    /// Sentences of the ServiceNow command action's documentation.
    /// </summary>
    internal static class GlobalConstants
    {
        public const string UpdateRecordsIn = "Update records in ";
        public const string DeleteRecordsIn = "Delete records in ";
        public const string UpdateOrDeleteRecordsIn = "Update or delete records in a ServiceNow table.";
        public const string Period = ".";
    }
}
