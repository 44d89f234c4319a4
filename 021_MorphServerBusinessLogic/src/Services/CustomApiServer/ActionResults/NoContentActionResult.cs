/*
 * A marker result with no data that asks the executor registered for NoContentActionResult to
 * answer with 204. The CORS middleware returns it for preflight requests.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

    public class NoContentActionResult:IApiServerActionResult
    {
        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // Resolving the executor per request means that any service registered for this type
            // decides the response.
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<NoContentActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
