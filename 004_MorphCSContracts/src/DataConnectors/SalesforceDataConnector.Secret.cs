namespace Morph.CSContracts.DataConnectors
{
    public partial class SalesforceDataConnector
    {
        /// <summary>
        /// The key the client secret is kept under in the connector XML (its "Password" attribute).
        /// </summary>
        private const string _secretPrefix = "_Sf_P";
    }
}
