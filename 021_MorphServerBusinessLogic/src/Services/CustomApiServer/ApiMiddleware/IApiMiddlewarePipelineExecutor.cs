/*
 * Declares the single entry point that runs the API middleware pipeline over one request context,
 * with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    public interface IApiMiddlewarePipelineExecutor
    {
        Task ExecuteAsync(ApiServerContext context, CancellationToken cancellationToken);
    }
}
