/*
 * Tracks one computation in memory while it runs. The constructor sets its identity and inputs
 * once. The Set*State methods then replace ComputationState and advance a logical clock, so
 * readers can compare clock values to spot a change. The terminal transitions also complete a
 * TaskCompletionSource, which AsAwaitable exposes, so awaiting code receives the first result
 * recorded. Status texts and warnings collect in two NRateRingBuf instances. A status text also
 * updates LastCustomStatus and invokes OnStatusTextUpdate. SetRetryPendingState clears the worker
 * and status data so a retry starts fresh. ComputationData has only an empty constructor.
 */
using System;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.Model;

public class ComputationData
{
   public ComputationData()
   {
   }
}

/// <summary>
///    Computation with data for streaming to/from the UI.
/// </summary>
public class Computation : IHasCausalityId, IDisposable, IComputation, IHasInitiatorContext
{
   /// <summary>
   /// Status history filled by AddStatusText and read by GetRecentStatuses; SetRetryPendingState
   /// replaces it with a fresh instance, so only the current attempt's entries remain.
   /// </summary>
   private Morph.CSContracts.RateLimiting.NRateRingBuf<RecentStatusItem> _lastStatuesBuf =
      new(20, null);

   /// <summary>
   /// Warning history filled by AddWarning and read by GetRecentWarnings; like the status buffer,
   /// it is replaced on retry.
   /// </summary>
   private Morph.CSContracts.RateLimiting.NRateRingBuf<RecentWarningItem> _lastWarningBuf =
      new(5, null);

   /// <summary>
   /// Completed by the terminal Set* methods; TrySetResult and TrySetCanceled let only the first
   /// completion take effect, later calls return false, and the source is never replaced on retry.
   /// </summary>
   private System.Threading.Tasks.TaskCompletionSource<ComputationResult> _taskCompletionSource =
      new();

   /// <summary>
   ///    The result validator that will be used to determine if the final result of the computation is a
   ///    success or failure.
   /// </summary>
   public Services.ComputationServices.ResultValidators.IResultValidator Validator { get; }

   /// <summary>
   /// The strategy that will be used to start the computation.
   /// </summary>
   public Services.ComputationServices.RunSessionStartStrategy.IRunSessionStartStrategy RunSessionStartStrategy { get; }

   /// <summary>
   /// The strategy that describes if and how should this computation
   /// send notifications on compute state transition.
   /// </summary>
   public Services.ComputationServices.SignalNotificationStrategy.IComputationSignalNotificationStrategy SignalNotification { get; }

   /// <summary>
   /// Specifies a post-compute action that will be executed after the computation is finished.
   /// </summary>
   public Microsoft.FSharp.Core.FSharpOption
      <Services.ComputationServices.FinishedStrategy.IComputationFinishedStrategy> ComputationFinishedStrategy { get; } = null;

   /// <summary>
   ///    Represents an up-to-date version of the data tracQ filter
   /// </summary>
   public IDataTracker DataTracker { get; }

   public Services.ComputationServices.RetryStrategies.IRetryStrategy RetryStrategy { get; }

   /// <summary>
   /// Reads through Interlocked.Read so the 64-bit value is read atomically while other threads
   /// increment it; for example, it is 1 after construction, 2 after SetEnqueuedState and 3 after
   /// SetPullingUploadsState.
   /// </summary>
   public long LogicalClock => System.Threading.Interlocked.Read(ref _logicalClock);
   private long _logicalClock = 1;

   public CausalityId CausalityId { get; }

   public string DisplayName { get; }

   public Microsoft.FSharp.Core.FSharpOption<string> Icon { get; }

   public InitiatorContext InitiatorContext { get; }

   /// <summary>
   ///  Uniquely identifies a computation among all computations in a space.
   ///  Is provided by the user code.
   /// </summary>
   public string ComputationId { get; }

   public string UploadContextId { get; private set; }

   public Microsoft.FSharp.Core.FSharpOption<Guid> RunSessionId { get; private set; } =
      Microsoft.FSharp.Core.FSharpOption<Guid>.None;

   /// <summary>
   /// Optional id of computation that might be running at the moment of starting this computation.
   /// If id matches a currently running computation - it will be cancelled.
   /// </summary>
   public Microsoft.FSharp.Core.FSharpOption<string> ReplaceableComputationId { get; }

   public string SpaceName { get; }
   public string SpaceNameNormalized { get; }

   /// <summary>
   /// Starts as Draft and is only changed by the Set* methods below.
   /// </summary>
   public virtual ComputationState ComputationState { get; private set; } =
      new ComputationState.Draft();

   public Microsoft.FSharp.Core.FSharpOption<System.DateTime>
      UserRequestCancellationOn { get; private set; }

