/*
 * Declares the Entra sign-in steps: building a user sign-in URL that carries a state value,
 * exchanging a code for a user token, and getting a client token from the credentials alone.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Morph.Server.BusinessLogic.Authentication.Entra;

public interface IEntraAuthenticator
{
    Task<Uri> GetUserSignInUrlAsync(EntraCredentials credentials, string state, CancellationToken cancellationToken);
    Task<string> GetUserTokenAsync(EntraCredentials credentials, string code, CancellationToken cancellationToken);
    Task<string> GetClientTokenAsync(EntraCredentials credentials, CancellationToken cancellationToken);
}
