using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces.IdP;

public interface IOpenIdIdPIntegration : IOAuthIdPIntegration
{
    new IOpenIdCredentials Credentials { get; }
    Task EnsureTokenValidAsync(string token, CancellationToken cancellationToken);
}
