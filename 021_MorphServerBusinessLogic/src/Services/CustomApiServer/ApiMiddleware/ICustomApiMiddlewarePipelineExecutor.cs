/*
 * Contract for running one API server request context through the middleware pipeline, with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;

public interface ICustomApiMiddlewarePipelineExecutor
{
    Task ExecuteAsync(ApiServerContext context, CancellationToken cancellationToken);
}
