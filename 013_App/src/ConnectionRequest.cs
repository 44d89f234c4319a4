using Morph.CSContracts.ServerLink;

/// <summary>
/// The server and space the launcher talks to: the selected server link of the configuration (AppState loads it
/// through ServerConfigurationReader), and the space identifier its connections are opened for
/// (ServerConnectionHolder, LauncherServerConnectionProvider).
/// </summary>
internal static class ConnectionRequest
{
    /// <summary>
    /// The selected server link; null when no server is configured (the SSL settings then come from the local
    /// network settings).
    /// </summary>
    public static ServerLink GetServerConfiguration()
    {
        ServerLink serverLink = AppState.GetServerConfigurationReader()?.ReadSelectedServerLink();
        return serverLink != null && serverLink.IsConfigured ? serverLink : null;
    }

    /// <summary>
    /// The selected space on the selected server; ServerSpaceIdentifier.None when no server is configured.
    /// </summary>
    public static ServerSpaceIdentifier GetCurrent()
    {
        return GetServerConfiguration()?.GetSpaceId() ?? ServerSpaceIdentifier.None;
    }
    /// <summary>
    /// The server link of a launcher run (RunSessionTabItem hands it to the run command): a connection factory for the
    /// selected space of the configured server, or none when no server is configured (as the desktop's
    /// ServerLinkManager.GetServerLinkType makes it from its own link and connection provider).
    /// </summary>
    public static Morph.Engine.ServerLinkType CreateDefault()
    {
        ServerLink serverLink = GetServerConfiguration();
        return serverLink != null
            ? Morph.Engine.ServerLinkType.NewConnectionFactory(ServerConnectionHolder.GetConnectionService().GetFactory(serverLink.GetSpaceId()))
            : Morph.Engine.ServerLinkType.None;
    }

    /// <summary>
    /// The server link the launcher works with, which its status bar describes (App.Controls.MainWindow): the
    /// desktop's selected link while the launcher follows the desktop's link (Configuration.UseDefaultServerLink),
    /// otherwise the desktop's link of the host and port the launcher configuration names, on the space it names (as
    /// the older launcher's ServerLinkManager picks it; here on a copy, so that the desktop's link keeps its own
    /// space). Null when no such link is configured.
    /// </summary>
    public static ServerLink GetCurrentServer()
    {
        if (AppState.GetConfiguration().UseDefaultServerLink)
        {
            return GetServerConfiguration();
        }

        ServerLink serverLink = AppState.GetServerConfigurationReader()?.ReadServerLinks().Find(AppState.GetConfiguration().ServerHostAndPort);
        if (serverLink == null)
        {
            return null;
        }

        serverLink = serverLink.Clone();
        serverLink.SelectedSpaceName = AppState.GetConfiguration().SpaceName;
        return serverLink.IsConfigured ? serverLink : null;
    }
}
