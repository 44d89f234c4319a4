/*
 * Declares an executor that writes one kind of action result into an API server request context,
 * asynchronously and with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors
{
    /// <summary>
    /// The in modifier makes this contravariant, so an executor for a base result type can serve a
    /// more derived one.
    /// </summary>
    public interface IApiServerActionResultExecutor<in TResult>
        where TResult : IApiServerActionResult
    {
        Task ExecuteAsync(ApiServerContext context, TResult result, CancellationToken cancellationToken);
    }
}
