namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML attribute names of the parse steps (ParseJsonAction, ParseXmlAction): Save writes and ReadOverride
    /// reads each under the same constant.
    /// </summary>
    public static class XmlAttributes
    {
        public const string ColumnName = "ColumnName";
        public const string ColumnNames = "ColumnNames";
        public const string DecimalSeparator = "DecimalSeparator";
        public const string DontDeleteOriginalColumn = "DontDeleteOriginalColumn";
        public const string DtdProcessing = "DtdProcessing";
        public const string ParseAllPaths = "ParseAllPaths";
        public const string ParseAllProperties = "ParseAllProperties";
        public const string ParsingMode = "ParsingMode";
        public const string ThousandSeparator = "ThousandSeparator";
        public const string ValueTypes = "ValueTypes";
    }

    /// <summary>
    /// XML element names of the parse steps (ParseJsonAction, ParseXmlAction).
    /// </summary>
    public static class XmlElements
    {
        public const string JsonPath = "JsonPath";
        public const string JsonProperties = "JsonProperties";
        public const string Path = "Path";
        public const string Paths = "Paths";
    }
}
