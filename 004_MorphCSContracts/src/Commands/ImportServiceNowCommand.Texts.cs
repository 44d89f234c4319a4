namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Words of the ServiceNow list commands' documentation: where the data connector stands and the link
    /// folder of the data connectors.
    /// </summary>
    internal static class DocumentationConstants
    {
        public const string k_Shared = " Shared";
        public const string k_This = " This";
        public const string k_DataConnectors = " data connectors";
    }

    /// <summary>
    /// The XML element name of the table name of the ServiceNow list-fields command.
    /// </summary>
    internal static class ReadWriteXmlUtil
    {
        public const string k_word = "TableName";
    }
}
