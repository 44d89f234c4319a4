/*
 * Manages the selected server link stored in Global.Configuration, along with its selected space
 * and the whole link collection. Changes are saved to configuration, and space and collection
 * changes also raise static events. ReconnectAsync runs health checks that supersede one another
 * through a shared cancellation source and a generation counter. A one-slot semaphore runs them
 * one at a time, and each records its outcome in the shared connection state and message. The
 * one-shot server queries each build their own API client and first go through ServerWarmUp, which
 * keeps polling while the server reports it is starting.
 */
using System.Diagnostics;
using Morph;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Engine;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

internal static class ServerLinkManager
{
    /// <summary>
    /// Linked cancellation source of the newest health check. It is swapped atomically so that a
    /// new check can cancel and dispose the previous one.
    /// </summary>
    private static CancellationTokenSource? _healthCheckCts;
    /// <summary>
    /// Each ReconnectAsync call takes the incremented value. A check whose value no longer matches
    /// the current one drops its result.
    /// </summary>
    private static long _healthCheckGeneration;
    /// <summary>
    /// Bounds ServerWarmUp's polling while the server is starting. If status requests returned
    /// instantly, about 84 delays of 300 ms would pass before it gives up.
    /// </summary>
    private static readonly TimeSpan _healthCheckTimeout = TimeSpan.FromSeconds(25);
    /// <summary>
    /// One slot, so only one health check at a time reads and writes the connection state and
    /// message.
    /// </summary>
    private static readonly SemaphoreSlim _healthCheckGate = new(1, 1);
    /// <summary>
    /// Empty after a successful check; otherwise holds the failure reason from the latest current
    /// check.
    /// </summary>
    private static string _connectionMessage = string.Empty;

    private static ConnectionState _connectionStatus;
    /// <summary>
    /// Set by each health check that reaches the connection step. HasAccessToSpace answers false
    /// until it is set.
    /// </summary>
    private static IServerConnection? _serverConnection;
    private static event EventHandler? _connectionStatusChanged;
    private static event EventHandler? _selectedSpaceChanged;
    private static event EventHandler? _serverLinksChanged;

    /// <summary>
    /// Returns null when there is no configuration or the link list is empty. Otherwise it returns
    /// the collection's SelectedServerLink as stored.
    /// </summary>
    public static ServerLink? GetSelectedServerLink()
    {
        if (Global.Configuration is not null && !CollectionUtil.IsListNullOrEmpty(Global.Configuration.ServerLinks))
        {
            return Global.Configuration.ServerLinks.SelectedServerLink;
        }

        return null;
    }

    /// <summary>
    /// Does nothing when the configuration is missing or the link list is empty. Unlike the other
    /// setters, it raises no event.
    /// </summary>
    public static void SetSelectedServerLink(ServerLink serverLink)
    {
        if (Global.Configuration is not null && !CollectionUtil.IsListNullOrEmpty(Global.Configuration.ServerLinks))
        {
            Global.Configuration.ServerLinks.SelectedServerLink = serverLink;
            Global.SaveConfiguration();
        }
    }

    /// <summary>
    /// Returns ServerSpaceIdentifier.None both when nothing is selected and when the selected link
    /// is not configured.
    /// </summary>
    public static ServerSpaceIdentifier GetSelectedSpaceId()
    {
        var serverLink = GetSelectedServerLink();
        if (serverLink is null || !serverLink.IsConfigured)
        {
            return ServerSpaceIdentifier.None;
        }

        return serverLink.GetSpaceId();
    }

    public static ServerLinkCollection? GetServerLinks()
    {
        return Global.Configuration is not null ? Global.Configuration.ServerLinks : null;
    }

    /// <summary>
    /// Saves before raising the event, so handlers observe the persisted collection.
    /// </summary>
    public static void SetServerLinks(ServerLinkCollection serverLinks)
    {
        Global.Configuration.ServerLinks = serverLinks;
        Global.SaveConfiguration();
        OnServerLinksChanged();
    }

    public static bool HasAccessToSpace(string spaceName)
    {
        return _serverConnection?.HasAccessToSpace(spaceName) ?? false;
    }

    public static string? GetSelectedSpaceName()
    {
        return GetSelectedServerLink()?.SelectedSpaceName;
    }

    public static void SetSelectedSpaceName(string? spaceName)
    {
        var serverLink = GetSelectedServerLink();
        // The equality guard skips saving, notifying, reapplying SSL and reloading launcher links
        // when the name did not actually change.
        if (serverLink is not null && serverLink.SelectedSpaceName != spaceName)
        {
            serverLink.SelectedSpaceName = spaceName;
            Global.SaveConfiguration();
            OnSelectedSpaceChanged();
            ApplySslConfiguration();
            LauncherClient.ReloadServerLinks();
        }
    }

