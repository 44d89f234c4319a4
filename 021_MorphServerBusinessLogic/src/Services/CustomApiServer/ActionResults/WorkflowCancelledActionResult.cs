/*
 * Signals a cancelled workflow to the custom API server. Executing it resolves the matching
 * IApiServerActionResultExecutor from the request's service provider and passes itself on, so that
 * executor writes the response. GetRequiredService throws if no such executor is registered.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    public class WorkflowCancelledActionResult : IApiServerActionResult
    {
        public WorkflowCancelledActionResult()
        {
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            return context.Services
                .GetRequiredService<IApiServerActionResultExecutor<WorkflowCancelledActionResult>>()
                .ExecuteAsync(context, this, cancellationToken);
        }
    }
}
