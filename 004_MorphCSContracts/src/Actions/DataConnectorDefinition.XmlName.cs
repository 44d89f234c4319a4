namespace Morph.CSContracts.DataConnectors
{
    public partial class DataConnectorDefinition
    {
        /// <summary>
        /// The element name under which an action keeps its data connector definition.
        /// </summary>
        public const string DataConnectorProperty = "DataConnector";

        /// <summary>
        /// The property name a data connector definition's validation messages give.
        /// </summary>
        public const string FancyParameterName = "Data connector";
    }
}