   public RunSessionSourceType RunSessionSourceType { get; }

   public Microsoft.FSharp.Core.FSharpOption<ProjectDetails> ProjectDetails { get; private set; }

   public Microsoft.FSharp.Core.FSharpOption<ServerJob> ServerJob { get; private set; } =
      Microsoft.FSharp.Core.FSharpOption<ServerJob>.None;

   public Morph.Engine.RunSession.AssignedParameter[] Parameters { get; private set; }

   public System.DateTime StartTimestamp { get; }

   public RunSessionOptions RunSessionOptions { get; }

   public Microsoft.FSharp.Core.FSharpOption<RecentStatusItem> LastCustomStatus { get; private set; } =
      Microsoft.FSharp.Core.FSharpOption<RecentStatusItem>.None;

   public EventSourceType EventSource { get; }

   public Microsoft.FSharp.Core.FSharpOption<Model.CompressedData.CompressedString> Query { get; private set; } =
      Microsoft.FSharp.Core.FSharpOption<Model.CompressedData.CompressedString>.None;

   public Microsoft.FSharp.Core.FSharpOption<WorkerDetails> WorkerDetails { get; private set; } =
      Microsoft.FSharp.Core.FSharpOption<WorkerDetails>.None;

   /// <summary>
   /// Both counts come from the buffer's TotalPushCalls, so after SetRetryPendingState they are
   /// read from the fresh buffers.
   /// </summary>
   public int TotalWarningsCount => _lastWarningBuf.TotalPushCalls;
   public int TotalStatusesCount => _lastStatuesBuf.TotalPushCalls;

   public ComputationType ComputationType { get; }

   public Computation(
      string displayName,
      Microsoft.FSharp.Core.FSharpOption<string> iconName,
      InitiatorContext initiatorContext,
      string computationId,
      string spaceName,
      RunSessionSourceType runSessionSourceType,
      Microsoft.FSharp.Core.FSharpOption<ProjectDetails> projectDetails,
      Morph.Engine.RunSession.AssignedParameter[] assignedParameters,
      EventSourceType eventSourceType,
      IDataTracker itemTracker,
      Services.ComputationServices.RetryStrategies.IRetryStrategy retryStrategy,
      System.DateTime startTimestamp,
      RunSessionOptions runSessionOptions,
      Services.ComputationServices.ResultValidators.IResultValidator resultValidator,
      Services.ComputationServices.RunSessionStartStrategy.IRunSessionStartStrategy runSessionStartStrategy,
      Microsoft.FSharp.Core.FSharpOption<Services.ComputationServices.FinishedStrategy.IComputationFinishedStrategy>
         computationFinishStrategy,
      Microsoft.FSharp.Core.FSharpOption<string> replaceableComputationId,
      Services.ComputationServices.SignalNotificationStrategy.IComputationSignalNotificationStrategy signalNotificationStrategy,
      UploadContextId uploadContextId,
      CausalityId causalityId)
   {
      // Most reference arguments are required and throw ArgumentNullException when null; the icon,
      // project details, options, start strategy, finish strategy and replaceable id are stored
      // without checks.
      DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
      Icon = iconName;
      InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
      ComputationId = computationId ?? throw new ArgumentNullException(nameof(computationId));
      ReplaceableComputationId = replaceableComputationId;
      SignalNotification = signalNotificationStrategy ?? throw new ArgumentNullException(nameof(signalNotificationStrategy));
      CausalityId = causalityId ?? throw new ArgumentNullException(nameof(causalityId));
      SpaceName = spaceName ?? throw new ArgumentNullException("spaceName");
      // Normalized once here, so the two space-name properties always derive from the same input.
      SpaceNameNormalized = Morph.Scheduler.SpaceBaseHelper.NormalizeName(spaceName);
      RunSessionSourceType = runSessionSourceType;
      ProjectDetails = projectDetails;
      Parameters = assignedParameters ?? throw new ArgumentNullException("parameters");
      EventSource = eventSourceType ?? throw new ArgumentNullException("eventSource");
      DataTracker = itemTracker ?? throw new ArgumentNullException("dataTracker");
      RetryStrategy = retryStrategy ?? throw new ArgumentNullException("retryStrategy");
      StartTimestamp = startTimestamp;
      RunSessionOptions = runSessionOptions;
      // Copied from the source type at construction and never updated afterwards.
      ComputationType = runSessionSourceType.ComputationType;
      Validator = resultValidator ?? throw new ArgumentNullException(nameof(resultValidator));
      RunSessionStartStrategy = runSessionStartStrategy;
      // A null upload context id is replaced by UploadContextId.NotSet before conversion, so the
      // property holds whatever AsNullableString returns for NotSet.
      UploadContextId = (uploadContextId ?? FSLogic.Models.UploadContextId.NotSet).AsNullableString();
      ComputationFinishedStrategy = computationFinishStrategy;
   }

