/*
 * Reports web-task execution state to the gateway. It can fetch executions, mark them started,
 * completed, failed, validation-failed or cancelled, set their status text, and fail every
 * in-progress execution of a web space. Each call builds an operation from
 * WebTaskExecutionSyncFlows, hands it this client, and runs it through Ply's
 * TplPrimitives.runAsTask. Every such call returns an FSharpResult with GatewayWebSyncError as the
 * error. FailAllInProgressAsync is the one method that awaits its result itself: it turns an error
 * into a logged warning instead of returning it. The constructor supplies the API client factory
 * and the event pipe that the flows and that warning use.
 */
using Microsoft.FSharp.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Ply;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;
using MorphError = Morph.Server.FSLogic.Models.MorphError;
using MorphParameterError = Morph.Server.FSLogic.Models.MorphParameterError;
using GatewaySyncValidationErrorBase = Morph.Server.FSLogic.Models.WebTasks.GatewaySyncValidationErrorBase;
using GatewayWebTaskExecution = Morph.Server.FSLogic.Models.WebTasks.GatewayWebTaskExecution;
using GatewayWebTaskExecutionFqn = Morph.Server.FSLogic.Models.WebTasks.GatewayWebTaskExecutionFqn;
using WebTaskExecutionCompletedResult = Morph.Server.FSLogic.Models.WebTasks.WebTaskExecutionCompletedResult;
using SyncClientBase = Morph.Server.FSLogic.WebHooks.Executors.SyncClientBase;
using IWebTaskExecutionSyncClient = Morph.Server.FSLogic.WebHooks.Interfaces.IWebTaskExecutionSyncClient;

namespace Morph.Server.FSLogic.WebHooks.Executors
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public sealed class WebTaskExecutionSyncClient : SyncClientBase, IWebTaskExecutionSyncClient
  {
    internal IWebHookApiClientFactory webHookApiClientFactory;

    public WebTaskExecutionSyncClient(IWebHookApiClientFactory webHookApiClientFactory, IEventBusPipe<WebTaskExecutionSyncClient> eventPipe)
    {
      this.webHookApiClientFactory = webHookApiClientFactory;
      // eventPipe is inherited from SyncClientBase. If it is null, FailAllInProgressAsync still
      // runs but its warning is silently dropped by the null-conditional call.
      this.eventPipe = eventPipe;
    }

    /// <summary>
    /// A failed call is logged and left: the executions it could not fail stay as the gateway keeps them.
    /// </summary>
    public async Task FailAllInProgressAsync(GatewayWebSpaceFqn GatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      // ConfigureAwait(false) lets the rest of the method resume on any thread. Exceptions thrown
      // by the operation are not caught here and reach the caller, unlike Error results.
      var result = await TplPrimitives.runAsTask<FSharpResult<WebTaskExecutionsFailResponse, GatewayWebSyncError>>(
        new WebTaskExecutionSyncFlows.FailAllInProgressOperation(this, GatewayWebSpaceFqn, cancellationToken)).ConfigureAwait(false);
      // The success value is discarded, so callers learn nothing about how many executions were
      // failed.
      if (result.IsError)
      {
        // The message combines the fqn's ToString text with the error's AsMessage text. After
        // logging, the method returns normally, so the caller sees success.
        eventPipe?.LogWarn($"Web task executions in progress of {GatewayWebSpaceFqn} not failed: {result.ErrorValue.AsMessage()}");
      }
    }

    /// <summary>
    /// A missing execution would come back as an Error value, since the success side always holds
    /// an execution.
    /// </summary>
    public Task<FSharpResult<GatewayWebTaskExecution, GatewayWebSyncError>> GetByIdAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebTaskExecution, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.GetWebTaskExecutionByIdOperation(this, gatewayWebTaskExecutionFqn, cancellationToken));

    public Task<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>> GetAllAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.GetAllWebTaskExecutionsOperation(this, gatewayWebSpaceFqn, cancellationToken));

    /// <summary>
    /// This differs from GetAllAsync only in the operation class it runs. Which executions count as
    /// active is decided by that operation.
    /// </summary>
    public Task<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>> GetAllActiveAsync(GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<GatewayWebTaskExecution[], GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.GetAllActiveWebTaskExecutionsOperation(this, gatewayWebSpaceFqn, cancellationToken));

    /// <summary>
    /// This is the only mark call whose success value is a WebTaskExecutionDto. The other mark
    /// calls and SetStatusTextAsync return a string on success.
    /// </summary>
    public Task<FSharpResult<WebTaskExecutionDto, GatewayWebSyncError>> MarkStartedAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<WebTaskExecutionDto, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.MarkWebTaskStartedOperation(this, gatewayWebTaskExecutionFqn, cancellationToken));

    public Task<FSharpResult<string, GatewayWebSyncError>> MarkCompletedAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, WebTaskExecutionCompletedResult webTaskExecutionCompletedResult, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.MarkWebTaskCompletedOperation(this, gatewayWebTaskExecutionFqn, webTaskExecutionCompletedResult, cancellationToken));

    /// <summary>
    /// The errors array goes to the operation unchanged. An empty or null array is not checked
    /// here.
    /// </summary>
    public Task<FSharpResult<string, GatewayWebSyncError>> MarkFailedAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, MorphError[] errors, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.MarkWebTaskFailedOperation(this, gatewayWebTaskExecutionFqn, errors, cancellationToken));

    /// <summary>
    /// Parameter errors form a separate channel from the general MorphError list that
    /// MarkFailedAsync sends.
    /// </summary>
    public Task<FSharpResult<string, GatewayWebSyncError>> MarkValidationFailedAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, MorphParameterError[] parameterErrors, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.MarkWebTaskValidationFailedOperation(this, gatewayWebTaskExecutionFqn, parameterErrors, cancellationToken));

    public Task<FSharpResult<string, GatewayWebSyncError>> SetStatusTextAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, string statusText, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.SetWebTaskStatusTextOperation(this, gatewayWebTaskExecutionFqn, statusText, cancellationToken));

    public Task<FSharpResult<string, GatewayWebSyncError>> MarkCancelledAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, CancellationToken cancellationToken) => TplPrimitives.runAsTask<FSharpResult<string, GatewayWebSyncError>>(new WebTaskExecutionSyncFlows.MarkWebTaskCancelledOperation(this, gatewayWebTaskExecutionFqn, cancellationToken));

    /// <summary>
    /// This works like the web-space client's translator but uses
    /// WebTaskExecutionSyncErrorTranslator.Instance, so the same exception can map to a different
    /// GatewayWebSyncError here.
    /// </summary>
    public GatewayWebSyncError TranslateApiSyncError(Exception ex, CancellationToken cancellationToken) => this.TranslateApiSyncError2(ex, WebTaskExecutionSyncFlows.WebTaskExecutionSyncErrorTranslator.Instance, null, cancellationToken);
  }
}
