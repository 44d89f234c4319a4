/*
 * Keeps one static ComputationMonitor for the application and reconnects it to the selected server
 * space when the server link reports changes. The static constructor builds the monitor on a
 * LocalComputationService whose providers are delegates reading the connector repository, the
 * global types map and ServerLinkManager. InitializeAsync subscribes to three ServerLinkManager
 * events once and performs the first reconnect. After that, each relevant event goes through
 * RestartReconnect, which cancels the reconnect still in flight and starts a new one.
 * ShutdownAsync disposes and clears the monitor, after which ReconnectAsync returns false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.DataConnectors;
using Morph.DataDrivers.Computations;
using Morph.Engine;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Holds the application-wide computation monitor and keeps it connected to the selected server space.
/// </summary>
public static class ServerLinkHub
{
    private static ComputationMonitor computationMonitor;
    /// <summary>
    /// Set before the first await, so a second InitializeAsync call, even during the initial
    /// reconnect, returns at once and the handlers are added only once.
    /// </summary>
    private static bool isInitialized;
    /// <summary>
    /// Source for the background reconnect in flight; it stays null until RestartReconnect first
    /// runs. The initial reconnect in InitializeAsync uses the caller's token instead, so this
    /// source never cancels it.
    /// </summary>
    private static CancellationTokenSource reconnectCancellation;

    static ServerLinkHub()
    {
        var connectionProvider = ServerConnections.GetConnectionProvider();
        var providers = new LocalComputationService.ServiceProviders();
        // These are delegates evaluated each time they are invoked, not once here, so they return
        // what the managers hold at that moment.
        providers.SetConnectorsProvider(GetDataConnectors);
        providers.SetMutableStateProvider(cancellationToken => DataConnectorRepositoryManager.GetMutableStateProvider());
        providers.SetTypesMapProvider(cancellationToken => Morph.Global.DataTypesMap);
        providers.SetServerLinkProvider(GetServerLinkType);
        computationMonitor = new ComputationMonitor(connectionProvider, new LocalComputationService(providers), WindowsDispatcherShim.Instance);
        reconnectCancellation = null;
    }

    public static ComputationMonitor GetComputationMonitor()
    {
        return computationMonitor;
    }

    private static void SetComputationMonitor(ComputationMonitor monitor)
    {
        computationMonitor = monitor;
    }

    /// <summary>
    /// Subscribes to server link changes once and connects to the currently selected space.
    /// </summary>
    public static async Task InitializeAsync(CancellationToken cancellationToken)
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;
        ServerLinkManager.AddServerLinksChanged(HandleServerChanged);
        ServerLinkManager.AddConnectionStateChanged(HandleConnectionChanged);
        // Space changes are ignored while disconnected; once the link connects again,
        // HandleConnectionChanged reconnects using the space selected at that time.
        ServerLinkManager.AddSelectedSpaceChanged((sender, e) =>
        {
            if (ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
            {
                return;
            }
            RestartReconnect();
        });
        await ReconnectAsync(ServerLinkManager.GetSelectedSpaceId(), cancellationToken);
    }

    /// <summary>
    /// Cancels any pending reconnect and starts a new one for the selected space.
    /// </summary>
    private static void RestartReconnect()
    {
        var previous = reconnectCancellation;
        if (previous != null)
        {
            // The superseded reconnect is asked to stop before its source is disposed and replaced
            // below.
            previous.Cancel();
            previous.Dispose();
        }

        reconnectCancellation = new CancellationTokenSource();
        // The task is not awaited; the continuation runs only on fault and reads the exception, so
        // a failed background reconnect is observed rather than left as an unobserved task
        // exception.
        ReconnectAsync(ServerLinkManager.GetSelectedSpaceId(), reconnectCancellation.Token)
            .ContinueWith(task => { _ = task.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Reconnects the monitor to the given space and reloads the catalog when it is accessible.
    /// Returns true when the monitor ends up connected.
    /// </summary>
    public static async Task<bool> ReconnectAsync(ServerSpaceIdentifier serverSpace, CancellationToken cancellationToken)
    {
        var monitor = GetComputationMonitor();
        // A space marked IsNone, or a monitor already cleared by ShutdownAsync, yields false
        // without calling Reconnect.
        if (serverSpace.IsNone || monitor == null)
        {
            return false;
        }

        // The catalog is reloaded only after a successful reconnect and only with catalog access.
        // A reload failure is logged and swallowed, and the result is then taken from the monitor
        // state.
        if (await monitor.Reconnect(serverSpace, cancellationToken) && monitor.HasAccessToCatalog)
        {
            try
            {
                await monitor.Reload(false, cancellationToken);
            }
            catch (Exception ex)
            {
                Loggers.App.Error(ex, ResourceStrings.ResolveString(548497919));
            }
        }

        // The result comes from State, not from the Reconnect return value: a reconnect that
        // succeeds but leaves the monitor not Ready still returns false.
        return monitor.State == ComputationMonitor.MonitorState.Ready;
    }

    public static Task ShutdownAsync()
    {
        // Event subscriptions and isInitialized stay in place, so events after shutdown still
        // start reconnects, which then return false at the null check.
        GetComputationMonitor()?.Dispose();
        SetComputationMonitor(null);
        return Task.CompletedTask;
    }

    private static void HandleServerChanged(object sender, EventArgs e)
    {
        RestartReconnect();
    }

    private static void HandleConnectionChanged(object sender, EventArgs e)
    {
        if (ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
        {
            return;
        }
        RestartReconnect();
    }

    private static Task<DataConnectorCollection> GetDataConnectors(CancellationToken cancellationToken)
    {
        // Returns an already completed task holding Clone() of the repository's collection; the
        // token is not used.
        return Task.FromResult(DataConnectorRepositoryManager.GetDataConnectorCollection().Clone());
    }

    private static ServerLinkType GetServerLinkType(CancellationToken cancellationToken)
    {
        return ServerLinkManager.GetServerLinkType();
    }
}