    /// <summary>
    /// Checks connectivity with the currently configured server link.
    /// Returns an empty string when the server responds with an OK status, otherwise a description of the problem.
    /// </summary>
    private static async Task<string?> CheckServerLinkConnectivityAsync(CancellationToken cancellationToken)
    {
        // Returns either a message or an empty string. Cancellation is the only exception that
        // escapes.
        try
        {
            var serverLink = GetSelectedServerLink();
            if (serverLink is null || !serverLink.IsConfigured)
            {
                return "skipping server version check, since no server link is set";
            }

            // Stored before the status call, so HasAccessToSpace uses this connection even when
            // the status check then fails.
            _serverConnection = await ServerConnections.GetConnectionAsync(cancellationToken).ConfigureAwait(false);
            if (_serverConnection is null)
            {
                return "server connection object is null";
            }

            var serverStatus = await _serverConnection.ApiClient.GetServerStatusAsync(cancellationToken).ConfigureAwait(false);
            if (serverStatus.StatusCode != ServerStatusCode.Ok)
            {
                return $"MorphServer responded with status code '{serverStatus.StatusCode}'";
            }

            return serverStatus.StatusCode == ServerStatusCode.Ok ? string.Empty : $"MorphServer responded with status code '{serverStatus.StatusCode}'";
        }
        catch (OperationCanceledException)
        {
            // Propagate cancellation so callers can distinguish stale timeout work from real connectivity errors
            throw;
        }
        catch (Exception ex)
        {
            // Other failures become message text, so ReconnectAsync marks the state Failed instead
            // of throwing.
            return $"connection to server unsuccessful: {ex.Message}";
        }
    }

