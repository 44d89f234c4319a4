/*
 * Defines an action result that writes its own output to an API server request context, with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    public interface IApiServerActionResult
    {
        Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken);
    }
}
