/*
 * Turns a ChallengeActionResult into an HTTP 401 response with a fixed "UNAUTHORIZED" error body.
 * It adds a WWW-Authenticate header only when the result names an authentication scheme, and it
 * always records the transaction as failed with the text "Challenge".
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors
{
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.FSContracts;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class ChallengeActionResultExecutor:ResultExecutorBase<ChallengeActionResult>
    {
        public ChallengeActionResultExecutor(IErrorResponseRenderer errorResponseRenderer)
            : base(errorResponseRenderer)
        {
        }

        protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, ChallengeActionResult actionResult)
        {
            return ApiTransactionResult.NewFailed("Challenge");
        }

        public override async Task ExecuteActionAsync(ApiServerContext context, ChallengeActionResult challenge, CancellationToken cancellationToken)
        {
            // If the option is None, the 401 goes out with no WWW-Authenticate header. With the
            // scheme "Basic", the header value is exactly `Basic  realm="APIServer",
            // charset="UTF-8"`.
            challenge.AuthenticationSchema.MatchSome(authenticationScheme =>
            {
                context.AdaptedHttpResponse.SetHeader("WWW-Authenticate", $"{authenticationScheme}  realm=\"APIServer\", charset=\"UTF-8\"");
            });
            // The header and the status are both set before the body is written.
            context.AdaptedHttpResponse.StatusCode = 401;
            await WriteErrorResponseAsync(context, new ApiServerConfigurationErrorResponseData("UNAUTHORIZED","Unauthorized"), cancellationToken);
        }
    }
}
