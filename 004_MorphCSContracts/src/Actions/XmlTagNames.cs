namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML element and attribute names of ExportGoogleSheetsAction, ExportPlainTextAction, ExportPowerBiAction, ExportPowerBiColumn: Save writes and ReadOverride reads each under the same constant.
    /// </summary>
    public static class XmlTagNames
    {
        public const string BatchSize = "BatchSize";
        public const string ColumnName = "ColumnName";
        public const string CreateDatasetnIfDoesntExist = "CreateDatasetnIfDoesntExist";
        public const string DecimalSeparator = "DecimalSeparator";
        public const string DontWriteBom = "DontWriteBom";
        public const string ExistingSpreadsheetDefinition = "ExistingSpreadsheetDefinition";
        public const string ExportFailureOption = "ExportFailureOption";
        public const string ExportMode = "ExportMode";
        public const string FileExistsOption = "FileExistsOption";
        public const string Mode = "Mode";
        public const string Name = "Name";
        public const string NewSpreadsheetDefinition = "NewSpreadsheetDefinition";
        public const string PreserveFormatting = "PreserveFormatting";
        public const string Type = "Type";
        public const string UpdateTableColumnSet = "UpdateTableColumnSet";
        public const string WriteColumnHeader = "WriteColumnHeader";
    }
}
