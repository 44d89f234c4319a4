namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// How the Oracle connector finds its database: host, port and identifier, or a TNS name.
    /// </summary>
    public enum OracleConnectionType
    {
        Basic,
        TNS
    }
}
