/*
 * Contract for executing one custom API request for a module and URL segment. The caller's
 * principal and a disposable chain are passed through to the request context.
 */
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Disposable;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface ICustomApiServerEngine
{
    Task ExecuteRequestAsync(
        IAdaptedHttpRequest adaptedHttpRequest,
        IAdaptedHttpResponse adaptedHttpResponse,
        IDisposableChain disposableChain,
        ApiServerModule apiServerModule,
        string urlSegment,
        ClaimsPrincipal claimsPrincipal,
        CancellationToken cancellationToken
    );
}
