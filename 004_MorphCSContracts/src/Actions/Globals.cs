namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML element (XmlName) and attribute (AttrName) names, the second table's attribute name and the text before a row number taken from a column's first value, of PeekAction, PivotAction, PlaySoundAction, PowerBiCommandAction: Save writes and ReadOverride reads each under the same constant.
    /// </summary>
    public static class Globals
    {
        public const string AttrNameAggregation = "Aggregation";
        public const string AttrNameColumnName2 = "ColumnName2";
        public const string AttrNameColumnOrder = "ColumnOrder";
        public const string AttrNameCommandType = "CommandType";
        public const string AttrNameCustomSound = "CustomSound";
        public const string AttrNameDataColumnName = "DataColumnName";
        public const string AttrNameLabelsColumnName = "LabelsColumnName";
        public const string AttrNamePreserveFormatting = "PreserveFormatting";
        public const string AttrNameSystemSound = "SystemSound";
        public const string AttrNameUseAggregation = "UseAggregation";
        public const string AttrNameUseLastRow = "UseLastRow";
        public const string FormatInteger = TypifiedNumber.FirstValueText;
        public const string PropName_Table2 = "Table2";
        public const string XmlNameCommand = "Command";
        public const string XmlNameDataConnectorDefinition = "DataConnectorDefinition";
        public const string XmlNameFilePath = "FilePath";
        public const string XmlNameRowNumber = "RowNumber";
    }
}
