/*
 * Handles a NoContentActionResult by setting status 204 and writing no body. It marks the
 * transaction as Suppressed rather than succeeded or failed. The renderer is passed to the base
 * class but is not used here.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors
{
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class NoContentActionResultExecutor:ResultExecutorBase<NoContentActionResult>
    {
        public NoContentActionResultExecutor(IErrorResponseRenderer errorResponseRenderer)
            : base(errorResponseRenderer)
        {
        }

        protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, NoContentActionResult actionResult)
        {
            // Suppressed is returned instead of a failure, so a CORS preflight answered with this
            // result is not logged as an error.
            return ApiTransactionResult.Suppressed;
        }

        public override Task ExecuteActionAsync(ApiServerContext context, NoContentActionResult actionResult, CancellationToken cancellationToken)
        {
            // No body is written, which fits a 204. The work is synchronous, so a completed task
            // is returned with no async state machine.
            context.AdaptedHttpResponse.StatusCode = 204;

            return Task.CompletedTask;
        }
    }
}
