/*
 * Converts webhook gateway API results into the server's endpoint models, quota records and
 * operation results. It also supplies the F# function objects that the endpoint management agent's
 * Ply task pipelines run. The static helpers take a tenant id and a response DTO and look up any
 * task binding through the agent's webHookTaskBoundService. They map these with
 * WebHookApiClientDtoMapper.ToModel and, for most changes, queue a gateway event on the agent's
 * pipe before returning an Ok result. The nested operation classes wrap their work in
 * TplPrimitives.tryWith with a matching handler, so failures come back as GatewayOperationResult
 * values or, for the single-endpoint lookup, as None. ResolveBoundTask and its two wrappers turn a
 * stored space and task reference into a current BoundTask, falling back to the previous push
 * action when the task no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Agent = Morph.Server.FSLogic.WebHooks.WebHookEndpointManagementService;
using AgentClient = Morph.Server.FSLogic.WebHooks.WebHookApiClientDtoMapper;

namespace App.Connectors
{
  internal static partial class WebHookEndpointOperations
  {
    /// <summary>
    /// Builds a TenantQuota from the client DTO's message limit and 30-day processed count,
    /// returned as an already completed Ply. A limit of zero or below means no limit: the limit and
    /// the usage percentage are both None, and only the processed count is kept. Otherwise the
    /// percentage is processed * 100 / limit in integer arithmetic, truncated and capped at 100.
    /// For example, a limit of 200 with 50 processed gives 25; with 300 processed it gives 150,
    /// capped to 100; a limit of 3 with 1 processed gives 33.
    /// </summary>
    internal static Ply<TenantQuota> BuildTenantQuota(global::Morph.WebHook.ApiModels.ClientDto currentClientDto)
    {
      Microsoft.FSharp.Core.FSharpOption<int> maxProcessedOption;
      int value = currentClientDto.Quotas.MaxProcessedMessages;
      
      // Only a positive limit becomes Some, which also keeps the divisor below from ever being
      // zero.
      if (value > 0)
        maxProcessedOption = Microsoft.FSharp.Core.FSharpOption<int>.Some(value);
      else
        maxProcessedOption = (Microsoft.FSharp.Core.FSharpOption<int>)null;
      // The 30-day count is read before the branch, so it is reported even when there is no limit.
      int processedPerLast30D = currentClientDto.Usage.ProcessedPerLast30d.Sum;
      if (maxProcessedOption != null)
      {
        Microsoft.FSharp.Core.FSharpOption<int> unpackedOption = maxProcessedOption;
        int value1 = unpackedOption.Value;
        // The multiplication comes before the division so the integer result is a whole
        // percentage, not always zero.
        int percent = processedPerLast30D * 100 / value1;
        int usagePercent = percent > 100 ? 100 : percent;
        // Both the limit and the capped percentage are Some here, alongside the raw count.
        return new Ply<TenantQuota>(new TenantQuota(FSharpOption<int>.Some(value1), processedPerLast30D, FSharpOption<int>.Some(usagePercent)));
      }
      else
        return new Ply<TenantQuota>(new TenantQuota((Microsoft.FSharp.Core.FSharpOption<int>)null, processedPerLast30D, (Microsoft.FSharp.Core.FSharpOption<int>)null));
    }
    
    /// <summary>
    /// Maps an already fetched endpoint DTO to the model, attaching whatever task binding the agent
    /// has stored for this tenant and the DTO's Id. This path always yields Some; a None result for
    /// a lookup comes from NoneOnExceptionHandler instead.
    /// </summary>
    internal static Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>> GetEndpointOption(Agent @this, string tenantId, global::Morph.WebHook.ApiModels.WebHookResponseDto webHookEndpointDto)
    {
      // The lookup returns an option, and None is passed straight to ToModel rather than being
      // treated as an error.
      Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound = @this.webHookTaskBoundService.GetSingleEndpointId(tenantId, webHookEndpointDto.Id);
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, webHookEndpointDto);
      return new Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>>(Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>.Some(model));
    }
    
    /// <summary>
    /// Finishes endpoint creation from the API response. The model is mapped with no task binding
    /// and paired with the given secret in the response. A GatewayEndpointCreatedEvent is then
    /// queued on the agent's pipe before the Ok result is returned.
    /// </summary>
    internal static Ply<GatewayOperationResult<CreateEndpointResponse>> CreateEndpoint(Agent @this, InitiatorContext initiatorContext, string tenantId, string secret, global::Morph.WebHook.ApiModels.WebHookResponseDto resultDto)
    {
      WebHookEndpoint model = AgentClient.ToModel(tenantId, (Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity>)null, resultDto);
      CreateEndpointResponse o = new CreateEndpointResponse(model, secret);
      
      // The model has to be mapped first because the event takes its gnt value from it.
      @this.pipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.GatewayEndpointCreatedEvent(initiatorContext, model.gnt));
      return new Ply<GatewayOperationResult<CreateEndpointResponse>>(GatewayOperationResult<CreateEndpointResponse>.NewOk(o));
    }
    
    /// <summary>
    /// Maps the endpoint after a clear. The binding is looked up by the request's goq value rather
    /// than by the DTO's Id, and no event is queued here.
    /// </summary>
    internal static Ply<GatewayOperationResult<WebHookEndpoint>> ClearEndpoint(Agent @this, ClearEndpointRequest r, string tenantId, global::Morph.WebHook.ApiModels.WebHookResponseDto webHookEndpointDto)
    {
      Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound = @this.webHookTaskBoundService.GetSingleEndpointId(tenantId, r.goq);
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, webHookEndpointDto);
      
      return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewOk(model));
    }
    
    /// <summary>
    /// Follows the same shape as CreateEndpoint, but keeps the existing binding found by the DTO's
    /// Id and queues a GatewayEndpointUpdatedEvent. The secret passed in is returned in the
    /// response together with the model.
    /// </summary>
    internal static Ply<GatewayOperationResult<ChangeEndpointSecretResponse>> ChangeEndpointSecret(Agent @this, InitiatorContext initiatorContext, string tenantId, string secret, global::Morph.WebHook.ApiModels.WebHookResponseDto resultDto)
    {
      Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound = @this.webHookTaskBoundService.GetSingleEndpointId(tenantId, resultDto.Id);
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, resultDto);
      ChangeEndpointSecretResponse o = new ChangeEndpointSecretResponse(model, secret);
      
      @this.pipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.GatewayEndpointUpdatedEvent(initiatorContext, model.gnt));
      return new Ply<GatewayOperationResult<ChangeEndpointSecretResponse>>(GatewayOperationResult<ChangeEndpointSecretResponse>.NewOk(o));
    }
    
    /// <summary>
    /// Maps the renamed endpoint with its current binding and queues a GatewayEndpointUpdatedEvent.
    /// The event is built from the request's got value rather than from the mapped model.
    /// </summary>
    internal static Ply<GatewayOperationResult<WebHookEndpoint>> RenameEndpoint(Agent @this, InitiatorContext initiatorContext, RenameEndpointRequest r, string tenantId, global::Morph.WebHook.ApiModels.WebHookResponseDto resultDto)
    {
      Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound = @this.webHookTaskBoundService.GetSingleEndpointId(tenantId, resultDto.Id);
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, resultDto);
      
      @this.pipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.GatewayEndpointUpdatedEvent(initiatorContext, r.got));
      return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewOk(model));
    }
    
    /// <summary>
    /// Queues a GatewayEndpointDeletedEvent built from the request's gos value and returns Ply's
    /// completed unit value; no model is produced.
    /// </summary>
    internal static Ply<Unit> DeleteEndpoint(Agent @this, InitiatorContext initiatorContext, DeleteEndpointRequest r, Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound)
    {
      @this.pipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.GatewayEndpointDeletedEvent(initiatorContext, r.gos));
      return global::Ply.TplPrimitives.zero;
    }
    
    /// <summary>
    /// Turns a stored space and task reference into a BoundTask reflecting the server's current
    /// state. The space is looked up by rb.spaceName, and the found space's Name becomes the
    /// result's space name. If the task still exists there, the result uses the job's ID and its
    /// project file name without extension, so reports/Daily.dat yields Daily. If the task is gone,
    /// an earlier TriggerTask or DisabledBoundTask action is reused only when it points at the same
    /// space name and task Guid. Every other case throws rather than returning None.
    /// </summary>
    internal static Microsoft.FSharp.Core.FSharpOption<BoundTask> ResolveBoundTask(Agent @this, OnPushReceivedAction prevAction, BoundTask rb)
    {
      Microsoft.FSharp.Core.FSharpOption<IServerSpace> space = (@this.spaceService.TryGetSpace(rb.spaceName));
      if (space != null) {
        IServerSpace value1 = space.Value;
        // The name is read through IServerSpaceLight from the space actually found, and it is this
        // name, not rb.spaceName, that the fallback comparisons below match against.
        string spaceName = ((global::Morph.Server.FSLogic.IServerSpaceLight)value1).Name;
        // A None here does not fail immediately; it sends control to the fallback on the previous
        // action.
        Microsoft.FSharp.Core.FSharpOption<ServerJob> t1 = (@this.spaceTasksService.GetSpaceTaskOption(value1, rb.taskId));
        Microsoft.FSharp.Core.FSharpOption<ServerJob> matchValue;
        if (t1 != null) {
          matchValue = t1;
        }
        else {
          OnPushReceivedAction triggerAction = prevAction;
          // string.Equals is an ordinal, case-sensitive comparison, and both the space name and
          // the task Guid must match before the earlier action is reused.
          if (triggerAction is OnPushReceivedAction.TriggerTask && string.Equals(((OnPushReceivedAction.TriggerTask)triggerAction)._boundTask.spaceName, spaceName) && LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(((OnPushReceivedAction.TriggerTask)triggerAction)._boundTask.taskId, rb.taskId)) {
            BoundTask triggerBoundTask = ((OnPushReceivedAction.TriggerTask)triggerAction)._boundTask;
            // The task name comes from the earlier action because there is no job to read a
            // project path from.
            return Microsoft.FSharp.Core.FSharpOption<BoundTask>.Some(new BoundTask(spaceName, triggerBoundTask.taskId, triggerBoundTask.taskName));
          }
          else {
            OnPushReceivedAction disabledAction = prevAction;
            // Applies the same test to a DisabledBoundTask, so an earlier disabled binding keeps
            // resolving after its task is removed, as long as it still points at the same space
            // and task.
            if (disabledAction is OnPushReceivedAction.DisabledBoundTask && string.Equals(((OnPushReceivedAction.DisabledBoundTask)disabledAction)._boundTask.spaceName, spaceName) && LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(((OnPushReceivedAction.DisabledBoundTask)disabledAction)._boundTask.taskId, rb.taskId))
            {
              BoundTask disabledBoundTask = ((OnPushReceivedAction.DisabledBoundTask)disabledAction)._boundTask;
              return Microsoft.FSharp.Core.FSharpOption<BoundTask>.Some(new BoundTask(spaceName, disabledBoundTask.taskId, disabledBoundTask.taskName));
            }
            else {
              // Reached when the task is missing and the previous action is another case or points
              // elsewhere, for example a TriggerTask for a different Guid.
              throw new WrongReactiveTaskException("Task not found and project name couldn\u0027t be resolved");
            }
          }
        }
        // Only reached when the task lookup returned Some, so reading Value here cannot fail.
        ServerJob value2 = matchValue.Value;
        return Microsoft.FSharp.Core.FSharpOption<BoundTask>.Some(new BoundTask(spaceName, value2.ID, global::System.IO.Path.GetFileNameWithoutExtension(value2._projectPath)));
      }
      else {
        // Uses F# printf-style formatting, so the %s is replaced by the requested name: a space
        // named Sales produces Space Sales not found.
        throw new MissingSpaceReactiveTaskException(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, string>, string>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Space %s not found")).Invoke(rb.spaceName));
      }
    }
    
    /// <summary>
    /// Resolves the stored reference and wraps it as a TriggerTask action. Exceptions that
    /// ResolveBoundTask throws for a missing space or task reach the caller unchanged.
    /// </summary>
    internal static OnPushReceivedAction ResolveTriggerTask(Agent @this, OnPushReceivedAction prevAction, BoundTask rb)
    {
      Microsoft.FSharp.Core.FSharpOption<BoundTask> t1 = WebHookEndpointOperations.ResolveBoundTask(@this, prevAction, rb);
      if (t1 != null) {
        return OnPushReceivedAction.NewTriggerTask(t1.Value);
      }
      else {
        throw new MissingSpaceReactiveTaskException("Task and space expected");
      }
    }
    
    /// <summary>
    /// Counterpart of ResolveTriggerTask that wraps the resolved task as a DisabledBoundTask. The
    /// action keeps the disabled case while taking the current space name, task ID and task name.
    /// </summary>
    internal static OnPushReceivedAction ResolveDisabledBoundTask(Agent @this, OnPushReceivedAction prevAction, BoundTask rb)
    {
      Microsoft.FSharp.Core.FSharpOption<BoundTask> t1 = WebHookEndpointOperations.ResolveBoundTask(@this, prevAction, rb);
      if (t1 != null) {
        return OnPushReceivedAction.NewDisabledBoundTask(t1.Value);
      }
      else {
        throw new MissingSpaceReactiveTaskException("Task and space expected");
      }
    }
    
    /// <summary>
    /// Queues a GatewayEndpointTaskBoundChangedEvent with the tenant id and the request's gpc
    /// value. It then maps the endpoint using the binding the caller supplies instead of looking it
    /// up again. Because the event is queued first, it is already on the pipe if ToModel throws.
    /// </summary>
    internal static Ply<GatewayOperationResult<WebHookEndpoint>> ChangeEndpointTaskBound(Agent @this, InitiatorContext initiatorContext, ChangeEndpointTaskBoundRequest r, string tenantId, global::Morph.WebHook.ApiModels.WebHookResponseDto webHookEndpointDto, Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound)
    {
      @this.pipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.GatewayEndpointTaskBoundChangedEvent(initiatorContext, tenantId, r.gpc));
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, webHookEndpointDto);
      
      return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewOk(model));
    }
    
    /// <summary>
    /// Performs the same lookup and mapping as GetEndpointOption, but wraps the model as an Ok
    /// GatewayOperationResult instead of an option.
    /// </summary>
    internal static Ply<GatewayOperationResult<WebHookEndpoint>> GetEndpoint(Agent @this, string tenantId, global::Morph.WebHook.ApiModels.WebHookResponseDto resultDto)
    {
      Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound = @this.webHookTaskBoundService.GetSingleEndpointId(tenantId, resultDto.Id);
      WebHookEndpoint model = AgentClient.ToModel(tenantId, endpointBound, resultDto);
      
      return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewOk(model));
    }
    
    /// <summary>
    /// F# function object that maps each endpoint DTO of one tenant to a model. It takes bindings
    /// from a dictionary prepared in advance, so mapping many endpoints needs no per-item call to
    /// webHookTaskBoundService.
    /// </summary>
    [Serializable]
    internal sealed class EndpointResponseMapper : FSharpFunc<global::Morph.WebHook.ApiModels.WebHookResponseDto, WebHookEndpoint>
    {
      /// <summary>
      /// Tenant id passed to every ToModel call this mapper makes.
      /// </summary>
      public string tenantId;
      /// <summary>
      /// Keyed by the DTO's endpoint Id; an Id with no entry maps to a model without a binding.
      /// </summary>
      public IDictionary<string, WebHookEndpointBindingEntity> endpointsBoundDict;
      [System.Diagnostics.DebuggerNonUserCode]
      internal EndpointResponseMapper(string tenantId, IDictionary<string, WebHookEndpointBindingEntity> endpointsBoundDict)
      {
        this.tenantId = tenantId;
        this.endpointsBoundDict = endpointsBoundDict;
      }
      public override WebHookEndpoint Invoke(global::Morph.WebHook.ApiModels.WebHookResponseDto x) {
        WebHookEndpointBindingEntity binding = null;
        Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity> endpointBound;
        // TryGetValue turns a missing key into None instead of throwing.
        if (endpointsBoundDict.TryGetValue(x.Id, out binding))
          endpointBound = Microsoft.FSharp.Core.FSharpOption<WebHookEndpointBindingEntity>.Some(binding);
        else
          endpointBound = null;
        return AgentClient.ToModel(tenantId, endpointBound, x);
      }
    }
    
    [Serializable]
    internal sealed partial class ListEndpointsQuotaContinuation : FSharpFunc<Unit, Ply<ListEndpointsResponse>>
    {
      /// <summary>
      /// Endpoint models carried together with the pending quota awaiter, so both are at hand when
      /// the continuation runs.
      /// </summary>
      public WebHookEndpoint[] values;
      /// <summary>
      /// Awaiter of the pending TenantQuota task held next to values.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public TaskAwaiter<TenantQuota> awt;
      [System.Diagnostics.DebuggerNonUserCode]
      internal ListEndpointsQuotaContinuation(WebHookEndpoint[] values, TaskAwaiter<TenantQuota> awt)
      {
        this.values = values;
        this.awt = awt;
      }
    }
    
    [Serializable]
    internal sealed partial class TenantQuotaContinuation : FSharpFunc<Unit, Ply<TenantQuota>>
    {
      /// <summary>
      /// Holds the awaiter of a pending ClientDto task for the continuation that yields a
      /// TenantQuota.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public TaskAwaiter<global::Morph.WebHook.ApiModels.ClientDto> awt;
      [System.Diagnostics.DebuggerNonUserCode]
      internal TenantQuotaContinuation(TaskAwaiter<global::Morph.WebHook.ApiModels.ClientDto> awt)
      {
        this.awt = awt;
      }
    }
    
    /// <summary>
    /// Handler for single-endpoint lookups that discards every exception it receives and yields
    /// None, so a missing endpoint and a failed API call look the same to the caller. It holds no
    /// state, so the one shared Instance is reused.
    /// </summary>
    [Serializable]
    internal sealed class NoneOnExceptionHandler : FSharpFunc<Exception, Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>>>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal NoneOnExceptionHandler()
      {
      }
      public override Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>> Invoke(Exception exception) {
        return new Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>>((Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>)null);
      }
      internal static readonly NoneOnExceptionHandler Instance = new NoneOnExceptionHandler();
    }
    
    [Serializable]
    internal sealed partial class GetEndpointStep : FSharpFunc<Unit, Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>>>
    {
      public Agent @this;
      public string id;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Builds a fresh webhook API client and tenant id on each run, then runs the fetch under
      /// tryWith with NoneOnExceptionHandler. Exceptions from the fetch become None, but exceptions
      /// from BuildWebHookApiClient itself happen outside tryWith and propagate.
      /// </summary>
      public override Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>> Invoke(Unit unitVar) {
        System.Tuple<global::Morph.WebHook.Client.IWebHookClient, string> clientAndTenant = @this.apiClientFactory.BuildWebHookApiClient();
        string tenantId = clientAndTenant.Item2;
        global::Morph.WebHook.Client.IWebHookClient client = clientAndTenant.Item1;
        return global::Ply.TplPrimitives.tryWith(new cql(@this, id, cancellationToken, tenantId, client), NoneOnExceptionHandler.Instance);
      }
    }
    
    /// <summary>
    /// First step of the single-endpoint lookup. An id that is null, empty or only whitespace
    /// throws ArgumentException at once; otherwise a completed unit Ply is combined with
    /// GetEndpointStep so the fetch runs next. The ArgumentException is raised before
    /// GetEndpointStep's tryWith, so it reaches the caller instead of becoming None.
    /// </summary>
    [Serializable]
    internal sealed class ValidateWebHookIdStep : FSharpFunc<Unit, Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>>>
    {
      public Agent @this;
      public string id;
      public CancellationToken cancellationToken;
      public override Ply<Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint>> Invoke(Unit unitVar) {
        Ply<Unit> predicate;
        if (string.IsNullOrWhiteSpace(id)) {
          throw new System.ArgumentException("WebHookId required", "id");
        }
        else {
          predicate = global::Ply.TplPrimitives.zero;
        }
        
        return global::Ply.TplPrimitives.combine(predicate, new GetEndpointStep(@this, id, cancellationToken));
      }
    }
    
    [Serializable]
    internal sealed partial class CreateEndpointErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<CreateEndpointResponse>>>
    {
      /// <summary>
      /// The agent whose _Extract converts validation failures into results.
      /// </summary>
      public Agent @this;
      /// <summary>
      /// Turns a failed create into a result value. A ValidationException from the webhook API is
      /// converted by the agent's _Extract, and any other exception becomes GenericError carrying
      /// it. The handlers below apply the same rule for their own result types.
      /// </summary>
      public override Ply<GatewayOperationResult<CreateEndpointResponse>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<CreateEndpointResponse>>(@this._Extract<CreateEndpointResponse>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<CreateEndpointResponse>>(GatewayOperationResult<CreateEndpointResponse>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class CreateEndpointOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<CreateEndpointResponse>>>
    {
      public Agent @this;
      public InitiatorContext initiatorContext;
      public CreateEndpointRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Runs the create step under tryWith with CreateEndpointErrorHandler. It builds no client
      /// itself and passes only the agent, context, request and token on.
      /// </summary>
      public override Ply<GatewayOperationResult<CreateEndpointResponse>> Invoke(Unit unitVar) {
        return global::Ply.TplPrimitives.tryWith(new cqq(@this, initiatorContext, r, cancellationToken), new CreateEndpointErrorHandler(@this));
      }
    }
    
    [Serializable]
    internal sealed partial class ClearEndpointErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      /// <summary>
      /// Applies the same conversion as CreateEndpointErrorHandler for clears that return a
      /// WebHookEndpoint.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(@this._Extract<WebHookEndpoint>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class ClearEndpointOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      public InitiatorContext initiatorContext;
      public ClearEndpointRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Builds both the webhook client and the messages client. The tenant id comes from the
      /// webhook client tuple, and the second item of the messages tuple is not read. Both clients
      /// are built before tryWith, so errors while building them are not turned into results.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Unit unitVar) {
        System.Tuple<global::Morph.WebHook.Client.IWebHookClient, string> clientAndTenant = @this.apiClientFactory.BuildWebHookApiClient();
        string tenantId = clientAndTenant.Item2;
        global::Morph.WebHook.Client.IWebHookClient client = clientAndTenant.Item1;
        System.Tuple<global::Morph.WebHook.Client.IMessageClient, string> messagesClientAndTenant = @this.apiClientFactory.BuildMessagesApiClient();
        global::Morph.WebHook.Client.IMessageClient messageClient = messagesClientAndTenant.Item1;
        return global::Ply.TplPrimitives.tryWith(new cqv(@this, initiatorContext, r, cancellationToken, tenantId, client, messageClient), new ClearEndpointErrorHandler(@this));
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeSecretErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<ChangeEndpointSecretResponse>>>
    {
      public Agent @this;
      /// <summary>
      /// Applies the same validation-or-generic conversion, typed for the secret change response.
      /// </summary>
      public override Ply<GatewayOperationResult<ChangeEndpointSecretResponse>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<ChangeEndpointSecretResponse>>(@this._Extract<ChangeEndpointSecretResponse>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<ChangeEndpointSecretResponse>>(GatewayOperationResult<ChangeEndpointSecretResponse>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeSecretOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<ChangeEndpointSecretResponse>>>
    {
      public Agent @this;
      public InitiatorContext initiatorContext;
      public ChangeEndpointSecretRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Builds the webhook client and tenant id, then runs the secret change under tryWith. Errors
      /// while building the client escape, while those from the guarded step become results.
      /// </summary>
      public override Ply<GatewayOperationResult<ChangeEndpointSecretResponse>> Invoke(Unit unitVar) {
        System.Tuple<global::Morph.WebHook.Client.IWebHookClient, string> clientAndTenant = @this.apiClientFactory.BuildWebHookApiClient();
        string tenantId = clientAndTenant.Item2;
        global::Morph.WebHook.Client.IWebHookClient client = clientAndTenant.Item1;
        return global::Ply.TplPrimitives.tryWith(new cra(@this, initiatorContext, r, cancellationToken, tenantId, client), new ChangeSecretErrorHandler(@this));
      }
    }
    
    [Serializable]
    internal sealed partial class RenameEndpointErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      /// <summary>
      /// Applies the same conversion for renames.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(@this._Extract<WebHookEndpoint>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class RenameEndpointOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      public InitiatorContext initiatorContext;
      public RenameEndpointRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Follows the secret change pattern: the client is built outside the guard and the rename
      /// runs inside it.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Unit unitVar) {
        System.Tuple<global::Morph.WebHook.Client.IWebHookClient, string> clientAndTenant = @this.apiClientFactory.BuildWebHookApiClient();
        string tenantId = clientAndTenant.Item2;
        global::Morph.WebHook.Client.IWebHookClient client = clientAndTenant.Item1;
        return global::Ply.TplPrimitives.tryWith(new crf(@this, initiatorContext, r, cancellationToken, tenantId, client), new RenameEndpointErrorHandler(@this));
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeTaskBoundErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      /// <summary>
      /// Applies the same conversion for task binding changes.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(@this._Extract<WebHookEndpoint>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeTaskBoundOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      public InitiatorContext initiatorContext;
      public ChangeEndpointTaskBoundRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Like CreateEndpointOperation, it builds no client here and hands the request straight to
      /// the guarded step.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Unit unitVar) {
        return global::Ply.TplPrimitives.tryWith(new cro(@this, initiatorContext, r, cancellationToken), new ChangeTaskBoundErrorHandler(@this));
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeAuthenticationErrorHandler : FSharpFunc<Exception, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      /// <summary>
      /// Applies the same conversion for authentication changes.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Exception exception) {
        Morph.WebHook.ApiModels.Exceptions.ValidationException validationException;
        validationException = exception as global::Morph.WebHook.ApiModels.Exceptions.ValidationException;
        if (validationException != null) {
          Morph.WebHook.ApiModels.Exceptions.ValidationException x = validationException;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(@this._Extract<WebHookEndpoint>(x));
        }
        else {
          Exception ex = exception;
          return new Ply<GatewayOperationResult<WebHookEndpoint>>(GatewayOperationResult<WebHookEndpoint>.NewGenericError(ex));
        }
      }
    }
    
    [Serializable]
    internal sealed partial class ChangeAuthenticationOperation : FSharpFunc<Unit, Ply<GatewayOperationResult<WebHookEndpoint>>>
    {
      public Agent @this;
      public ChangeAuthenticationRequest r;
      public CancellationToken cancellationToken;
      /// <summary>
      /// Unlike the other operations, it carries no initiator context, so only the agent, request,
      /// token, tenant and client reach the guarded step.
      /// </summary>
      public override Ply<GatewayOperationResult<WebHookEndpoint>> Invoke(Unit unitVar) {
        System.Tuple<global::Morph.WebHook.Client.IWebHookClient, string> clientAndTenant = @this.apiClientFactory.BuildWebHookApiClient();
        string tenantId = clientAndTenant.Item2;
        global::Morph.WebHook.Client.IWebHookClient client = clientAndTenant.Item1;
        return global::Ply.TplPrimitives.tryWith(new crt(@this, r, cancellationToken, tenantId, client), new ChangeAuthenticationErrorHandler(@this));
      }
    }
    
    /// <summary>
    /// Maps one entry of a validation error dictionary to a ValidationError. The field name comes
    /// from the entry's value and the key is not used, while ArrayModule.OfSeq copies the message
    /// list into an array. It is stateless, so a single Instance is shared.
    /// </summary>
    [Serializable]
    internal sealed class ValidationErrorConverter : FSharpFunc<KeyValuePair<string, global::Morph.WebHook.ApiModels.ValidationErrorDto>, ValidationError>
    {
      [System.Diagnostics.DebuggerNonUserCode]
      internal ValidationErrorConverter()
      {
      }
      public override ValidationError Invoke(KeyValuePair<string, global::Morph.WebHook.ApiModels.ValidationErrorDto> x) {
        string field = x.Value.Field;
        List<string> errorsMessages = x.Value.ErrorsMessages;
        return new ValidationError(field, Microsoft.FSharp.Collections.ArrayModule.OfSeq<string>(errorsMessages));
      }
      internal static readonly ValidationErrorConverter Instance = new ValidationErrorConverter();
    }
  }
}
