using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.FSLogic.Triggers;

/// <summary>
/// The task trigger coordinator of one space (TaskTriggerCoordinator.EntryPoints.cs holds its entry points): its constructor,
/// the class members its interface members forward to, and the state machines its entry points start, each of
/// which runs one step of the coordinator below. A task's trigger goes to the controller of its kind (schedule,
/// gateway push, poller, listener); a controller that the server does not register is absent, and a trigger of its
/// kind is not run. Messages of the hosted executors, handovers, failed workers and the shutdown go through the
/// coordinator's mailbox once processing has started.
/// </summary>
public sealed partial class TaskTriggerCoordinator
{
  internal IServerSpace _serverSpace;
  internal ITriggersDataStore _triggerDataStore;
  internal IEventBusPipe<TaskTriggerCoordinator> eventBusPipe;

  public TaskTriggerCoordinator(IScheduleController scheduleController, IMailboxQueue<TaskTriggerCoordinatorMessage> mailboxQueue,
    IEventBusPipe<TaskTriggerCoordinator> eventBusPipe, IGatewayPushController gatewayPushController = null,
    IPollerController pollerController = null, IEventListenerController listenerController = null)
  {
    this.scheduleController = scheduleController;
    this.mailboxQueue = mailboxQueue;
    this.eventBusPipe = eventBusPipe;
    this.gatewayPushController = gatewayPushController;
    this.pollerController = pollerController;
    this.listenerController = listenerController;
    this.controllers = new ITriggerSourceController[] { scheduleController, gatewayPushController, pollerController, listenerController }
      .Where(c => c != null).ToArray();
    this.InitializationState = 1;
  }

  /// <summary>
  /// Runs the trigger on the controller of its kind and puts its configuration on the task (replacing one of the
  /// same id).
  /// </summary>
  public async Task<TriggerDataModel> CreateTrigger(ServerJob job, TriggerSourceConfiguration config, CancellationToken cancellationToken)
  {
    var model = await configureOne(job, config, true, cancellationToken).ConfigureAwait(false);
    if (OptionExt.IsNone(model))
      throw new NotSupportedException($"No trigger controller runs triggers of type {config.TriggerType} on this server.");
    job.triggers = job.triggers.Where(t => !t.Id.Equals(config.Id)).Append(config).ToArray();
    return model.Value;
  }

  public async Task<TriggerDataModel> UpdateTrigger(ServerJob job, TriggerSourceConfiguration config, CancellationToken cancellationToken)
  {
    var model = await configureOne(job, config, false, cancellationToken).ConfigureAwait(false);
    if (OptionExt.IsNone(model))
      throw new NotSupportedException($"No trigger controller runs triggers of type {config.TriggerType} on this server.");
    job.triggers = job.triggers.Select(t => t.Id.Equals(config.Id) ? config : t).ToArray();
    return model.Value;
  }

