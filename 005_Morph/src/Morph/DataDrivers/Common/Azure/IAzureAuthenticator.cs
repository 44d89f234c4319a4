namespace Morph.DataDrivers.Common.Azure;

using System;
using System.Threading;
using System.Threading.Tasks;

public interface IAzureAuthenticator : IDisposable
{
    /// <summary>
    /// Returns a cached access token if it is still valid; otherwise requests a new one from Azure.
    /// Does not open a browser or show any UI.
    /// </summary>
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Discards the cached token and always requests a fresh one from Azure.
    /// Does not open a browser or show any UI.
    /// Call this when the caller receives an authentication failure to trigger token renewal.
    /// </summary>
    Task<string> RefreshAccessTokenAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the token getters, this takes no cancellation token, so revocation cannot be
    /// cancelled by the caller.
    /// </summary>
    Task RevokeTokenAsync();
}
