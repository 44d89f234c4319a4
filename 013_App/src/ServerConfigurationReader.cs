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

    /// <summary>
    /// Reads the desktop configuration file that the launcher shares with the desktop (TordaNix.config.xml in the
    /// desktop data folder, Morph.Global.ConfigurationFilePath): its licence mode and key file, server links and
    /// network (SSL) settings. A missing file leaves the defaults: no key and no server link.
    /// </summary>
    public void LoadConfiguration()
    {
        var configuration = new Morph.DesktopConfiguration();
        configuration.Read(Morph.Global.ConfigurationFilePath);
        m_keyLeaseState = (KeyLeaseState)configuration.LicenseMode;
        m_licenseKeyFilePath = configuration.LicenseKeyFilePath ?? string.Empty;
        m_serverLinks = configuration.ServerLinks;
        m_connectionOptions = ConnectionOptions.FromSslConfiguration(configuration.SslManagerConfiguration);
        m_loaded = true;
    }

    /// <summary>
    /// The licence key file the configuration names, when its licence mode is to use a key; empty otherwise.
    /// </summary>
    public string ReadLicenseKey()
    {
        EnsureLoaded();
        return m_keyLeaseState == KeyLeaseState.UseKey ? m_licenseKeyFilePath : string.Empty;
    }

    /// <summary>
    /// The selected server link, when the licence is leased from a server; null otherwise.
    /// </summary>
    public ServerLink ReadServerLink()
    {
        EnsureLoaded();
        return m_keyLeaseState == KeyLeaseState.Lease ? m_serverLinks.SelectedServerLink : null;
    }

    /// <summary>
    /// The selected server link of the configuration, whatever the licence mode; null when no link is configured
    /// (ConnectionRequest).
    /// </summary>
    public ServerLink ReadSelectedServerLink()
    {
        EnsureLoaded();
        return m_serverLinks.SelectedServerLink;
    }

    /// <summary>
    /// The server links of the configuration (ConnectionRequest.GetCurrentServer picks the launcher's own one among
    /// them; ServerLinkDialog lists their spaces).
    /// </summary>
    public ServerLinkCollection ReadServerLinks()
    {
        EnsureLoaded();
        return m_serverLinks;
    }

    public ConnectionOptions ReadNetworkSettings()
    {
        EnsureLoaded();
        return m_connectionOptions;
    }

    private void EnsureLoaded()
    {
        if (!m_loaded)
        {
            LoadConfiguration();
        }
    }

    private string m_licenseKeyFilePath = string.Empty;
}
