/*
 * Carries an optional authentication scheme for a 401 challenge, and passes itself to the executor
 * registered for ChallengeActionResult.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.FSharp.Core;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

    public class ChallengeActionResult:IApiServerActionResult
    {
        /// <summary>
        /// Some(scheme) causes a WWW-Authenticate header naming that scheme. None gives a plain
        /// 401.
        /// </summary>
        public FSharpOption<string> AuthenticationSchema { get; }

        public ChallengeActionResult(FSharpOption<string> authenticationSchema)
        {
            AuthenticationSchema = authenticationSchema;
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // The executor is resolved per request from context.Services, and its ExecuteAsync
            // receives this instance.
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<ChallengeActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
