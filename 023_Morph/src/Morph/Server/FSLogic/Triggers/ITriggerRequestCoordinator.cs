/*
 * Declares the contracts for trigger state machines and for the callbacks they use to report back.
 * Each factory builds a machine from a callback, and the machine uses that callback to raise bound
 * tasks or events, to report model changes and, for listeners and pollers, to send host commands
 * and finish worker handovers. Scheduler holders expose awaitable ValueTask methods. Listener and
 * poller machines take synchronous inputs such as time ticks and executor messages. The listener
 * and poller contracts declare the same members on both the machine and the callback, and differ
 * only in the command type sent to the host.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
  public interface ISchedulerStateHolder
  {
    TriggerDataModel TriggerDataModel { get; }
    /// <summary>
    /// The next start time arrives as a string alongside the schedule it belongs to.
    /// </summary>
    ValueTask StartScheduledTask(string nextStartTime, Morph.Scheduler.ScheduleBase schedule);
    ValueTask RefreshNextRunTime(string nextStartTime);
    ValueTask Configure(ServerJob job, TriggerSourceConfiguration configuration, IServerSpace space);
    /// <summary>
    /// Unlike Configure, this takes no job or space, only a new configuration.
    /// </summary>
    ValueTask ReConfigure(TriggerSourceConfiguration configuration);
  }

  public interface ISchedulerStatusCallback
  {
    /// <summary>
    /// The callback receives both the trigger data and the schedule, so the receiver knows which
    /// schedule produced the raised task.
    /// </summary>
    ValueTask RaiseBoundTask(TriggerDataModel data, Morph.Scheduler.ScheduleBase dbSchedule);
    ValueTask NotifyModelChanged(TriggerDataModel data);
  }

  public interface ISchedulerStateMachineFactory
  {
    ISchedulerStateHolder CreateStateMachine(ISchedulerStatusCallback statusCallback);
  }

  public interface ITriggerNotifierStateMachine : IDisposable
  {
    void Start();
    void StartFinalization();
    void Reset();
    TriggerDataModel TriggerDataModel { get; }
    void Retry();
    void StartProcessing();
    /// <summary>
    /// The current time is passed in by the caller, and the parameter is named for UTC.
    /// </summary>
    void ReceiveTimeTick(DateTime currentDateTimeUtc);
  }

  public interface IListenerStateMachine : ITriggerNotifierStateMachine
  {
    void ReceiveHostedExecutorMessage(HostedExecutorMessageEnvelope hostedExecutorMessageEnvelope);
    void Configure(TriggerSourceConfiguration configuration, ILeasedTriggerWorker worker, IServerSpace space);
    Guid AgentInstanceId { get; }
    /// <summary>
    /// The replacement worker is passed in. The matching callback, HandoverFinished, receives both
    /// the old and the new worker.
    /// </summary>
    void InitiateRoaming(ILeasedTriggerWorker newWorker);
    void WorkerStopped();
  }

  public interface IPollerStateMachine : ITriggerNotifierStateMachine
  {
    Guid AgentInstanceId { get; }

    void InitiateRoaming(ILeasedTriggerWorker newWorker);
    void WorkerStopped();

    void ReceiveHostedExecutorMessage(HostedExecutorMessageEnvelope hostedExecutorMessageEnvelope);

    void Configure(TriggerSourceConfiguration configuration, ILeasedTriggerWorker worker, IServerSpace space);
  }

  public interface IListenerStateMachineFactory
  {
    IListenerStateMachine CreateStateMachine(IListenerStatusCallback feedbackChannel);
  }

  /// Notifications may be sent back or forth to track the status and events of the trigger execution.
  public interface IListenerStatusCallback
  {
    ValueTask RaiseTaskBoundTriggerRaisedEvent(TriggerDataModel data);
    ValueTask RaiseTaskBoundTriggerFailedEvent(TriggerSourceConfiguration configuration, TriggerDataModel model, string error);
    bool HasLicense();
    void LogDebug(string message);
    ValueTask NotifyModelChanged(TriggerDataModel data);
    /// <summary>
    /// Both workers are supplied, so a receiver can tell which lease the trigger moved from and
    /// which it moved to.
    /// </summary>
    ValueTask HandoverFinished(ILeasedTriggerWorker previousWorker, ILeasedTriggerWorker roamedTo);
    ValueTask SendCommandAsync(ExecutorWorkerLink executorLink, ListenerHostCommand command);
    void Finalize();
    /// <summary>
    /// F# result type: it holds either the caching details or the exception, so a failure comes
    /// back as a value and is not thrown.
    /// </summary>
    ValueTask<FSharpResult<RepositoryCachingDetails, Exception>> RetrieveRepositoryTokenAsync();
    Task RemoveDataState();
  }

  public interface IPollerStatusCallback
  {
    ValueTask SendCommandAsync(ExecutorWorkerLink executorLink, PollerHostCommand command);
    void LogDebug(string message);

    ValueTask<FSharpResult<RepositoryCachingDetails, Exception>> RetrieveRepositoryTokenAsync();

    ValueTask RaiseTaskBoundTriggerRaisedEvent(TriggerDataModel data);

    ValueTask RaiseTaskBoundTriggerFailedEvent(TriggerSourceConfiguration configuration, TriggerDataModel model, string error);

    ValueTask NotifyModelChanged(TriggerDataModel data);

    Task RemoveDataState();

    ValueTask HandoverFinished(ILeasedTriggerWorker previousWorker, ILeasedTriggerWorker roamedTo);
    void Finalize();
    bool HasLicense();
  }
}
