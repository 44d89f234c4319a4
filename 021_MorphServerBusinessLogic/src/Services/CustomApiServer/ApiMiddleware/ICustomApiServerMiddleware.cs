/*
 * Declares a middleware step with two paths: one processes the request and returns an object, the
 * other bypasses it.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;

public interface ICustomApiServerMiddleware
{
    Task<object> ProcessRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken);
    Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken);
    /// <summary>
    /// The integer Order is part of every middleware's contract.
    /// </summary>
    int Order { get; }
}
