namespace Morph.CSContracts.DataConnectors;

public partial class TableauOnlineDataConnector : TableauDataConnectorBase
{
    /// <summary>
    /// Tableau Cloud is reached over HTTPS only, at https://{zone}.online.tableau.com.
    /// </summary>
    internal const string Protocol = "https";
    internal const string HostBase = "online.tableau.com";
}
