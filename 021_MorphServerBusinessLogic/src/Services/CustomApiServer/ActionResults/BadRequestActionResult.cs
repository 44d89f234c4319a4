/*
 * Carries a message that must not be null for a 400 response, and hands itself to the executor
 * registered for its type.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

    public class BadRequestActionResult:IApiServerActionResult
    {
        public string Message { get; }

        public BadRequestActionResult(string message)
        {
            // A null message is rejected here, so the executor can read Message without checking
            // it.
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // GetRequiredService throws if no executor for this type is registered in the
            // request's service provider.
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<BadRequestActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
