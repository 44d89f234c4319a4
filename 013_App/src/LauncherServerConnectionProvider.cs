using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.MorphServer;

/// <summary>
/// Provides connections to the server.
/// </summary>
public sealed class LauncherServerConnectionProvider
{
    public static async System.Threading.Tasks.Task<Morph.DataDrivers.MorphServer.IServerConnection> AppGetServerConnectionAsync(System.Threading.CancellationToken ct)
    {
        // Reuses an open connection for the current request or opens one; cancellation is passed
        // through to that call.
        return await ServerConnectionHolder.GetConnectionService().GetOrOpenConnectionAsync(ConnectionRequest.GetCurrent(), ct);
    }

    /// <summary>
    /// The shared memory of a launcher run, on the repository its state provider comes from (as the desktop's
    /// SharedMemoryProvider.ConfigureSharedMemory makes it): the local one over a repository file's state provider, the
    /// server's over a server repository (its connection opened as above, on the same space), none without one.
    /// </summary>
    public static Morph.CSContracts.MutableStates.ISharedMemoryShim CreateSharedMemory(Morph.CSContracts.MutableStateProvider.MutableStateProviderBase stateProvider)
    {
        if (stateProvider is Morph.CSContracts.MutableStateProvider.LocalMutableStateProvider localProvider)
        {
            return new Morph.CSContracts.MutableStates.LocalSharedMemoryService(localProvider);
        }
        if (stateProvider is MorphServerMutableStateProvider)
        {
            return new Morph.DataDrivers.SharedMemory.RemoteSharedMemoryService(AppGetServerConnectionAsync);
        }
        return Morph.CSContracts.MutableStates.NoSharedMemory.Instance;
    }
}
