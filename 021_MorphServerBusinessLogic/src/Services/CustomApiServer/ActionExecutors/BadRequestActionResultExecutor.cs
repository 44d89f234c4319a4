/*
 * Turns a BadRequestActionResult into an HTTP 400 response whose error body carries the result's
 * message, and records the request as a failed transaction with that same message.
 * BadRequestActionResult resolves an IApiServerActionResultExecutor<BadRequestActionResult> from
 * the request services. This class, built on ResultExecutorBase, supplies the status code, the
 * body and the transaction outcome.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors
{
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class BadRequestActionResultExecutor:ResultExecutorBase<BadRequestActionResult>
    {
        public BadRequestActionResultExecutor(IErrorResponseRenderer errorResponseRenderer)
            : base(errorResponseRenderer)
        {
            
        }
        protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, BadRequestActionResult actionResult)
        {
            return ApiTransactionResult.NewFailed(actionResult.Message);
        }

        public override async Task ExecuteActionAsync(ApiServerContext context, BadRequestActionResult result, CancellationToken cancellationToken)
        {
            // The status is set before the body is written, because a status usually cannot change
            // once the body has started.
            context.AdaptedHttpResponse.StatusCode = 400;
            // The body uses the code "CONFIGURATION_ERROR" whatever the message says.
            await WriteErrorResponseAsync(context, new ApiServerConfigurationErrorResponseData("CONFIGURATION_ERROR",result.Message), cancellationToken);
        }
    }
}
