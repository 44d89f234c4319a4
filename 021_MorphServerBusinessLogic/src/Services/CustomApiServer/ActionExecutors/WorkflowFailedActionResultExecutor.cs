/*
 * Answers a failed workflow with HTTP 500 and a WORKFLOW_ERROR response rendered through the base
 * class. The transaction is recorded as a workflow failure that carries each error's message.
 */
using System.Net;

using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;

public class WorkflowFailedActionResultExecutor : ResultExecutorBase<WorkflowFailedActionResult>
{
  public WorkflowFailedActionResultExecutor(IErrorResponseRenderer errorResponseRenderer) : base(errorResponseRenderer)
  {

  }

  protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, WorkflowFailedActionResult actionResult)
  {
    return ApiTransactionResult.NewWorkflowFailed(actionResult.Errors.Select(x => x.Message).ToArray());
  }

  public override async Task ExecuteActionAsync(ApiServerContext context, WorkflowFailedActionResult failedAction, CancellationToken cancellationToken)
  {
    context.AdaptedHttpResponse.StatusCode = (int)HttpStatusCode.InternalServerError;

    // Pluralises the summary: one error gives "1 workflow error" and three give "3 workflow
    // errors".
    var errorSummaryMessage = $"{failedAction.Errors.Length} workflow {(failedAction.Errors.Length == 1 ? "error" : "errors")}";
    // The full error objects and the recent warnings go to the renderer along with the code and
    // the summary.
    var errorResponseData = new WorkflowErrorResponseData("WORKFLOW_ERROR", errorSummaryMessage, failedAction.Errors, failedAction.RecentWarnings);
    
    await WriteErrorResponseAsync(context, errorResponseData, cancellationToken);
  }
}
