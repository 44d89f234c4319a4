using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.CSContracts.Disposable;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

/// <summary>
/// Runs custom API requests.
/// </summary>
public interface IApiRequestEngine
{
    /// <summary>
    /// Execute a custom request considering a context of an endpoint and current user ID
    /// </summary>
    Task ExecuteRequestAsync(IAdaptedHttpRequest adaptedHttpRequest,
        IAdaptedHttpResponse adaptedHttpResponse, 
        IDisposableChain disposableChain,
        ApiServerModule apiServerModule, 
        string urlSegment, 
        ClaimsPrincipal claimsPrincipal, 
        CancellationToken cancellationToken);
}
