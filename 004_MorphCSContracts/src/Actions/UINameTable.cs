namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Names of the export steps' properties (ExportPlainTextAction): FileName and Encoding are also the XML
    /// element names Save writes and ReadOverride reads back, so they must stay valid XML names; the others are
    /// the labels validation and documentation show.
    /// </summary>
    public static class UINameTable
    {
        // XML element names, also used as property labels.
        public const string FileName = "FileName";
        public const string Encoding = "Encoding";

        // Labels.
        public const string ColumnName = "column";
        public const string FileDestination = "file destination";
        public const string TextEncoding = "text encoding";
    }
}
