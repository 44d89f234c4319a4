namespace Morph.CSContracts.DataConnectors;

public partial class PostgreSqlDataConnector
{
    /// <summary>
    /// This connector reaches PostgreSQL through Npgsql, a .NET driver, never through a Java driver, so it
    /// always reports that it has none; the capsule router then withholds per-user credentials.
    /// </summary>
    public bool DoesNotHaveJavaDriver()
    {
        return true;
    }
}
