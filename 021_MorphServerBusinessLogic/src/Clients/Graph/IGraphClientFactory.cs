/*
 * Builds Graph clients from Entra credentials, either for the client itself or for a user from a
 * sign-in code.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Authentication.Entra;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphClientFactory
{
    Task<IGraphClient> GetForClientAsync(EntraCredentials configuration, CancellationToken cancellationToken);
    Task<IGraphClient> GetForUserAsync(EntraCredentials configuration, string code, CancellationToken cancellationToken);
}
