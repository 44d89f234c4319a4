namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Whether the Oracle identifier is a service name or a SID.
    /// </summary>
    public enum OracleIdentifierType
    {
        ServiceName,
        SID
    }
}
