using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.OAuth2;

namespace Morph.DataDrivers.OAuth2;

/// <summary>
/// Obtains a new access token for a session (by its refresh token, or by the client-credentials grant).
/// </summary>
public interface IOAuth2TokenRefresher : IDisposable
{
    Task<OAuth2SessionResult> ObtainAccessTokenAsync(OAuth2SessionToken session, CancellationToken cancellationToken);
}
