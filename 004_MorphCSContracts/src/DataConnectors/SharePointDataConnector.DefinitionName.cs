namespace Morph.CSContracts.DataConnectors
{
    public partial class SharePointDataConnector
    {
        /// <summary>
        /// The element the SharePoint actions keep their connector definition in (the name most actions use).
        /// </summary>
        public const string DataConnectorDefinitionName = "DataConnectorDefinition";
    }
}