   /// <summary>
   /// Replaces the query even when given None, and advances the clock in either case.
   /// </summary>
   public void SetQuery(
      Microsoft.FSharp.Core.FSharpOption<Model.CompressedData.CompressedString> compressedXDocument)
   {
      Query = compressedXDocument;
      IncrementLogicalClock();
   }

   internal void SetEnqueuedState()
   {
      ComputationState = new ComputationState.Enqueued();
      IncrementLogicalClock();
   }

   /// <summary>
   /// The states that are bound to a worker record the agent's RunAsAccountId and DisplayName as
   /// WorkerDetails, so readers see which worker holds the computation.
   /// </summary>
   internal ComputationState SetPullingUploadsState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.PullingUploads();
      WorkerDetails = new Microsoft.FSharp.Core.FSharpOption<WorkerDetails>(new WorkerDetails(computingAgent.RunAsAccountId, computingAgent.DisplayName));
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   internal ComputationState SetQuarantiningState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.Quarantining();
      WorkerDetails = new Microsoft.FSharp.Core.FSharpOption<WorkerDetails>(new WorkerDetails(computingAgent.RunAsAccountId, computingAgent.DisplayName));
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   internal ComputationState SetTransferringUploadsState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.TransferringUploads();
      WorkerDetails = new Microsoft.FSharp.Core.FSharpOption<WorkerDetails>(new WorkerDetails(computingAgent.RunAsAccountId, computingAgent.DisplayName));
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   internal ComputationState SetRunningState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.Running(computingAgent);
      WorkerDetails = new Microsoft.FSharp.Core.FSharpOption<WorkerDetails>(new WorkerDetails(computingAgent.RunAsAccountId, computingAgent.DisplayName));
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   internal ComputationState SetStartingState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.Starting(computingAgent);
      WorkerDetails = new Microsoft.FSharp.Core.FSharpOption<WorkerDetails>(new WorkerDetails(computingAgent.RunAsAccountId, computingAgent.DisplayName));
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   /// <summary>
   /// Unlike the other agent-bound states, this one leaves WorkerDetails as the earlier state set
   /// it.
   /// </summary>
   internal ComputationState SetStoppingState(Services.ComputingAgents.IComputingAgent computingAgent)
   {
      var state = new ComputationState.Stopping(computingAgent);
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   /// <summary>
   /// Does not complete the awaitable task, so awaiters keep waiting until a terminal state is set.
   /// </summary>
   public ComputationState SetFinishedResultPending(System.DateTime finishTimeStamp)
   {
      var stateFinished = new ComputationState.FinishedResultPending(finishTimeStamp);
      this.ComputationState = stateFinished;
      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Completes the awaitable task with the ComputationResult carried inside the workflow result.
   /// </summary>
   public ComputationState SetTaskFinishedState(WorkflowExecutionResult workflowExecutionResult,
      System.DateTime finishTimestamp)
   {
      var stateFinished =
          new ComputationState.TaskFinished(workflowExecutionResult, finishTimestamp);

      this.ComputationState = stateFinished;
      this._taskCompletionSource.TrySetResult(workflowExecutionResult.ComputationResult);

      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Stores the success payload in the state and completes the task with the same Success value.
   /// </summary>
   public ComputationState SetSuccessState(long journalEntryId, ComputationResult.Success success,
      System.DateTime finishTimestamp)
   {
      var stateFinished =
         new ComputationState.Success(journalEntryId, success.payload, finishTimestamp);

      this.ComputationState = stateFinished;
      this._taskCompletionSource.TrySetResult(success);

      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Stores the failure's errors in the state and completes the task with the Failure value
   /// itself.
   /// </summary>
   public ComputationState SetFailedState(long journalEntryId, ComputationResult.Failure failure,
      System.DateTime finishTimestamp)
   {
      var stateFinished =
         new ComputationState.Failure(journalEntryId, failure.errors, finishTimestamp);

      this.ComputationState = stateFinished;
      this._taskCompletionSource.TrySetResult(failure);

      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Marks the task as cancelled rather than giving it a result, so awaiting AsAwaitable throws
   /// TaskCanceledException.
   /// </summary>
   public ComputationState SetCancelledState(long journalEntryId, System.DateTime finishTimestamp)
   {
      var stateFinished = new ComputationState.Canceled(journalEntryId, finishTimestamp);

      this.ComputationState = stateFinished;
      _taskCompletionSource.TrySetCanceled();

      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Completes the task with the ComputationResult.TimedOut value rather than cancelling it.
   /// </summary>
   public ComputationState SetTimedOutState(long journalEntryId, System.DateTime finishTimestamp)
   {
      var stateFinished = new ComputationState.TimedOut(journalEntryId, finishTimestamp);

      this.ComputationState = stateFinished;
      this._taskCompletionSource.TrySetResult(ComputationResult.TimedOut);

      IncrementLogicalClock();
      return stateFinished;
   }

   /// <summary>
   /// Resets the histories, the worker and the last custom status so the next attempt starts empty;
   /// RunSessionId, Query, UserRequestCancellationOn and an already completed task are kept.
   /// </summary>
   public ComputationState SetRetryPendingState(System.DateTime retryAfter)
   {
      _lastStatuesBuf = new Morph.CSContracts.RateLimiting.NRateRingBuf<RecentStatusItem>(20, null);
      _lastWarningBuf = new Morph.CSContracts.RateLimiting.NRateRingBuf<RecentWarningItem>(5, null);
      WorkerDetails = Microsoft.FSharp.Core.FSharpOption<WorkerDetails>.None;
      LastCustomStatus = Microsoft.FSharp.Core.FSharpOption<RecentStatusItem>.None;

      var state = new ComputationState.RetryPending(retryAfter);
      ComputationState = state;
      IncrementLogicalClock();
      return state;
   }

   /// <summary>
   /// Replaces ProjectDetails, keeping its ProjectPath, only when it is present; the clock advances
   /// even when there are no project details.
   /// </summary>
   public void SetProjectModifiedTimestamp(
      Microsoft.FSharp.Core.FSharpOption<System.DateTime> projectLastEditedTimestamp)
   {
      ProjectDetails
         .MatchSome(x =>
            ProjectDetails = new ProjectDetails(x.ProjectPath, projectLastEditedTimestamp).SomeIfNotNull());
      IncrementLogicalClock();
   }

   /// <summary>
   /// The buffer, LastCustomStatus and the clock are all updated before the callback runs, so the
   /// callback sees the new state, and an exception from it reaches the caller only after that
   /// state is stored.
   /// </summary>
   internal void AddStatusText(System.DateTime timestamp, string statusText)
   {
      var rsi = new RecentStatusItem(timestamp, statusText);
      _lastStatuesBuf.Push(rsi);
      LastCustomStatus = new Microsoft.FSharp.Core.FSharpOption<RecentStatusItem>(rsi);
      IncrementLogicalClock();
      OnStatusTextUpdate?.Invoke(statusText);
   }

   /// <summary>
   /// Invoked synchronously by AddStatusText with the raw text; Dispose sets it to null.
   /// </summary>
   public System.Action<string> OnStatusTextUpdate { get; set; }

   public RecentStatusItem[] GetRecentStatuses()
   {
      return _lastStatuesBuf.GetAllInForwardOrder();
   }

   public RecentWarningItem[] GetRecentWarnings()
   {
      return _lastWarningBuf.GetAllInForwardOrder();
   }

   /// <summary>
   /// Only pushes to the warning buffer; it does not advance the logical clock or invoke any
   /// callback.
   /// </summary>
   internal void AddWarning(System.DateTime timestamp, CSContracts.Errors.Warning warning)
   {
      var rsi = new RecentWarningItem(timestamp, warning);

      _lastWarningBuf.Push(rsi);
   }

   /// <summary>
   /// Keeps the UTC time of the first request, so repeated calls do not move it; the clock still
   /// advances on every call.
   /// </summary>
   public void MarkAsUserCancellationRequested()
   {
      UserRequestCancellationOn.MatchNone(() => UserRequestCancellationOn = new Microsoft.FSharp.Core.FSharpOption<System.DateTime>(DateTime.UtcNow));

      IncrementLogicalClock();
   }

   /// <inheritdoc />
   public void Dispose()
   {
      // Only drops the status callback, so the subscriber is released and gets no more
      // notifications; all other state and the task stay as they are.
      OnStatusTextUpdate = null;
   }

   /// <summary>
   /// Neither this nor SetServerJob advances the logical clock, so clock-based readers cannot
   /// detect these changes by themselves.
   /// </summary>
   public void SetRunSessionId(Guid runSessionId)
   {
      RunSessionId = Microsoft.FSharp.Core.FSharpOption<Guid>.Some(runSessionId);
   }

   public void SetServerJob(ServerJob serverJob)
   {
      ServerJob = serverJob.SomeIfNotNull();
   }

   private void IncrementLogicalClock()
   {
      System.Threading.Interlocked.Increment(ref _logicalClock);
   }

   /// <summary>
   /// Returns the same task on every call; it completes when the first terminal Set* method runs.
   /// </summary>
   public System.Threading.Tasks.Task<ComputationResult> AsAwaitable()
   {
      return _taskCompletionSource.Task;
   }
}