  public async Task<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids) =>
    await actionOnAllControllersWithManyResult(ids.ToArray(),
      FuncConvert.FromFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId[], ValueTask<TriggerDataModel[]>>>(c =>
        FuncConvert.FromFunc<CompositeTriggerSourceId[], ValueTask<TriggerDataModel[]>>(i => c.GetMany(i)))).ConfigureAwait(false);

  public async Task<Dictionary<CompositeTriggerSourceId, TriggerDataModel>> GetAll()
  {
    var all = new Dictionary<CompositeTriggerSourceId, TriggerDataModel>();
    foreach (var controller in controllers)
    {
      foreach (var model in await controller.GetAll().ConfigureAwait(false))
        all[model.Configuration.Id] = model;
    }
    return all;
  }

  /// <summary>
  /// The first controller that holds the trigger answers; TriggerCaching has no case that any caller names, so
  /// none is chosen (null).
  /// </summary>
  public async Task<FSharpOption<TriggerDataModel>> TryGet(CompositeTriggerSourceId id)
  {
    foreach (var controller in controllers)
    {
      var model = await controller.TryGetSingle(id, null).ConfigureAwait(false);
      if (OptionExt.IsSome(model)) return model;
    }
    return FSharpOption<TriggerDataModel>.None;
  }

  /// <summary>
  /// Only a gateway push trigger is authorized, so only its controller de-authorizes.
  /// </summary>
  public Task<TriggerDataModel> DeAuthorize(CompositeTriggerSourceId id, CancellationToken cancellationToken) =>
    gatewayPushController != null
      ? gatewayPushController.DeAuthorize(id, cancellationToken)
      : throw new NotSupportedException("No gateway push trigger controller runs on this server.");

  /// <summary>
  /// None when no registered controller runs triggers of that kind.
  /// </summary>
  private async Task<FSharpOption<TriggerDataModel>> configureOne(ServerJob job, TriggerSourceConfiguration config, bool isNew, CancellationToken ct)
  {
    switch (config)
    {
      case SchedulerConfiguration schedule:
        return await scheduleController.CreateNewOrUpdate(job, schedule, ct).ConfigureAwait(false);
      case PollerConfiguration poller when pollerController != null:
        return await pollerController.CreateNewOrUpdate(poller, ct).ConfigureAwait(false);
      case ListenerConfiguration listener when listenerController != null:
        return await listenerController.CreateNewOrUpdate(listener, ct).ConfigureAwait(false);
      case GatewayPushConfiguration push when gatewayPushController != null:
        return isNew
          ? await gatewayPushController.Create(push, ct).ConfigureAwait(false)
          : await gatewayPushController.Update(push, ct).ConfigureAwait(false);
      default:
        return FSharpOption<TriggerDataModel>.None;
    }
  }

  private async Task initializeCore(IServerSpace serverSpace, ITriggersDataStore triggerDataStore)
  {
    _serverSpace = serverSpace;
    _triggerDataStore = triggerDataStore;
    await scheduleController.InitializeAsync(serverSpace).ConfigureAwait(false);
    if (gatewayPushController != null) await gatewayPushController.InitializeAsync(serverSpace).ConfigureAwait(false);
    if (pollerController != null) await pollerController.InitializeAsync(serverSpace, triggerDataStore).ConfigureAwait(false);
    if (listenerController != null) await listenerController.InitializeAsync(serverSpace).ConfigureAwait(false);
  }

  /// <summary>
  /// The triggers of one task as it is loaded: the gateway push triggers go to their controller in one call, the
  /// others one by one; a trigger whose kind no controller runs is logged and left.
  /// </summary>
  private async Task configureManyCore(ServerJob job, IEnumerable<TriggerSourceConfiguration> configs, CancellationToken ct)
  {
    var all = configs.ToArray();
    var pushes = all.OfType<GatewayPushConfiguration>().ToArray();
    if (pushes.Length != 0 && gatewayPushController != null)
      await gatewayPushController.MassConfigureAsync(pushes, ct).ConfigureAwait(false);
    foreach (var config in all.Where(c => !(c is GatewayPushConfiguration && gatewayPushController != null)))
    {
      var model = await configureOne(job, config, true, ct).ConfigureAwait(false);
      if (OptionExt.IsNone(model))
        eventBusPipe.LogWarn($"The trigger {config.Id.AsString()} of task {job.ID} in space {_serverSpace?.Name} is not run: no trigger controller runs triggers of type {config.TriggerType} on this server.");
    }
  }

  /// <summary>
  /// The bus events the trigger host router hands on that a controller takes: those of the gateway web hooks go to
  /// the gateway push controller; the others (a schedule coming due, a trigger created or updated, which the
  /// coordinator has already configured) change nothing here.
  /// </summary>
  private async Task enqueueEventCore(EventBase e)
  {
    if (gatewayPushController == null) return;
    switch (e)
    {
      case WebhookConfigurationChangedEvent m:
        await gatewayPushController.HandleWebhookConfigurationChanged(m.WebhookId, m.Version, m.TenantId).ConfigureAwait(false);
        break;
      case GatewayPushTriggerNotificationEvent m:
        await gatewayPushController.HandleGatewayPushNotification(m.WebhookId, m.TenantId, m.Message).ConfigureAwait(false);
        break;
      case GatewayPushTriggerNotificationFailureEvent m:
        await gatewayPushController.HandleGatewayPushNotificationFailure(m.WebhookId, m.TenantId, m.ErrorMessage).ConfigureAwait(false);
        break;
      case GatewayEndpointDeletedEvent m:
        await gatewayPushController.HandleGatewayEndpointDeleted(m.EndpointId).ConfigureAwait(false);
        break;
      case GatewayHardReconnectOccuredEvent:
        await gatewayPushController.ResyncAllAsync(CancellationToken.None).ConfigureAwait(false);
        break;
      case GatewayConfigurationChanged:
        await gatewayPushController.HandleTenantConfigurationChanged(CancellationToken.None).ConfigureAwait(false);
        break;
    }
  }

  private async Task startProcessingCore()
  {
    mailboxQueue.SetConsumer(this);
    foreach (var controller in controllers)
      await controller.StartProcessingAsync().ConfigureAwait(false);
  }

  /// <summary>
  /// A message of the mailbox goes to the controllers that take it: the poller and the listener controller.
  /// </summary>
  private async Task handleCore(TaskTriggerCoordinatorMessage message)
  {
    switch (message)
    {
      case TaskTriggerCoordinatorMessage.HostedExecutorMessage m:
        if (pollerController != null) await pollerController.ReceiveHostedExecutorMessageAsync(m.Item).ConfigureAwait(false);
        if (listenerController != null) await listenerController.ReceiveHostedExecutorMessageAsync(m.Item).ConfigureAwait(false);
        break;
      case TaskTriggerCoordinatorMessage.InitiateHandover m:
        if (pollerController != null) await pollerController.InitiateHandoverAsync(m.Item).ConfigureAwait(false);
        if (listenerController != null) await listenerController.InitiateHandoverAsync(m.Item).ConfigureAwait(false);
        break;
      case TaskTriggerCoordinatorMessage.WorkerFailed m:
        if (pollerController != null) await pollerController.WorkerFailedAsync(m.workerId).ConfigureAwait(false);
        if (listenerController != null) await listenerController.WorkerFailedAsync(m.workerId).ConfigureAwait(false);
        break;
      case var _ when message.IsShutdownCoordinator:
        if (pollerController != null) await pollerController.ShutdownAsync().ConfigureAwait(false);
        if (listenerController != null) await listenerController.ShutdownAsync().ConfigureAwait(false);
        if (gatewayPushController != null) await gatewayPushController.ShutdownAsync().ConfigureAwait(false);
        break;
    }
  }

  /// <summary>
  /// The schedules stop at once (their triggers are dropped: the next start of the feature configures them
  /// anew); the shutdown of the other controllers is put on the mailbox before it is completed.
  /// </summary>
  private async Task shutdownCore()
  {
    foreach (var model in await scheduleController.GetAll().ConfigureAwait(false))
      await scheduleController.Remove(model.Configuration.Id).ConfigureAwait(false);
    mailboxQueue.Enqueue(TaskTriggerCoordinatorMessage.ShutdownCoordinator);
    mailboxQueue.Complete();
  }

  private async Task actionOnAllControllersCore(CompositeTriggerSourceId id,
    FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, ValueTask>> f)
  {
    foreach (var controller in controllers)
      await f.Invoke(controller).Invoke(id).ConfigureAwait(false);
  }

  private async Task taskActionOnAllControllersCore(CompositeTriggerSourceId id,
    FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, Task>> f)
  {
    foreach (var controller in controllers)
      await f.Invoke(controller).Invoke(id).ConfigureAwait(false);
  }

  private async Task<T[]> actionOnAllControllersWithManyResultCore<T>(CompositeTriggerSourceId[] ids,
    FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId[], ValueTask<T[]>>> f)
  {
    var results = new List<T>();
    foreach (var controller in controllers)
      results.AddRange(await f.Invoke(controller).Invoke(ids).ConfigureAwait(false));
    return results.ToArray();
  }

  private static FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, TResult>> onController<TResult>(
    Func<ITriggerSourceController, CompositeTriggerSourceId, TResult> f) =>
    FuncConvert.FromFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, TResult>>(c =>
      FuncConvert.FromFunc<CompositeTriggerSourceId, TResult>(i => f(c, i)));

  /// <summary>
  /// The state machines the entry points start: each holds the entry point's arguments and runs the matching step
  /// of the coordinator to its end, completing its builder's task with the step's outcome.
  /// </summary>
  internal static class TriggerDataStateMachines
  {
    internal struct TaskMachineData
    {
      public AsyncTaskMethodBuilder MethodBuilder;
      internal TaskAwaiter Awaiter;
      internal bool Started;
    }

    internal struct ValueTaskMachineData<TResult>
    {
      public AsyncValueTaskMethodBuilder<TResult> MethodBuilder;
      internal TaskAwaiter<TResult> Awaiter;
      internal bool Started;
    }

    private static void Step<TMachine>(ref TMachine machine, ref TaskMachineData data, Func<Task> step) where TMachine : struct, IAsyncStateMachine
    {
      try
      {
        if (!data.Started)
        {
          data.Started = true;
          data.Awaiter = step().GetAwaiter();
          if (!data.Awaiter.IsCompleted)
          {
            data.MethodBuilder.AwaitUnsafeOnCompleted(ref data.Awaiter, ref machine);
            return;
          }
        }
        data.Awaiter.GetResult();
      }
      catch (Exception ex)
      {
        data.MethodBuilder.SetException(ex);
        return;
      }
      data.MethodBuilder.SetResult();
    }

    private static void Step<TMachine, TResult>(ref TMachine machine, ref ValueTaskMachineData<TResult> data, Func<Task<TResult>> step) where TMachine : struct, IAsyncStateMachine
    {
      TResult result;
      try
      {
        if (!data.Started)
        {
          data.Started = true;
          data.Awaiter = step().GetAwaiter();
          if (!data.Awaiter.IsCompleted)
          {
            data.MethodBuilder.AwaitUnsafeOnCompleted(ref data.Awaiter, ref machine);
            return;
          }
        }
        result = data.Awaiter.GetResult();
      }
      catch (Exception ex)
      {
        data.MethodBuilder.SetException(ex);
        return;
      }
      data.MethodBuilder.SetResult(result);
    }

    internal struct InitializeStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public IServerSpace serverSpace;
      public ITriggersDataStore triggerDataStore;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var space = serverSpace; var store = triggerDataStore;
        Step(ref this, ref Data, () => c.initializeCore(space, store));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct RemoveStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId id;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var i = id;
        Step(ref this, ref Data, () => c.actionOnAllControllers(i, onController((t, x) => t.Remove(x))));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct RestartStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId id;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var i = id;
        Step(ref this, ref Data, () => c.taskActionOnAllControllers(i, onController((t, x) => t.Restart(x))));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct ResetStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId id;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var i = id;
        Step(ref this, ref Data, () => c.actionOnAllControllers(i, onController((t, x) => t.Reset(x))));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct ConfigureManyStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public ServerJob job;
      public IEnumerable<TriggerSourceConfiguration> configs;
      public CancellationToken cancellationToken;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var j = job; var all = configs; var ct = cancellationToken;
        Step(ref this, ref Data, () => c.configureManyCore(j, all, ct));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct EnqueueHostedExecutorMessageStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public HostedExecutorMessageEnvelope msg;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var m = msg;
        Step(ref this, ref Data, () => c.mailboxQueue.EnqueueAsync(TaskTriggerCoordinatorMessage.NewHostedExecutorMessage(m)));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct EnqueueWorkerFailedStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public Guid workerId;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var w = workerId;
        Step(ref this, ref Data, () => c.mailboxQueue.EnqueueAsync(TaskTriggerCoordinatorMessage.NewWorkerFailed(w)));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct EnqueueEventStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public EventBase e;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var evnt = e;
        Step(ref this, ref Data, () => c.enqueueEventCore(evnt));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct StartProcessingStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this;
        Step(ref this, ref Data, () => c.startProcessingCore());
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct InitiateRoamingStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public InitiateHandoverReason initiateRoamingReason;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var reason = initiateRoamingReason;
        Step(ref this, ref Data, () => c.mailboxQueue.EnqueueAsync(TaskTriggerCoordinatorMessage.NewInitiateHandover(reason)));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct HandleAsyncStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public TaskTriggerCoordinatorMessage message;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var m = message;
        Step(ref this, ref Data, () => c.handleCore(m));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct HandleExceptionStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public TaskTriggerCoordinatorMessage message;
      public Exception ex;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var m = message; var e = ex;
        Step(ref this, ref Data, () =>
        {
          c.eventBusPipe.LogException(e, $"The task trigger coordinator of space {c._serverSpace?.Name} failed to handle a {m?.GetType().Name} message.");
          return Task.CompletedTask;
        });
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct ShutdownStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this;
        Step(ref this, ref Data, () => c.shutdownCore());
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct ActionOnAllControllersStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId id;
      public FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, ValueTask>> f;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var i = id; var fn = f;
        Step(ref this, ref Data, () => c.actionOnAllControllersCore(i, fn));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct TaskActionOnAllControllersStateMachine : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId id;
      public FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId, Task>> f;
      public TaskMachineData Data;

      public void MoveNext()
      {
        var c = @this; var i = id; var fn = f;
        Step(ref this, ref Data, () => c.taskActionOnAllControllersCore(i, fn));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }

    internal struct ActionOnAllControllersWithManyResultStateMachine<T> : IAsyncStateMachine
    {
      public TaskTriggerCoordinator @this;
      public CompositeTriggerSourceId[] ids;
      public FSharpFunc<ITriggerSourceController, FSharpFunc<CompositeTriggerSourceId[], ValueTask<T[]>>> f;
      public ValueTaskMachineData<T[]> Data;

      public void MoveNext()
      {
        var c = @this; var all = ids; var fn = f;
        Step(ref this, ref Data, () => c.actionOnAllControllersWithManyResultCore(all, fn));
      }

      public void SetStateMachine(IAsyncStateMachine stateMachine) => Data.MethodBuilder.SetStateMachine(stateMachine);
    }
  }
}
