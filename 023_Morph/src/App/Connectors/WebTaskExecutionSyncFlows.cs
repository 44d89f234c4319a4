using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Executors;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;
using AuthorizationStateMachines;
using Morph.Server.FSLogic.WebHooks;
using Ply;

namespace App.Connectors;

/// <summary>
/// The gateway operations of the web task execution sync client: each builds the gateway executions client, sends
/// its request for one execution (or the executions of a web space) and answers Ok with what the gateway answers;
/// a failed call answers Error through the client's error translator.
/// </summary>
static class WebTaskExecutionSyncFlows
{
  private static Ply<FSharpResult<T, GatewayWebSyncError>> Run<T>(WebTaskExecutionSyncClient client, CancellationToken cancellationToken, Func<Task<T>> request)
  {
    return TplPrimitives.tryWith(
      FSharpFunc<Unit, Ply<FSharpResult<T, GatewayWebSyncError>>>.FromConverter(_ =>
      {
        var awaiter = request().GetAwaiter();
        return TplPrimitives.Binder<FSharpResult<T, GatewayWebSyncError>>.Await<TaskAwaiter<T>, T>(ref awaiter,
          FSharpFunc<Unit, Ply<FSharpResult<T, GatewayWebSyncError>>>.FromConverter(__ =>
            new Ply<FSharpResult<T, GatewayWebSyncError>>(FSharpResult<T, GatewayWebSyncError>.NewOk(awaiter.GetResult()))));
      }),
      FSharpFunc<Exception, Ply<FSharpResult<T, GatewayWebSyncError>>>.FromConverter(ex =>
        new Ply<FSharpResult<T, GatewayWebSyncError>>(FSharpResult<T, GatewayWebSyncError>.NewError(client.TranslateApiSyncError(ex, cancellationToken)))));
  }

  private static Morph.WebHook.Client.IWebTaskExecutionClient ApiClient(WebTaskExecutionSyncClient client) =>
    client.webHookApiClientFactory.BuildWebTaskExecutionClient().Item1;

  internal abstract class ExecutionOperation<T> : FSharpFunc<Unit, Ply<FSharpResult<T, GatewayWebSyncError>>>
  {
    protected readonly WebTaskExecutionSyncClient client;
    protected readonly GatewayWebTaskExecutionFqn fqn;
    protected readonly CancellationToken cancellationToken;

    protected ExecutionOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken)
    {
      this.client = client;
      this.fqn = fqn;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<T, GatewayWebSyncError>> Invoke(Unit unitVar) => Run(client, cancellationToken, Request);

    protected abstract Task<T> Request();
  }

  internal sealed class GetWebTaskExecutionByIdOperation : ExecutionOperation<GatewayWebTaskExecution>
  {
    internal GetWebTaskExecutionByIdOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken) : base(client, fqn, cancellationToken) { }

