namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names the column and row actions save their settings under (the names their Transformations
    /// versions write, so that both read the same project files).
    /// </summary>
    public static class XmlConstants
    {
        public const string ElementNames = "names";
        public const string ElementPositionRules = "rules";
        public const string ElementIgnoreColumnNames = "ignorecols";

        /// <summary>
        /// The regular expression of the regular expression action.
        /// </summary>
        public const string ElementValue = "regexp";
        public const string ElementDefaultValue = "nonevalue";

        public const string AttributeColumnName = "col";
        public const string AttributeNewColumnName = "newcol";
        public const string AttributeIsCaseInsensitive = "casecond";
        public const string AttributeMode = "opmode";
        public const string AttributeCaptureMode = "opaccuracy";
        public const string AttributeValueNotFoundOption = "opnone";
        public const string AttributeRemoveTop = "optop";
        public const string AttributeRemoveBetweenFirstAndLastNonEmpty = "opfirstlast";
        public const string AttributeRemoveBottom = "opbottom";
    }
}
