namespace Morph.CSContracts.DataConnectors;

public partial class OdbcDataConnector
{
    /// <summary>
    /// True when the connector's settings refuse per-user credentials (see IsPerUserRefused): the
    /// capsule router forbids per-user credentials whenever it is set.
    /// </summary>
    public bool PerUserCredentials => IsPerUserRefused(AuthenticationType);
}