    protected override async Task<GatewayWebTaskExecution> Request()
    {
      var apiClient = ApiClient(client);
      var execution = await apiClient.GetById(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, cancellationToken).ConfigureAwait(false);
      return GatewayWebTaskExecutionModelMapper.ToModel(fqn, apiClient, execution);
    }
  }

  internal sealed class MarkWebTaskStartedOperation : ExecutionOperation<WebTaskExecutionDto>
  {
    internal MarkWebTaskStartedOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken) : base(client, fqn, cancellationToken) { }

    protected override Task<WebTaskExecutionDto> Request() =>
      ApiClient(client).Start(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, cancellationToken);
  }

  /// <summary>A plain text result is the message the web user is shown; a bare completion sends none.</summary>
  internal sealed class MarkWebTaskCompletedOperation : ExecutionOperation<string>
  {
    private readonly WebTaskExecutionCompletedResult result;

    internal MarkWebTaskCompletedOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, WebTaskExecutionCompletedResult result, CancellationToken cancellationToken)
      : base(client, fqn, cancellationToken)
    {
      this.result = result;
    }

    protected override Task<string> Request() =>
      ApiClient(client).Complete(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId,
        new WebTaskResultDto { Message = result is WebTaskExecutionCompletedResult.PlainText plainText ? plainText._message : null }, cancellationToken);
  }

  internal sealed class MarkWebTaskFailedOperation : ExecutionOperation<string>
  {
    private readonly MorphError[] errors;

    internal MarkWebTaskFailedOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, MorphError[] errors, CancellationToken cancellationToken)
      : base(client, fqn, cancellationToken)
    {
      this.errors = errors;
    }

    protected override Task<string> Request() =>
      ApiClient(client).Fail(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId,
        new WebTaskFailureDto(errors.Select(error => error.Message).ToArray()), cancellationToken);
  }

  /// <summary>
  /// Sends the execution's parameters form back with the message of each parameter in error beside its field (the
  /// form is opened and sent with the execution's keys); answers with the id of the execution.
  /// </summary>
  internal sealed class MarkWebTaskValidationFailedOperation : ExecutionOperation<string>
  {
    private readonly MorphParameterError[] errors;

    internal MarkWebTaskValidationFailedOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, MorphParameterError[] errors, CancellationToken cancellationToken)
      : base(client, fqn, cancellationToken)
    {
      this.errors = errors;
    }

    protected override async Task<string> Request()
    {
      var apiClient = ApiClient(client);
      var execution = await apiClient.GetById(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, cancellationToken).ConfigureAwait(false);
      var form = apiClient.DecryptForm(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, execution.PublicKeyHash,
        execution.EncryptedParameters, execution.PayloadEncryptionKey);
      foreach (var error in errors)
      {
        var parameter = form.GetParameter(error.ParameterName);
        if (parameter != null)
        {
          parameter.ValidationMessage = error.Message;
        }
      }
      form.ValidationSummary = string.Join(", ", errors.Select(error => error.Message));
      await apiClient.ValidationFailed(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, execution.PublicKeyHash,
        execution.PayloadEncryptionKey, form, cancellationToken).ConfigureAwait(false);
      return fqn.GatewayWebTaskExecutionId;
    }
  }

  internal sealed class SetWebTaskStatusTextOperation : ExecutionOperation<string>
  {
    private readonly string statusText;

    internal SetWebTaskStatusTextOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, string statusText, CancellationToken cancellationToken)
      : base(client, fqn, cancellationToken)
    {
      this.statusText = statusText;
    }

    protected override Task<string> Request() =>
      ApiClient(client).SetStatusText(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, statusText, cancellationToken);
  }

  internal sealed class MarkWebTaskCancelledOperation : ExecutionOperation<string>
  {
    internal MarkWebTaskCancelledOperation(WebTaskExecutionSyncClient client, GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken) : base(client, fqn, cancellationToken) { }

    protected override Task<string> Request() =>
      ApiClient(client).Cancel(fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId, fqn.GatewayWebTaskExecutionId, cancellationToken);
  }

  internal abstract class WebSpaceOperation<T> : FSharpFunc<Unit, Ply<FSharpResult<T, GatewayWebSyncError>>>
  {
    protected readonly WebTaskExecutionSyncClient client;
    protected readonly GatewayWebSpaceFqn gatewayWebSpaceFqn;
    protected readonly CancellationToken cancellationToken;

    protected WebSpaceOperation(WebTaskExecutionSyncClient client, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
    {
      this.client = client;
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.cancellationToken = cancellationToken;
    }

    public override Ply<FSharpResult<T, GatewayWebSyncError>> Invoke(Unit unitVar) => Run(client, cancellationToken, Request);

    protected abstract Task<T> Request();
  }

  internal sealed class GetAllWebTaskExecutionsOperation : WebSpaceOperation<GatewayWebTaskExecution[]>
  {
    internal GetAllWebTaskExecutionsOperation(WebTaskExecutionSyncClient client, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
      : base(client, gatewayWebSpaceFqn, cancellationToken) { }

    protected override async Task<GatewayWebTaskExecution[]> Request()
    {
      var apiClient = ApiClient(client);
      return (await apiClient.GetAll(gatewayWebSpaceFqn.externalWebSpaceId, cancellationToken).ConfigureAwait(false))
        .Select(new WebTaskSyncWorkflows.WebSpaceIdMatcher(gatewayWebSpaceFqn).Invoke)
        .Select(new WebTaskSyncWorkflows.TaskExecutionToModelMapper(gatewayWebSpaceFqn, apiClient).Invoke).ToArray();
    }
  }

  internal sealed class GetAllActiveWebTaskExecutionsOperation : WebSpaceOperation<GatewayWebTaskExecution[]>
  {
    internal GetAllActiveWebTaskExecutionsOperation(WebTaskExecutionSyncClient client, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
      : base(client, gatewayWebSpaceFqn, cancellationToken) { }

    protected override async Task<GatewayWebTaskExecution[]> Request()
    {
      var apiClient = ApiClient(client);
      return (await apiClient.GetAllActive(gatewayWebSpaceFqn.externalWebSpaceId, cancellationToken).ConfigureAwait(false))
        .Select(new WebTaskSyncWorkflows.WebSpaceIdGuard(gatewayWebSpaceFqn).Invoke)
        .Select(new WebTaskSyncWorkflows.TaskExecutionMapperWithSpace(gatewayWebSpaceFqn, apiClient).Invoke).ToArray();
    }
  }

  internal sealed class FailAllInProgressOperation : WebSpaceOperation<WebTaskExecutionsFailResponse>
  {
    internal FailAllInProgressOperation(WebTaskExecutionSyncClient client, GatewayWebSpaceFqn gatewayWebSpaceFqn, CancellationToken cancellationToken)
      : base(client, gatewayWebSpaceFqn, cancellationToken) { }

    protected override Task<WebTaskExecutionsFailResponse> Request() =>
      ApiClient(client).FailAllInProgress(gatewayWebSpaceFqn.externalWebSpaceId, cancellationToken);
  }

  /// <summary>Turns one field validation error of an execution call into a gateway validation error of that field (the execution sync workflows map it).</summary>
  [Serializable]
  internal sealed class WebTaskExecutionSyncErrorTranslator : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
  {
    internal static readonly WebTaskExecutionSyncErrorTranslator Instance = new WebTaskExecutionSyncErrorTranslator();

    public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto) => WebTaskSyncWorkflows.ValidationErrorMapper.Instance.Invoke(dto);
  }
}
