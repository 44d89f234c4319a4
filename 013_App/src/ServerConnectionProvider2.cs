using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.MorphServer;

/// <summary>
/// Provides connections to the server.
/// </summary>
public sealed class ServerConnectionProvider2
{
    public static async System.Threading.Tasks.Task<Morph.DataDrivers.MorphServer.IServerConnection> AppGetServerConnectionAsync(System.Threading.CancellationToken ct)
    {
        // Reuses an open connection for the current request or opens one; cancellation is passed
        // through to that call.
        return await ServerConnectionHolder.GetConnectionService().GetOrOpenConnectionAsync(ConnectionRequest.GetCurrent(), ct);
    }
}
