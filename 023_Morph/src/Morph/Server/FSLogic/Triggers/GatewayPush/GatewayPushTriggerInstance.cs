/*
 * Wraps one gateway-push trigger's data model behind the IGatewayPushTriggerInstance interface,
 * exposing its configuration, sync and authorization state and version, and offering asynchronous
 * operations that change them. Every asynchronous operation packs its arguments and this instance
 * into a struct state machine from GatewayPushStatusFormatter, starts it through an
 * AsyncValueTaskMethodBuilder and returns the builder's task, so the real work happens inside
 * those state machines. The state machines receive this instance as @this, which lets them reach
 * the internal fields. The read-only properties recompute their values from _triggerDataModel on
 * every access, so they always reflect the model most recently stored there.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Control;
using System.Threading.Tasks;
using App.Connectors;

namespace Morph.Server.FSLogic.Triggers.GatewayPush
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class GatewayPushTriggerInstance : Models.Triggers.IGatewayPushTriggerInstance
  {
    internal IGatewayPushTriggerInstanceCallback callback;
    /// <summary>
    /// The model shared by the getters and the state machines; no property caches anything derived
    /// from it, so replacing this field changes every getter's next result.
    /// </summary>
    internal Models.Triggers.TriggerDataModel _triggerDataModel;
    /// <summary>
    /// An F# option: None means no version is held, and CurrentVersion returns it unchanged.
    /// </summary>
    internal FSharpOption<int> _currentVersion;

    /// <summary>
    /// Start runs the state machine on the calling thread until its first await that is not yet
    /// complete, so any work before that point finishes before this method returns.
    /// </summary>
    public ValueTask<Models.Triggers.TriggerDataModel> SetLocalConfiguration(Models.Triggers.GatewayPushConfiguration newConfig)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.ConfigUpdateStateMachine);
      stateMachine.@this = this;
      stateMachine.newConfig = newConfig;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<Models.Triggers.TriggerDataModel>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// All three arguments must be copied into the struct before Start, because Start begins
    /// executing the state machine immediately and it reads them from its own fields.
    /// </summary>
    public ValueTask<Models.Triggers.TriggerDataModel> SetSyncedConfiguration(Models.Triggers.GatewayPushConfiguration newConfig, int version,
      Models.Triggers.GatewayPushAuthorizationState authState)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.SyncedVersionStateMachine);
      stateMachine.@this = this;
      stateMachine.newConfig = newConfig;
      stateMachine.version = version;
      stateMachine.authState = authState;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<Models.Triggers.TriggerDataModel>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// Throws NullReferenceException when the configuration tuple's second item is None, because F#
    /// represents None as null.
    /// </summary>
    public Models.Triggers.GatewayPushConfiguration Configuration => _triggerDataModel.configuration.Item2.Value;
    public Models.Triggers.TriggerDataModel TriggerDataModel => _triggerDataModel;

    /// <summary>
    /// Goes through getOperationalState on every read, so it throws whenever the model holds a
    /// non-gateway-push operational state.
    /// </summary>
    public Models.Triggers.GatewayPushSyncState SyncState => getOperationalState().syncState;

    public Models.Triggers.GatewayPushAuthorizationState AuthorizationState => getOperationalState().authorizationState;

    public FSharpOption<int> CurrentVersion => _currentVersion;

    /// <summary>
    /// The Mark methods all follow one pattern: capture this and any argument, start the state
    /// machine, and return its bool task. Only the state machine type and the captured argument
    /// differ between them.
    /// </summary>
    public ValueTask<bool> MarkAsNotFound()
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.NotFoundSyncStateMachine);
      stateMachine.@this = this;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    public ValueTask<bool> MarkAsUnreachable()
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.GatewayUnreachableSyncStateMachine);
      stateMachine.@this = this;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// latestVersion is stored on the state machine unchanged, and the state machine alone decides
    /// how to use it.
    /// </summary>
    public ValueTask<bool> MarkAsOutOfSync(int latestVersion)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.OutOfSyncStateMachine);
      stateMachine.@this = this;
      stateMachine.latestVersion = latestVersion;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    public ValueTask<bool> MarkAsTenantNotConfigured()
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.TenantNotConfiguredStateMachine);
      stateMachine.@this = this;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    public ValueTask<bool> MarkAsTenantMismatch(string triggerTenantId)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.TenantMismatchStateMachine);
      stateMachine.@this = this;
      stateMachine.triggerTenantId = triggerTenantId;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// Uses the non-generic builder, so the returned ValueTask carries completion or failure but no
    /// result value.
    /// </summary>
    public ValueTask RecordProcessingFailure(string errorMessage)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.MarkLastMessageFailedStateMachine);
      stateMachine.@this = this;
      stateMachine.errorMessage = errorMessage;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    public ValueTask ClearProcessingFailure()
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.ClearLastMessageFailureStateMachine);
      stateMachine.@this = this;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    public ValueTask StartLinkedTask()
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.ResetMetricsAndNotifyStateMachine);
      stateMachine.@this = this;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// From here on the members are explicit interface implementations. The properties repeat the
    /// public expressions and the methods forward to the public methods, so both views read the
    /// same fields and stay consistent.
    /// </summary>
    Models.Triggers.TriggerDataModel Models.Triggers.IGatewayPushTriggerInstance.TriggerDataModel => _triggerDataModel;

    /// <summary>
    /// Repeats the public Configuration expression, so it throws in the same None case.
    /// </summary>
    Models.Triggers.GatewayPushConfiguration Models.Triggers.IGatewayPushTriggerInstance.Configuration =>
      _triggerDataModel.configuration.Item2.Value;

    Models.Triggers.GatewayPushSyncState Models.Triggers.IGatewayPushTriggerInstance.SyncState =>
      getOperationalState().syncState;

    Models.Triggers.GatewayPushAuthorizationState Models.Triggers.IGatewayPushTriggerInstance.AuthorizationState =>
      getOperationalState().authorizationState;

    FSharpOption<int> Models.Triggers.IGatewayPushTriggerInstance.CurrentVersion => _currentVersion;

    /// <summary>
    /// Forwards to the public method, so calls through the interface start the same state machine.
    /// </summary>
    ValueTask<Models.Triggers.TriggerDataModel> Models.Triggers.IGatewayPushTriggerInstance.SetLocalConfiguration(
        Models.Triggers.GatewayPushConfiguration newConfig) =>
      SetLocalConfiguration(newConfig);

    ValueTask<Models.Triggers.TriggerDataModel> Models.Triggers.IGatewayPushTriggerInstance.SetSyncedConfiguration(
        Models.Triggers.GatewayPushConfiguration newConfig, int version,
        Models.Triggers.GatewayPushAuthorizationState authState) => SetSyncedConfiguration(newConfig, version, authState);

    ValueTask<bool> Models.Triggers.IGatewayPushTriggerInstance.MarkAsNotFound() => MarkAsNotFound();

    ValueTask<bool> Models.Triggers.IGatewayPushTriggerInstance.MarkAsUnreachable() => MarkAsUnreachable();

    ValueTask<bool> Models.Triggers.IGatewayPushTriggerInstance.MarkAsOutOfSync(int latestVersion) =>
      MarkAsOutOfSync(latestVersion);

    ValueTask<bool> Models.Triggers.IGatewayPushTriggerInstance.MarkAsTenantNotConfigured() =>
      MarkAsTenantNotConfigured();

    ValueTask<bool> Models.Triggers.IGatewayPushTriggerInstance.MarkAsTenantMismatch(string triggerTenantId) =>
      MarkAsTenantMismatch(triggerTenantId);

    ValueTask Models.Triggers.IGatewayPushTriggerInstance.RecordProcessingFailure(string errorMessage) =>
      RecordProcessingFailure(errorMessage);

    ValueTask Models.Triggers.IGatewayPushTriggerInstance.StartLinkedTask() => StartLinkedTask();

    /// <summary>
    /// Unwraps the GatewayPushOperational union case and returns its payload.
    /// </summary>
    internal Models.Triggers.GatewayPushOperationalState getOperationalState()
    {
      var state = _triggerDataModel.operationalState;
      if (state is Models.Triggers.TriggerOperationalState.GatewayPushOperational gatewayPushOperational)
      {
        var result = gatewayPushOperational.item;
        return result;
      }
      // Every property that reads the operational state goes through here. SyncState,
      // AuthorizationState and evaluateErrorMessage therefore throw whenever the model's operationalState holds
      // any other TriggerOperationalState case.
      throw new Exception("Expected GatewayPushOperational state but found different operational state");
    }

    /// <summary>
    /// Example: a processing state of LastMessageFailed with message "timeout" and time t gives
    /// Some(("timeout", t)). Any other processing state hands the whole operational state to
    /// DescribeOperationalState, with null as its second argument, and returns that call's result.
    /// </summary>
    internal FSharpOption<Tuple<string, DateTime>> evaluateErrorMessage(Models.Triggers.GatewayPushOperationalState state)
    {
      var processingState = state.processingState;
      if (processingState is Models.Triggers.GatewayPushProcessingState.LastMessageFailed lastMessageFailed)
      {
        // Both fields come straight from the failed-state case, so the tuple holds the message and
        // time exactly as they were recorded.
        DateTime occurredAt = lastMessageFailed._occurredAt;
        string errorMessage = lastMessageFailed._errorMessage;
        return FSharpOption<Tuple<string, DateTime>>.Some(new Tuple<string, DateTime>(errorMessage, occurredAt));
      }
      return ComparisonHelpers.GatewayPushStatusFormatter.DescribeOperationalState(state, null);
    }

    /// <summary>
    /// Internal counterpart of the public operations: the state machine gets both this instance and
    /// the new model and completes as a plain ValueTask.
    /// </summary>
    internal ValueTask setModelAndNotify(Models.Triggers.TriggerDataModel model)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.ErrorMessageUpdateStateMachine);
      stateMachine.@this = this;
      stateMachine.model = model;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }

    /// <summary>
    /// Internal helper whose bool task comes from SyncStateUpdateStateMachine; the new sync state
    /// is handed over only through the struct's newSyncState field.
    /// </summary>
    internal ValueTask<bool> updateSyncState(Models.Triggers.GatewayPushSyncState newSyncState)
    {
      var stateMachine = default(ComparisonHelpers.GatewayPushStatusFormatter.SyncStateUpdateStateMachine);
      stateMachine.@this = this;
      stateMachine.newSyncState = newSyncState;
      stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<bool>.Create();
      stateMachine.Data.MethodBuilder.Start(ref stateMachine);
      return stateMachine.Data.MethodBuilder.Task;
    }
  }
}
