/*
 * Exposes the trigger coordinator's operations as Task-returning entry points: initialization,
 * trigger configuration and removal, restart and reset, enqueueing of executor messages, worker
 * failures and events, starting processing, handover and shutdown. Each public method first
 * refuses to run while InitializationState is below 1. It then copies this and its arguments into
 * a fresh value-type state machine from TriggerDataStateMachines, starts it with a method builder
 * and returns the builder's task, so the work itself is done by those state machines. The explicit
 * interface implementations repeat the same check and forward to the class's own methods. The
 * internal helpers at the end package a callback over ITriggerSourceController values in the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers;
[System.Serializable]
[Microsoft.FSharp.Core.SealedAttribute]
[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public sealed partial class TaskTriggerCoordinator : Morph.Server.FSLogic.Interfaces.ICanConsumeAsync<
    Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage>, 
    Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator
{

  internal Morph.Server.FSLogic.Interfaces.Triggers.IScheduleController scheduleController;
  /// <summary>
  /// The mailbox holds TaskTriggerCoordinatorMessage values, the same message type this class
  /// consumes through its ICanConsumeAsync implementation of HandleAsync and HandleException.
  /// </summary>
  internal Morph.Server.FSLogic.Interfaces.IMailboxQueue<TaskTriggerCoordinatorMessage> mailboxQueue;
  internal Morph.Server.FSLogic.Interfaces.Triggers.IGatewayPushController gatewayPushController;
  internal Morph.Server.FSLogic.Interfaces.Triggers.IPollerController pollerController;
  internal Morph.Server.FSLogic.Interfaces.Triggers.IEventListenerController listenerController;
  /// <summary>
  /// Array form of trigger source controllers; the helpers at the end of the file take callbacks
  /// whose first argument is an ITriggerSourceController.
  /// </summary>
  internal Morph.Server.FSLogic.Interfaces.Triggers.ITriggerSourceController[] controllers;
  /// <summary>
  /// Acts as the gate for every public and interface entry point: any value below 1 makes them
  /// throw through FailInit. This file only reads the field and never assigns it, so it must be
  /// raised elsewhere before any call can succeed.
  /// </summary>
  internal int InitializationState;


  /// <summary>
  /// Starts the initialization state machine with the server space and the triggers data store. The
  /// checks in the other entry points only look at InitializationState, not at whether this method
  /// has run or completed.
  /// </summary>
  public System.Threading.Tasks.Task InitializeAsync(Morph.Server.FSLogic.Models.IServerSpace serverSpace, Morph.Server.FSLogic.Interfaces.Triggers.ITriggersDataStore triggerDataStore)
  {
    // The check runs before any task exists, so an uninitialized object throws synchronously to
    // the caller instead of returning a faulted Task.
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    // The state machine is a value type, since default(...) followed by field assignments would
    // otherwise dereference null; each call gets its own copy carrying this and the arguments.
    var stateMachine = default(TriggerDataStateMachines.InitializeStateMachine);
    stateMachine.@this = this;
    stateMachine.serverSpace = serverSpace;
    stateMachine.triggerDataStore = triggerDataStore;
    // The builder is stored inside the state machine it drives, which is the usual pairing for
    // AsyncTaskMethodBuilder.
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    // Start runs the state machine's first step synchronously on the calling thread, up to its
    // first incomplete await, before this method returns.
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    // The returned Task completes when the state machine finishes; the caller observes the outcome
    // only through this Task.
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Only id is copied into the state machine; job is accepted but not stored, so the removal work
  /// sees the id alone.
  /// </summary>
  public System.Threading.Tasks.Task Remove(Morph.Server.FSLogic.Models.ServerJob job, Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.RemoveStateMachine);
    stateMachine.@this = this;
    stateMachine.id = id;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Carries only the composite id into the restart state machine; no job or cancellation token is
  /// passed.
  /// </summary>
  public System.Threading.Tasks.Task Restart(Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.RestartStateMachine);
    stateMachine.@this = this;
    stateMachine.id = id;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Same shape as Restart, but it starts the reset state machine for the given id.
  /// </summary>
  public System.Threading.Tasks.Task Reset(Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.ResetStateMachine);
    stateMachine.@this = this;
    stateMachine.id = id;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// configs is stored as the given IEnumerable and is not enumerated here, so a lazy sequence is
  /// only evaluated inside the state machine. The cancellation token travels with it.
  /// </summary>
  public System.Threading.Tasks.Task ConfigureMany(Morph.Server.FSLogic.Models.ServerJob job, System.Collections.Generic.IEnumerable<Morph.Server.FSLogic.Models.Triggers.TriggerSourceConfiguration> configs, System.Threading.CancellationToken cancellationToken)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.ConfigureManyStateMachine);
    stateMachine.@this = this;
    stateMachine.job = job;
    stateMachine.configs = configs;
    stateMachine.cancellationToken = cancellationToken;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Hands the executor message envelope to its own state machine; whether it is queued or handled
  /// directly is decided there.
  /// </summary>
  public System.Threading.Tasks.Task EnqueueHostedExecutorMessageAsync(Morph.Server.FSLogic.Models.Triggers.HostedExecutorMessageEnvelope msg)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.EnqueueHostedExecutorMessageStateMachine);
    stateMachine.@this = this;
    stateMachine.msg = msg;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Carries only the failed worker's Guid into the state machine.
  /// </summary>
  public System.Threading.Tasks.Task EnqueueWorkerFailed(System.Guid workerId)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.EnqueueWorkerFailedStateMachine);
    stateMachine.@this = this;
    stateMachine.workerId = workerId;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Wraps an EventBase in the event state machine in the same way as the other enqueue methods.
  /// </summary>
  public System.Threading.Tasks.Task EnqueueEvent(Morph.Server.FSLogic.Events.EventBase e)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.EnqueueEventStateMachine);
    stateMachine.@this = this;
    stateMachine.e = e;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Takes no arguments, so the state machine receives only this and works from the coordinator's
  /// fields.
  /// </summary>
  public System.Threading.Tasks.Task StartProcessingAsync()
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.StartProcessingStateMachine);
    stateMachine.@this = this;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// The explicit ITriggerCoordinator.InitiateHandoverAsync forwards here, so handover and roaming
  /// refer to the same operation. The InitiateHandoverReason value is passed through unchanged.
  /// </summary>
  public System.Threading.Tasks.Task InitiateRoamingAsync(Morph.Server.FSLogic.Models.Triggers.InitiateHandoverReason initiateRoamingReason)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.InitiateRoamingStateMachine);
    stateMachine.@this = this;
    stateMachine.initiateRoamingReason = initiateRoamingReason;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// The consumer side for TaskTriggerCoordinatorMessage values, matching the mailbox queue's
  /// element type.
  /// </summary>
  public System.Threading.Tasks.Task HandleAsync(Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage message)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.HandleAsyncStateMachine);
    stateMachine.@this = this;
    stateMachine.message = message;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

  /// <summary>
  /// Receives both the message that was being handled and the exception, and passes both to the
  /// state machine.
  /// </summary>
  public System.Threading.Tasks.Task HandleException(Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage message, System.Exception ex)
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.HandleExceptionStateMachine);
    stateMachine.@this = this;
    stateMachine.message = message;
    stateMachine.ex = ex;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }
  /// <summary>
  /// The explicit implementations check InitializationState themselves and then call a public
  /// method that checks it again. The result is the same, but the throw comes from the first check.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.InitializeAsync(Morph.Server.FSLogic.Models.IServerSpace serverSpace, Morph.Server.FSLogic.Interfaces.Triggers.ITriggersDataStore triggerDataStore)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.InitializeAsync(serverSpace, triggerDataStore);
  }
  /// <summary>
  /// Forwards to the class's own CreateTrigger with the same job, configuration and token. The
  /// resulting TriggerDataModel is returned unchanged.
  /// </summary>
  System.Threading.Tasks.Task<Morph.Server.FSLogic.Models.Triggers.TriggerDataModel> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.CreateTrigger(
    Morph.Server.FSLogic.Models.ServerJob job,
    Morph.Server.FSLogic.Models.Triggers.TriggerSourceConfiguration config,
    System.Threading.CancellationToken cancellationToken)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.CreateTrigger(job, config, cancellationToken);
  }
  /// <summary>
  /// Same forwarding as CreateTrigger, but to UpdateTrigger.
  /// </summary>
  System.Threading.Tasks.Task<Morph.Server.FSLogic.Models.Triggers.TriggerDataModel> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.UpdateTrigger(
    Morph.Server.FSLogic.Models.ServerJob job,
    Morph.Server.FSLogic.Models.Triggers.TriggerSourceConfiguration config,
    System.Threading.CancellationToken cancellationToken)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.UpdateTrigger(job, config, cancellationToken);
  }
  /// <summary>
  /// Passes job as well as id, although the public Remove keeps only id.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.Remove(
    Morph.Server.FSLogic.Models.ServerJob job,
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.Remove(job, id);
  }
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.Restart(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.Restart(id);
  }
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.Reset(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.Reset(id);
  }
  /// <summary>
  /// Forwards the id and token to the class's DeAuthorize and returns its TriggerDataModel task
  /// unchanged.
  /// </summary>
  System.Threading.Tasks.Task<Morph.Server.FSLogic.Models.Triggers.TriggerDataModel> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.DeAuthorize(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id,
    System.Threading.CancellationToken cancellationToken)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.DeAuthorize(id, cancellationToken);
  }
  /// <summary>
  /// Passes the configuration sequence through without enumerating it, so enumeration happens in
  /// the ConfigureMany state machine.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.ConfigureMany(
    Morph.Server.FSLogic.Models.ServerJob job,
    System.Collections.Generic.IEnumerable<Morph.Server.FSLogic.Models.Triggers.TriggerSourceConfiguration> configs,
    System.Threading.CancellationToken cancellationToken)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.ConfigureMany(job, configs, cancellationToken);
  }
  /// <summary>
  /// Forwards the id sequence to GetMany, whose task yields an array of TriggerDataModel.
  /// </summary>
  System.Threading.Tasks.Task<Morph.Server.FSLogic.Models.Triggers.TriggerDataModel[]> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.GetMany(System.Collections.Generic.IEnumerable<Morph.Server.FSLogic.Models.CompositeTriggerSourceId> ids)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.GetMany(ids);
  }
  /// <summary>
  /// The result is an F# option. In .NET an F# None is represented as null, so C# callers should
  /// test it with FSharpOption.get_IsSome rather than reading Value.
  /// </summary>
  System.Threading.Tasks.Task<Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.Triggers.TriggerDataModel>> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.TryGet(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.TryGet(id);
  }
  /// <summary>
  /// Forwards to GetAll, whose task yields a Dictionary keyed by CompositeTriggerSourceId.
  /// </summary>
  System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<Morph.Server.FSLogic.Models.CompositeTriggerSourceId, Morph.Server.FSLogic.Models.Triggers.TriggerDataModel>> Morph.Server.FSLogic.Interfaces.Triggers.ITaskTriggerCoordinator.GetAll()
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.GetAll();
  }
  /// <summary>
  /// Forwards to the public method that wraps the envelope in its state machine; the parameter name
  /// differs but the value is passed unchanged.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.EnqueueHostedExecutorMessageAsync(
    Morph.Server.FSLogic.Models.Triggers.HostedExecutorMessageEnvelope messageEnv)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.EnqueueHostedExecutorMessageAsync(messageEnv);
  }
  /// <summary>
  /// Forwards to the public StartProcessingAsync, which has no parameters.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.StartProcessingAsync()
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.StartProcessingAsync();
  }
  /// <summary>
  /// The interface name says handover, but the call goes to InitiateRoamingAsync with the same
  /// reason value.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.InitiateHandoverAsync(
    Morph.Server.FSLogic.Models.Triggers.InitiateHandoverReason initiateRoamingReason)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.InitiateRoamingAsync(initiateRoamingReason);
  }
  /// <summary>
  /// Forwards the worker's Guid to the public EnqueueWorkerFailed.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.EnqueueWorkerFailed(
    System.Guid workerId)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.EnqueueWorkerFailed(workerId);
  }
  /// <summary>
  /// Forwards the event to the public EnqueueEvent; evnt and e name the same value.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.EnqueueEvent(
    Morph.Server.FSLogic.Events.EventBase evnt)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.EnqueueEvent(evnt);
  }
  /// <summary>
  /// Shutdown has no public counterpart in this class. It is reachable only through
  /// ITriggerCoordinator and builds its shutdown state machine here directly.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.Triggers.ITriggerCoordinator.ShutdownAsync()
  {
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }
    var stateMachine = default(TriggerDataStateMachines.ShutdownStateMachine);
    stateMachine.@this = this;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }
  /// <summary>
  /// Lets the coordinator act as an ICanConsumeAsync of its own message type by forwarding to the
  /// public HandleAsync.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.ICanConsumeAsync<Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage>.HandleAsync(
    Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage message)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.HandleAsync(message);
  }
  /// <summary>
  /// Forwards the failed message and its exception together to the public HandleException.
  /// </summary>
  System.Threading.Tasks.Task Morph.Server.FSLogic.Interfaces.ICanConsumeAsync<Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage>.HandleException(
    Morph.Server.FSLogic.Triggers.TaskTriggerCoordinatorMessage message,
    System.Exception ex)
  {
    var coordinator = this;
    if (InitializationState < 1)
    {
      Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
    }

    return coordinator.HandleException(message, ex);
  }
  /// <summary>
  /// Packages a composite id and a curried F# function (controller, then id, giving a ValueTask)
  /// into a state machine. Unlike the entry points, this helper does not check InitializationState.
  /// </summary>
  internal System.Threading.Tasks.Task actionOnAllControllers(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id,
    Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Interfaces.Triggers.ITriggerSourceController,
    Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CompositeTriggerSourceId,
    System.Threading.Tasks.ValueTask>> f)
  {
    // The state machine receives the callback unevaluated; it is applied to controllers only
    // inside the state machine.
    var stateMachine = default(TriggerDataStateMachines.ActionOnAllControllersStateMachine);
    stateMachine.@this = this;
    stateMachine.id = id;
    stateMachine.f = f;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }


  /// <summary>
  /// Same packaging as actionOnAllControllers, but for callbacks that return Task instead of
  /// ValueTask, so Task-based controller operations can be passed without wrapping.
  /// </summary>
  internal System.Threading.Tasks.Task taskActionOnAllControllers(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId id,
    Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Interfaces.Triggers.ITriggerSourceController,
    Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CompositeTriggerSourceId,
    System.Threading.Tasks.Task>> f)
  {
    var stateMachine = default(TriggerDataStateMachines.TaskActionOnAllControllersStateMachine);
    stateMachine.@this = this;
    stateMachine.id = id;
    stateMachine.f = f;
    stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }





  /// <summary>
  /// Takes an array of ids and a curried callback that maps a controller and the whole id array to
  /// a ValueTask of results. The caller gets back a ValueTask of T[]. As with any ValueTask, it
  /// should be awaited only once.
  /// </summary>
  internal System.Threading.Tasks.ValueTask<T[]> actionOnAllControllersWithManyResult<T>(
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId[] ids,
    Microsoft.FSharp.Core.FSharpFunc<
    Morph.Server.FSLogic.Interfaces.Triggers.ITriggerSourceController,
    Microsoft.FSharp.Core.FSharpFunc<
    Morph.Server.FSLogic.Models.CompositeTriggerSourceId[],
    System.Threading.Tasks.ValueTask<T[]>>> f)
  {
    var stateMachine = default(TriggerDataStateMachines.ActionOnAllControllersWithManyResultStateMachine<T>);
    stateMachine.@this = this;
    stateMachine.ids = ids;
    stateMachine.f = f;
    // Uses AsyncValueTaskMethodBuilder so the result type matches the ValueTask<T[]> signature,
    // unlike the Task builders used elsewhere in this file.
    stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<T[]>.Create();
    stateMachine.Data.MethodBuilder.Start(ref stateMachine);
    return stateMachine.Data.MethodBuilder.Task;
  }

}
