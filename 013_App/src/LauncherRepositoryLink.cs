using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;
using Morph.Server.Sdk.Model;

/// <summary>
/// The launcher's side of the desktop's connector repository link (AppState.GetServerLink): where the desktop keeps
/// its shared data connectors, read from the configuration file both programs share, as the older launcher read it
/// (its DesktopConfiguration.ReadRepositorySettings): a repository on the server of the desktop's selected link
/// (UseServerRepository, the server mode) or a repository file (DataConnectorRepositoryFileName). The launcher window
/// describes it in its status bar and warns when the server of a server repository does not answer.
/// </summary>
internal sealed class LauncherRepositoryLink
{
    private bool useServerRepository;
    private string repositoryFileName = string.Empty;
    private bool isServerReachable;

    /// <summary>
    /// True when the desktop keeps its connectors on the server of its selected link.
    /// </summary>
    public bool IsServerMode()
    {
        return useServerRepository;
    }

    /// <summary>
    /// The desktop's repository file (empty when none is set).
    /// </summary>
    public string GetLinkFilePath()
    {
        return repositoryFileName;
    }

    /// <summary>
    /// Whether the server of the server repository answered when RefreshStatus asked it last.
    /// </summary>
    public bool IsServerReachable()
    {
        return isServerReachable;
    }

    /// <summary>
    /// Reads the desktop's repository settings again; when the repository is on a server, the desktop's server links
    /// are read again too (the older launcher's ReadRepositorySettings). A missing file leaves the defaults: a
    /// repository file that is not set.
    /// </summary>
    public void ReloadLink()
    {
        var configuration = new Morph.DesktopConfiguration();
        configuration.Read(Morph.Global.ConfigurationFilePath);
        useServerRepository = configuration.UseServerRepository;
        repositoryFileName = configuration.DataConnectorRepositoryFileName ?? string.Empty;
        if (useServerRepository)
        {
            AppState.GetServerConfigurationReader().LoadConfiguration();
        }
    }

    /// <summary>
    /// Forgets the server status asked last (until RefreshStatus asks again, the server counts as not reachable).
    /// </summary>
    public void ResetCache()
    {
        isServerReachable = false;
    }

    /// <summary>
    /// Reads the link and the desktop's server links again from the desktop's configuration (whatever the repository,
    /// as the older launcher's ReloadServerLinks read them) and asks the server for its status again.
    /// </summary>
    public void Reconnect()
    {
        ReloadLink();
        AppState.GetServerConfigurationReader().LoadConfiguration();
        RefreshStatus();
    }

    /// <summary>
    /// Switches between the server repository and the repository file (the mode IsServerMode gives), until the link
    /// is read again from the desktop's configuration.
    /// </summary>
    public void SwitchMode()
    {
        useServerRepository = !useServerRepository;
    }

    /// <summary>
    /// In the server mode, asks the server of the desktop's selected link for its status (reachable when it is
    /// ready); a server that does not answer, or no configured link, is not reachable. A repository file needs no
    /// server.
    /// </summary>
    public void RefreshStatus()
    {
        isServerReachable = false;
        ServerLink serverLink = ConnectionRequest.GetServerConfiguration();
        if (!useServerRepository || serverLink == null)
        {
            return;
        }

        try
        {
            ServerIdentifier serverId = serverLink.GetSpaceId().GetServerIdentity();
            var serverInfo = Task.Run(() => ServerConnectionHolder.GetConnectionService().GetServerInfoAsync(serverId, CancellationToken.None)).GetAwaiter().GetResult();
            isServerReachable = serverInfo?.ServerStatus != null && serverInfo.ServerStatus.StatusCode == ServerStatusCode.Ready;
        }
        catch (System.Exception)
        {
            isServerReachable = false;
        }
    }
}