    /// <summary>
    /// Runs a health check, cancels any previous check first.
    /// Updates the connection state directly and notifies the connection state handlers.
    /// </summary>
    public static async Task ReconnectAsync(CancellationToken cancellationToken)
    {
        // Incremented before anything else. Any check that started earlier now sees a mismatch at
        // its next generation comparison.
        var generation = Interlocked.Increment(ref _healthCheckGeneration);
        Loggers.App.Debug("Health check started with generation {Generation}", generation);

        // Linked, so either the caller's token or a later ReconnectAsync call can cancel the
        // connectivity check.
        var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Cancel previous health check
        var previousCts = Interlocked.Exchange(ref _healthCheckCts, combinedCts);
        if (previousCts is not null)
        {
            Loggers.App.Debug("Health check cancelling previous health check");
            // The cancel is awaited before disposing, so the old source is not disposed while it
            // is still signalling.
            await previousCts.CancelAsync();
            previousCts.Dispose();
        }

        try
        {
            // Only the caller's token bounds this wait. A newer check's cancellation shows up
            // through the generation comparison once the gate is acquired.
            await _healthCheckGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Check if this invocation is still current
                if (generation != Volatile.Read(in _healthCheckGeneration))
                {
                    Loggers.App.Debug("Health check discarded — stale invocation {Generation}", generation);
                    return;
                }

                // Re-read inside the gate, because the selection may have changed while this call
                // was waiting.
                var serverLink = GetSelectedServerLink();
                if (serverLink is null || !serverLink.IsConfigured)
                {
                    Loggers.App.Debug("Health check no longer configured (generation {Generation}) — is currently {Generation2}", generation);
                    SetConnectionState(ConnectionState.NotConfigured);
                    return;
                }

                // Set before the network call, so subscribers can show progress. If the state is
                // already Connecting, no event fires.
                SetConnectionState(ConnectionState.Connecting);

                var result = await CheckServerLinkConnectivityAsync(combinedCts.Token).ConfigureAwait(false);

                // Checked again because a newer call may have started during the await. Its result
                // must not be overwritten by this older one.
                if (generation != Volatile.Read(in _healthCheckGeneration))
                {
                    Loggers.App.Debug("Discarding result — stale invocation {Generation}", generation);
                    return;
                }

                // The message is set before the state, so handlers of the state event read the
                // matching message. A null result counts as success.
                SetConnectionMessage(result ?? string.Empty);
                SetConnectionState(string.IsNullOrEmpty(GetConnectionMessage()) ? ConnectionState.Connected : ConnectionState.Failed);
                Loggers.App.Debug("Health check completed with generation {Generation}: {Status}", generation, GetConnectionState());
            }
            finally
            {
                _healthCheckGate.Release();
            }
        }
        catch (OperationCanceledException)
        {
            // Reached when either token is cancelled. The state is left as it was, for example
            // Connecting, for the newer check to update.
            Loggers.App.Debug("Health check cancelled with generation {Generation}", generation);
        }
    }

    public static ConnectionState GetConnectionState()
    {
        return _connectionStatus;
    }

    public static void SetConnectionState(ConnectionState status)
    {
        // An unchanged state returns early, with no event and no SSL reapply. Repeated Connected
        // results therefore notify only once.
        if (_connectionStatus == status) { return; }

        // Handlers run first, then SSL configuration is reapplied without waiting for it to
        // finish.
        _connectionStatus = status;
        Loggers.App.Verbose($"connection status changed: {status}");
        OnConnectionStatusChanged();
        ApplySslConfiguration();
    }

    /// <summary>
    /// Fetches the list of available spaces from the server.
    /// </summary>
    public static async System.Threading.Tasks.Task<ServerSpaceCollection> GetServerSpacesAsync(ClientConfiguration apiClientConfig, CancellationToken cancellationToken)
    {
        var serverSpaceCollection = new Morph.CSContracts.ServerLink.ServerSpaceCollection();

        // A short-lived client per call, disposed when the method exits. It is independent of the
        // shared _serverConnection.
        using var apiClient = new MorphServerApiClient(apiClientConfig);
        var serverStatus = await ServerLinkManager.ServerWarmUp(apiClient, cancellationToken);
        if (serverStatus.StatusCode != ServerStatusCode.Ok)
        {
            // Also thrown when warm-up times out while the server is still starting.
            throw new Exception($"MorphServer responded with status code '{serverStatus.StatusCode}'");
        }

        var allSpacesList = await apiClient.GetSpacesListAsync(cancellationToken);
        foreach (var space in allSpacesList.Items)
        {
            // The second argument is true when any of the space's authentication provider types is
            // OAuth2.
            serverSpaceCollection.Add(new Morph.CSContracts.ServerLink.ServerSpace(space.SpaceName, space.SpaceAuthenticationProviderTypes.Any(t => t == IdPType.OAuth2)));
        }

        return serverSpaceCollection;
    }

    /// <summary>
    /// Looks up all spaces of the collection on the server via apiClient.SpacesLookupAsync and updates their access status.
    /// </summary>
    public static async System.Threading.Tasks.Task UpdateSpacesAsync(ClientConfiguration apiClientConfig, Morph.CSContracts.ServerLink.ServerSpaceCollection? spaceCollection, CancellationToken cancellationToken)
    {
        // A null collection sends an empty name list. Nothing is updated afterwards, because no
        // result can match.
        var request = new SpacesLookupRequest
        {
            SpaceNames = spaceCollection is not null ? spaceCollection.Names.ToList() : []
        };

        using var apiClient = new MorphServerApiClient(apiClientConfig);

        var serverStatus = await ServerLinkManager.ServerWarmUp(apiClient, cancellationToken);
        if (serverStatus.StatusCode != ServerStatusCode.Ok)
        {
            throw new Exception($"MorphServer responded with status code '{serverStatus.StatusCode}'");
        }

        var result = await apiClient.SpacesLookupAsync(request, cancellationToken);
        foreach (var spaceResult in result.Values)
        {
            // Results whose names are not in the collection are skipped.
            var space = spaceCollection!.FindByName(spaceResult.SpaceName);
            if (space is not null)
            {
                // Marked as checked whether the lookup succeeded or failed.
                space.IsChecked = true;
                if (spaceResult.Error is null)
                {
                    // On success the stored name takes the server's version of the name, and the
                    // error fields are cleared.
                    space.Name = spaceResult.Data.SpaceName;
                    space.AllowsPerSpacePassword = spaceResult.Data.SpaceAuthenticationProviderTypes is not null && spaceResult.Data.SpaceAuthenticationProviderTypes.Any(t => t == IdPType.OAuth2);
                    space.ErrorCode = string.Empty;
                    space.ErrorMessage = string.Empty;
                }
                else
                {
                    // On error the previous name and OAuth2 flag are kept, and only the error
                    // fields change.
                    space.ErrorCode = spaceResult.Error.Code;
                    space.ErrorMessage = spaceResult.Error.Message;
                }
            }
        }
    }

    public static async System.Threading.Tasks.Task<Version?> GetServerVersionAsync(ClientConfiguration apiClientConfig, CancellationToken cancellationToken)
    {
        // Returns null rather than throwing when warm-up ends in any status other than Ok.
        using var apiClient = new MorphServerApiClient(apiClientConfig);
        var serverStatus = await ServerLinkManager.ServerWarmUp(apiClient, cancellationToken);
        if (serverStatus.StatusCode != ServerStatusCode.Ok)
        {
            return null;
        }

        Loggers.App.Debug("connected to MorphServer (uri: {ApiUri}), server version: {ServerVersion}", apiClientConfig.ApiUri, serverStatus.Version);
        return serverStatus.Version;
    }

    private static async Task<ServerStatus> ServerWarmUp(MorphServerApiClient apiClient, CancellationToken cancellationToken)
    {
        // Measures total time spent polling, including the request time, against
        // _healthCheckTimeout.
        var stopwatch = Stopwatch.StartNew();
        ServerStatus status;
        while (true)
        {
            status = await apiClient.GetServerStatusAsync(cancellationToken);
            switch (status.StatusCode)
            {
                case ServerStatusCode.Ok:
                    return status;

                // The delay comes before the timeout test. After 25 seconds the last
                // ServerIsStarting status is returned to the caller, which treats it as a failure.
                case ServerStatusCode.ServerIsStarting:
                    await Task.Delay(300, cancellationToken);
                    if (stopwatch.Elapsed >= _healthCheckTimeout)
                    {
                        return status;
                    }

                    continue;

                case ServerStatusCode.ServerIsStopping:
                case ServerStatusCode.ServerStopped:
                case ServerStatusCode.UnknownError:
                // Stopping, stopped, unknown and unlisted codes end polling at once and return
                // that status.
                default:
                    return status;
            }
        }
    }

    /// <summary>
    /// Callers do not wait for it. Exceptions from the update surface through the async void
    /// continuation rather than to the caller.
    /// </summary>
    public static async void ApplySslConfiguration()
    {
        await Global.UpdateSslManagerConfiguration();
    }

    public static string GetConnectionMessage()
    {
        return _connectionMessage;
    }

    public static void SetConnectionMessage(string connectionMessage)
    {
        _connectionMessage = connectionMessage;
    }

    public static ClientConfiguration? GetClientConfiguration()
    {
        var serverLink = GetSelectedServerLink();
        if (serverLink is not null && serverLink.IsConfigured)
        {
            // The fingerprint is passed only when invalid certificates are allowed; otherwise null
            // goes to the validation callback factory.
            return CreateClientConfiguration(serverLink.ServerUrl, serverLink.AllowInvalidSslCertificate ? serverLink.CertificateFingerprint : null);
        }

        return null;
    }

    public static ClientConfiguration CreateClientConfiguration(string serverUrl, string? certificateFingerprint)
    {
        // new Uri throws for a URL that cannot be parsed, so callers need a well-formed ServerUrl.
        return new ClientConfiguration
        {
            ApiUri = new Uri(serverUrl),
            ServerCertificateCustomValidationCallback = SslManager.CreateCertificateValidationCallbackForSdk(certificateFingerprint)
        };
    }

    public static ServerLinkType GetServerLinkType()
    {
        var serverLink = GetSelectedServerLink();
        if (serverLink is not null && serverLink.IsConfigured)
        {
            // Wraps the factory for the selected link's space. Unconfigured or missing links give
            // ServerLinkType.None.
            return ServerLinkType.NewConnectionFactory(ServerConnections.GetConnectionProvider().GetFactory(serverLink.GetSpaceId()));
        }

        return ServerLinkType.None;
    }

    public static void AddConnectionStateChanged(EventHandler handler)
    {
        _connectionStatusChanged += handler;
    }

    public static void RemoveConnectionStateChanged(EventHandler handler)
    {
        _connectionStatusChanged -= handler;
    }

    public static void AddSelectedSpaceChanged(EventHandler handler)
    {
        _selectedSpaceChanged += handler;
    }

    public static void RemoveSelectedSpaceChanged(EventHandler handler)
    {
        _selectedSpaceChanged -= handler;
    }

    public static void AddServerLinksChanged(EventHandler handler)
    {
        _serverLinksChanged += handler;
    }

    public static void RemoveServerLinksChanged(EventHandler handler)
    {
        _serverLinksChanged -= handler;
    }

    private static void OnConnectionStatusChanged()
    {
        // The sender is null because these are static events; handlers must query
        // ServerLinkManager for the current values.
        _connectionStatusChanged?.Invoke(null, EventArgs.Empty);
    }

    private static void OnSelectedSpaceChanged()
    {
        _selectedSpaceChanged?.Invoke(null, EventArgs.Empty);
    }

    private static void OnServerLinksChanged()
    {
        _serverLinksChanged?.Invoke(null, EventArgs.Empty);
    }
}
