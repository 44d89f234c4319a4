/*
 * Contract for getting a Graph sign-in URL, a user token from an authorization code, and an
 * app-only token from Entra credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Authentication.Entra;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphAuthenticator
{
    Task<Uri> GetUserSignInUrlAsync(EntraCredentials credentials, string state, CancellationToken cancellationToken);
    Task<string> GetUserTokenAsync(EntraCredentials credentials, string code, CancellationToken cancellationToken);
    Task<string> GetClientTokenAsync(EntraCredentials credentials, CancellationToken cancellationToken);
}
