/*
 * Carries a failed workflow's errors and recent warnings to the executor registered for
 * WorkflowFailedActionResult.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models;

    public class WorkflowFailedActionResult:IApiServerActionResult
    {
        /// <summary>
        /// Both arrays are required but may be empty. A failure can therefore carry no errors, and
        /// the executor then receives an empty array, not null.
        /// </summary>
        public MorphError[] Errors { get; }

        public RecentWarningItem[] RecentWarnings { get; }

        public WorkflowFailedActionResult(MorphError[] errors, RecentWarningItem[] recentWarnings)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
            // The warnings are checked on their own after the errors, so a null warnings array
            // still throws even when the errors are valid.
            RecentWarnings = recentWarnings ?? throw new ArgumentNullException(nameof(recentWarnings));
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<WorkflowFailedActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
