/*
 * Writes an ErrorActionResult to the response using its extra headers, its own status code and its
 * error body. The message inside the error data also becomes the failed-transaction text.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors
{
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class ErrorActionResultExecutor:ResultExecutorBase<ErrorActionResult>
    {
        public ErrorActionResultExecutor(IErrorResponseRenderer errorResponseRenderer)
            : base(errorResponseRenderer)
        {
        }
        protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, ErrorActionResult actionResult)
        {
            // The transaction text is taken from ErrorResponseData.Message, so it matches the
            // message in the response body.
            return ApiTransactionResult.NewFailed(actionResult.ErrorResponseData.Message);
        }

        public override async Task ExecuteActionAsync(ApiServerContext context, ErrorActionResult result, CancellationToken cancellationToken)
        {
            // Headers are copied before the status and the body so they are part of the response
            // head, for example the "Allow" header that CustomApiLicensingMiddleware attaches to
            // its 405 result.
            foreach (var header in result.Headers)
            {
                context.AdaptedHttpResponse.SetHeader(header.Key, header.Value);
            }
            // HttpCode is used as given; when the short constructor is used it is 500.
            context.AdaptedHttpResponse.StatusCode = result.HttpCode;
            await WriteErrorResponseAsync(context, result.ErrorResponseData, cancellationToken);
        }
    }
}
