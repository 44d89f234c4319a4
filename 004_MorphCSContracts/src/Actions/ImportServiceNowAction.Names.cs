namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The XML names the ServiceNow import action reads and writes, and the texts its list commands describe
    /// themselves with.
    /// </summary>
    public partial class ImportServiceNowAction
    {
        private const string DataConnectorElementName = "DataConnector";
        private const string CommandTypeAttributeName = "CommandType";
        private const string ReadCommandElementName = "Command";

        public const string k_Tables = "List tables";
        public const string k_TableFields = "List fields of table";
        public const string k_TableName = "Table name";
    }
}
