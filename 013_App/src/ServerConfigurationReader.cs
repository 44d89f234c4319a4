using System.Collections.Generic;
using Morph.CSContracts.ServerLink;

/// <summary>
/// Holds the server link settings that have been read, with the loaded flag starting as false.
/// </summary>
internal sealed class ServerConfigurationReader
{
    private bool m_loaded;
    private KeyLeaseState m_keyLeaseState;
    /// <summary>
    /// Text fields start empty rather than null.
    /// </summary>
    private string m_serverUrl = string.Empty;
    private string m_userName = string.Empty;
    private string m_workspace = string.Empty;
    private List<string> m_names = new List<string>();
    private ServerLinkCollection m_serverLinks = new ServerLinkCollection();
    private ConnectionOptions m_connectionOptions = new ConnectionOptions();

    public ServerConfigurationReader()
    {
    }
}
