/*
 * Base for executors that turn an API action result into an HTTP response. ExecuteAsync first
 * records the transaction result type from GetTransactionResult and then runs the subclass's
 * ExecuteActionAsync. WriteErrorResponseAsync gives subclasses one shared way to render error data
 * using the environment's error-handling options.
 */
using System.Net.Http.Headers;
using System.Text;

using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;

public abstract class ResultExecutorBase<TActionResult> : IApiServerActionResultExecutor<TActionResult>
  where TActionResult : IApiServerActionResult
{
  protected readonly IErrorResponseRenderer ErrorResponseRenderer;
  
  protected abstract ApiTransactionResult GetTransactionResult(ApiServerContext context, TActionResult actionResult);
  public abstract Task ExecuteActionAsync(ApiServerContext context, TActionResult result, CancellationToken cancellationToken);

  public ResultExecutorBase(IErrorResponseRenderer errorResponseRenderer)
  {
    ErrorResponseRenderer = errorResponseRenderer;
  }

  public virtual async Task ExecuteAsync(ApiServerContext context, TActionResult result, CancellationToken cancellationToken)
  {
    // The transaction result is derived before ExecuteActionAsync runs, so GetTransactionResult
    // sees the response as it stands before the action changes its status, headers or body.
    context.ApiServerTransactionDetailsBuilder.TrySetResultType(GetTransactionResult(context, result));

    await ExecuteActionAsync(context, result, cancellationToken);
  }

  public async Task WriteErrorResponseAsync(ApiServerContext context, ApiServerErrorResponseData apiServerErrorResponseData, CancellationToken cancellationToken)
  {
    var rendered = ErrorResponseRenderer.Render(apiServerErrorResponseData, context.EnvironmentSettings.ErrorHandlingOptions);
    // When the renderer returns no value, nothing is written, and the response keeps whatever
    // status code the caller set, with no body.
    if (rendered.IsSome())
    {
      context.AdaptedHttpResponse.SetHeader("Content-Type", rendered.Value.ContentType);
      // Content-Length is set to the UTF-8 byte count, not the character count, before those bytes
      // are written.
      var body = Encoding.UTF8.GetBytes(rendered.Value.Body);
      context.AdaptedHttpResponse.ContentLength = body.Length;
      await context.AdaptedHttpResponse.Body.WriteAsync(body, 0, body.Length, cancellationToken);
    }
  }
}
