/*
 * Declares a match result that can itself produce an action result from the request context.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

public interface ICanExecuteMatchResultAsync
{
    /// <summary>
    /// This interface is the constraint on ICustomRouteMatchHandler's match type.
    /// </summary>
    Task<IApiServerActionResult> ExecuteMatchResultAsync(ApiServerContext context, CancellationToken cancellationToken);
}
