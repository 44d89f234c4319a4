namespace Morph.DataDrivers.BridaRen;

using System;
using System.Threading;
using System.Threading.Tasks;

using Morph.DataDrivers.BridaRen.Models;

/// <summary>
/// Builds an instance of BridaRenWebApiClient
/// for the given connection options.
/// </summary>
public static class BridaRenAuthorizationBroker
{
    /// <summary>
    /// Returns a client bound to the session from GetSession. The cancellation token is passed on
    /// but not observed.
    /// </summary>
    public static async Task<IBridaRenWebApiClient> AuthorizeAsync(
        BridaRenConnectionOptions connectionOptions,
        CancellationToken cancellationToken)
    {
        if (connectionOptions == null)
            throw new ArgumentNullException();

        var session = GetSession(connectionOptions, cancellationToken);
        // Task.FromResult wraps an already built client, so nothing is awaited asynchronously.
        return await Task.FromResult<BridaRenWebApiClient>(
            new BridaRenWebApiClient(connectionOptions, session));
    }

    /// <summary>
    /// Returns a new, empty BridaRenSession without contacting any server. The Authorization
    /// header therefore gets whatever TokenType and AccessToken such an instance holds by default.
    /// </summary>
    private static BridaRenSession GetSession(
        BridaRenConnectionOptions connectionOptions,
        CancellationToken cancellationToken)
    {
        return new BridaRenSession();
    }
}
