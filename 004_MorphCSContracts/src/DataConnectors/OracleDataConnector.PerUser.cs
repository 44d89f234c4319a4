namespace Morph.CSContracts.DataConnectors;

public partial class OracleDataConnector
{
    /// <summary>
    /// True when the connector's settings refuse per-user credentials (integrated security or a
    /// proxy user, see IsPerUserRefused): the capsule router forbids per-user credentials whenever
    /// it is set.
    /// </summary>
    public bool PerUserCredentials => IsPerUserRefused(IntegratedSecurity, UseProxyUser);
}
