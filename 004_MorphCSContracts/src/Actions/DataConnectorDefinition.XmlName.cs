namespace Morph.CSContracts.DataConnectors
{
    public partial class DataConnectorDefinition
    {
        /// <summary>
        /// The element name under which an action keeps its data connector definition.
        /// </summary>
        public const string DataConnectorProperty = "DataConnector";
    }
}
