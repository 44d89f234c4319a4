/*
 * Prepares a computation's uploaded files in the background before the computation runs.
 * StartUploadFlow writes a launch request to an unbounded channel, and a single pump task handles
 * requests one at a time: launching flows, failing computations, aborting flows and cleaning up
 * transferred files. Each flow holds an expiration lock and an agent lease while it optionally
 * pulls uploads, then seals, scans and transfers them, and finally asks the mailbox service to
 * start the run session. Running flows are kept in a concurrent dictionary so cancellation,
 * finished-computation events and shutdown can reach them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Serilog;
using QuarantineResult = Morph.Server.BusinessLogic.Services.FileUploads.QuarantineResult;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

/// Does orchestration between different processes that parallelize uploads with how they are used in webtasks executions.
public class UploadOrchestrator
    : QueuedSingleEventHandlerBase<ComputationFinishedEvent>,
        IUploadOrchestrator
{
    /// <summary>
    /// Receives the start-run-session request, which is sent only after a flow has sealed, scanned
    /// and transferred the computation's uploads.
    /// </summary>
    private readonly IComputationsMailboxService _computationsMailboxService;

    /// <summary>
    /// Running flows keyed by ComputationId. LaunchUploadTask adds an entry and UploadFlowCore's
    /// finally block removes it. CancelUpload, HandleAsync, AbortUploadTask and ShutdownAsync look
    /// flows up here.
    /// </summary>
    private readonly ConcurrentDictionary<string, UploadFlowTask> _uploadTasks = new();

    private readonly IUploadsQuarantineService _quarantineService;
    private readonly IUploadTransferService _uploadTransferService;
    private readonly IFileUploadsService _fileUploadsService;
    private readonly IWebTaskUploadPuller _webTaskUploadPuller;
    /// <summary>
    /// Receives the ComputationFinishedEvent that HandleFailComputation builds when a computation
    /// fails during its upload stage.
    /// </summary>
    private readonly IEventBusPipe<IUploadOrchestrator> _eventBusPipe;
    /// <summary>
    /// Supplies the agent lease held for the whole flow; its Resource goes to the puller and to
    /// every state change.
    /// </summary>
    private readonly IComputingAgentResolvingService _agentResolvingService;
    private readonly ISpacesManager _spacesManager;

    /// Manages graceful cancellation and shutdown of upload orchestration processes.
    /// Provides a cancellation token that can be triggered when the service needs to stop
    /// executing all background tasks.
    private readonly CancellationTokenSource _shutdownToken = new();

    /// Acts as a work queue for background orchestration, allowing they to work in whatever thread and call functions,
    /// but ensuring they are completed in FIFO order and their continuations are also run in sequence.
    private readonly Channel<OrchestrationRequest> _requests = Channel.CreateUnbounded<OrchestrationRequest>();

    /// Processes the requests in the _requests channel until it is closed.
    private Task _pumpTask = Task.CompletedTask;

    /// <summary>
    /// The constructor only stores dependencies; the request pump does not start until Initialize
    /// runs.
    /// </summary>
    public UploadOrchestrator(
        IComputationsMailboxService computationsMailboxService,
        IComputingAgentResolvingService agentResolvingService,
        ISpacesManager spacesManager,
        IEventBusPipe<IUploadOrchestrator> eventBusPipe,
        IUploadTransferService uploadTransferService,
        IUploadsQuarantineService quarantineService,
        IFileUploadsService fileUploadsService,
        IWebTaskUploadPuller webTaskUploadPuller,
        IMailboxQueue<ComputationFinishedEvent> queue,
        IServerLogger directLogger,
        IEventBusService eventBus
    ) : base(queue, directLogger, eventBus) {
        _computationsMailboxService = computationsMailboxService;
        _agentResolvingService = agentResolvingService;
        _spacesManager = spacesManager;
        _eventBusPipe = eventBusPipe;
        _uploadTransferService = uploadTransferService;
        _quarantineService = quarantineService;
        _fileUploadsService = fileUploadsService;
        _webTaskUploadPuller = webTaskUploadPuller;
    }

    /// <summary>
    /// Starts the reader of the request channel. Until it runs, written requests wait unread. Each
    /// call starts another reader, so it is meant to be called once.
    /// </summary>
    public void Initialize() {
        LaunchPumpInBackground();
    }

    /// <summary>
    /// Determines whether an upload flow is necessary for a given computation.
    /// </summary>
    /// <param name="computation">The computation to examine for backlog needs</param>
    /// <returns>True if the computation requires a backlog preprocessing step</returns>
    public Task<bool> ShouldInvokeUploadFlow(Computation computation) {
        // A computation with no upload context id has no uploads, so no flow is needed.
        if (string.IsNullOrEmpty(computation?.UploadContextId)) {
            return Task.FromResult(false);
        }

        var upload = _fileUploadsService.GetUploadContext(computation.UploadContextId);
        // An unknown context still yields true, so the flow runs and fails with the
        // missing-uploads error. A null Slots list also yields true, because null differs from 0.
        // For example, 3 slots gives true, while 0 slots gives false and leaves the work to
        // MaybeFinalizeEmptyUpload.
        var needsBacklog = upload == null || upload.Slots?.Count != 0;
        return Task.FromResult(needsBacklog);
    }

    public async Task StartUploadFlow(Computation computation) {
        // Once ShutdownAsync has cancelled the shutdown source, new flows are refused and the
        // computation is failed directly rather than through the channel.
        if (_shutdownToken.IsCancellationRequested) {
            await HandleFailComputation(computation, new Exception("Service is shutting down"));
            return;
        }

        // The space is resolved on the caller's side, so an unknown space throws to the caller
        // instead of failing inside the background flow.
        var space = _spacesManager.GetSpace(computation.SpaceName);
        if (space == null) {
            throw new Exception($"Space '{computation.SpaceName}' not found");
        }

        // The channel is unbounded, so this write does not wait; the launch happens later on the
        // pump, in FIFO order with other requests.
        await _requests.Writer.WriteAsync(new OrchestrationRequest.UploadTaskLaunch(computation, space));
    }

    /// <summary>
    /// Every single upload uses ML, even if it has zero files in it.
    /// Since we don't start/run an upload task for zero-file uploads, we need to manually call the
    /// upload sealing procedure here.
    /// </summary>
    public Task MaybeFinalizeEmptyUpload(Computation computation) {
        // designate early return in case of no upload context (for some reason)
        if (string.IsNullOrEmpty(computation?.UploadContextId)) {
            return Task.CompletedTask;
        }

        // one more early return: if upload was cleaned up, there's nothing to seal anymore
        var upload = _fileUploadsService.GetUploadContext(computation.UploadContextId);
        if (upload == null) {
            return Task.CompletedTask;
        }

        // this is for empty uploads being sealed
        // there's really nothing to it but to call this procedure.
        if (upload.Slots.Count == 0) {
            // The result of this call is neither awaited nor inspected, and the method returns a
            // completed task either way.
            _fileUploadsService.FinalizeEmptyUpload(
                computation.UploadContextId,
                CancellationToken.None
            );
        }

        return Task.CompletedTask;
    }

    //
    // INTERNAL HELPERS
    //

    private async Task UploadFlowCore(UploadFlowTask flowTask) {
        // Any exception below, including a cancellation, reaches the catch block, which marks the
        // upload failed and queues the computation's failure. A detected threat instead queues the
        // failure and returns without marking the upload failed.
        try {
            // Stops before taking any lock if the flow was already cancelled or aborted.
            flowTask.Cancellation.ThrowIfCancellationRequested();

            // Upload is expired and will soon be deleted, don't start.
            using var expirationLock = await AcquireExpirationLock(
                flowTask.Computation.UploadContextId,
                flowTask.Cancellation
            );
            // The lock and the lease are declared with using inside the try block, so both are
            // released before the catch block queues a failure and before the finally block runs.
            using var agentLease = _agentResolvingService.AcquireAgentLease(flowTask.Space);

            // The puller decides from the flow and the leased agent whether pulling is needed;
            // only then does the computation enter the pulling state.
            if (await _webTaskUploadPuller.ShouldPullUploads(flowTask, agentLease.Resource)) {
                var computationState =
                    flowTask.Computation.SetPullingUploadsState(agentLease.Resource);
                flowTask.Computation.SignalNotification.ComputationStateChanged(
                    flowTask.Computation,
                    computationState
                );

                await _webTaskUploadPuller.PullUploadsAsync(flowTask, agentLease.Resource); // can fail
            }

            var sealedUpload = await _fileUploadsService.SealUpload(
                flowTask.Computation.UploadContextId,
                flowTask.Cancellation
            );
            // A null sealed upload gets the same missing-uploads message that
            // AcquireExpirationLock uses.
            if (sealedUpload == null) {
                throw new Exception(
                    "The uploads required for this computation are missing. " + "They might have been deleted or expired."
                );
            }

            {
                // Each stage publishes its new state before its work starts, so observers see
                // Quarantining while the scan runs.
                var computationState =
                    flowTask.Computation.SetQuarantiningState(agentLease.Resource);
                flowTask.Computation.SignalNotification.ComputationStateChanged(
                    flowTask.Computation,
                    computationState
                );
            }
            var quarantineResult = await _quarantineService.QuarantineUploadAsync(flowTask);
            // The failure message names the file and the threat; the early return still runs the
            // finally block.
            if (quarantineResult.IsSuccess == false) {
                await ScheduleFailComputation(
                    flowTask.Computation,
                    new Exception(
                        $"Uploaded file '{quarantineResult.OriginalFileName}' is infected with '{quarantineResult.ThreatName}'"
                    )
                );
                return;
            }

            // A skipped scan does not stop the flow; it is only logged.
            if (quarantineResult.IsSkipped == true) {
                Morph.CSContracts.Logging.Loggers.WebConsole.Warning(
                    "Quarantining step was skipped for computation {ComputationId}",
                    flowTask.Computation.ComputationId
                );
            }

            {
                var computationState =
                    flowTask.Computation.SetTransferringUploadsState(agentLease.Resource);
                flowTask.Computation.SignalNotification.ComputationStateChanged(
                    flowTask.Computation,
                    computationState
                );
            }
            await _uploadTransferService.TransferUploadAsync(flowTask); // can fail

            // Handing the computation to the mailbox is the successful end of the flow.
            await _computationsMailboxService.EnqueueAsync(
                new StartRunSessionMessageRequest(
                    flowTask.Computation,
                    StartRunSessionMessageRequest.ReasonType.NormalStart
                )
            );
        } catch (System.Exception ex) {
            Loggers.WebConsole.Error(ex, "Failed to process upload");
            // Records the exception message on the upload before the computation's failure is
            // queued.
            _fileUploadsService.TryMarkUploadAsFailed(
                flowTask.Computation.UploadContextId,
                ex.Message
            );
            // The failure is queued rather than applied here, so the state change runs on the pump
            // in order with other requests.
            await ScheduleFailComputation(flowTask.Computation, ex);
        } finally {
            // Runs on success, on early return and on exception, so a finished flow is no longer
            // reachable for cancel or abort.
            _uploadTasks.TryRemove(flowTask.Computation.ComputationId, out var _);
        }
    }

    /// <summary>
    /// Not async: a missing context throws directly from the call, which in UploadFlowCore is
    /// inside the try block.
    /// </summary>
    private Task<IDisposable> AcquireExpirationLock(string contextId, CancellationToken token) {
        var existingContext = _fileUploadsService.GetUploadContext(contextId);
        if (existingContext == null) {
            throw new Exception(
                "The uploads required for this computation are missing. They might have been deleted or expired."
            );
        }
        return Task.FromResult(_fileUploadsService.CreateExpirationLock(contextId));
    }

    /// <summary>
    /// Cancellerly and asynchronously handles a computation (by its finish event)
    /// to make sure that the uploads are cleaned up along with it.
    /// </summary>
    public override async Task HandleAsync(ComputationFinishedEvent message) {
        // Finished computations without an upload context need no cleanup.
        if (FSContracts.OptionExt.IsNone(message.UploadContextId)) {
            return;
        }

        var uploadContextId = message.UploadContextId.Value;

        // A flow still running for this computation is aborted but not awaited, so the cleanup
        // below can overlap with the flow winding down.
        if (_uploadTasks.TryGetValue(message.ComputationId, out var flowTask)) {
            flowTask.TryAbort("Parent computation finished");
        }

        // If the context is already gone, there is nothing to delete locally or on the agent.
        var upload = _fileUploadsService.GetUploadContext(uploadContextId);
        if (upload == null) {
            return;
        }

        // The local upload is deleted first; the agent-side cleanup is only queued and runs later
        // on the pump.
        await _fileUploadsService.DeleteUpload(uploadContextId, CancellationToken.None);

        // Schedule cleanup of transfer slots. Use the event's captured SpaceName
        // (not upload.SpaceName) so the execution server can resolve the agent
        // that originally received the transfer, even if the upload was redirected.
        await ScheduleTransferCleanup(upload, message.SpaceName);
    }

    /// <summary>
    /// Returns false when no flow is tracked, including after a flow has finished. Cancel records
    /// no reason; if it surfaces as an OperationCanceledException, HandleFailComputation maps it to
    /// a Canceled result.
    /// </summary>
    public bool CancelUpload(string computationId) {
        if (!_uploadTasks.TryGetValue(computationId, out var backgroundTask)) {
            return false;
        }

        backgroundTask.Cancel();
        return true;
    }

    /// <summary>
    /// Runs on the pump, so later requests wait until the aborted flow ends. A faulted flow
    /// rethrows at the await and is logged by the pump's catch block.
    /// </summary>
    private async Task AbortUploadTask(string uploadId, string reason) {
        if (_uploadTasks.TryGetValue(uploadId, out var flowTask)) {
            flowTask.TryAbort(reason);
            await flowTask;
        }
    }

    public async Task ShutdownAsync(CancellationToken cancellationToken) {
        Loggers.WebConsole.Information("Shutting down UploadOrchestrator");
        // This makes StartUploadFlow refuse new flows but does not stop the pump. The token given
        // to Task.Run only matters before the task starts, and ReadAsync gets no token, so only
        // the Shutdown request ends the loop.
        _shutdownToken.Cancel();

        try {
            // Each flow is aborted; the failure requests these flows write are queued ahead of the
            // Shutdown request written below.
            foreach (var task in _uploadTasks.Values) {
                task.TryAbort("Service shutdown");
            }

            // wait for the background tasks to finish fully executing
            var shutdownTasks = _uploadTasks.Values.Select(s => s.Completion);
            // Task.Delay with -1 never ends on its own, so this waits for all flows unless the
            // caller's token fires. WhenAny does not rethrow, so faulted flows do not interrupt
            // shutdown.
            await Task.WhenAny(Task.WhenAll(shutdownTasks), Task.Delay(-1, cancellationToken));
            // If the token fired, the catch block logs a warning and the Shutdown request is never
            // written.
            cancellationToken.ThrowIfCancellationRequested();

            // close the queue, e.g. for no new requests from awaiting backgrounds,
            // but proceed to fully read the queue. this is the last thing we do.
            await _requests.Writer.WriteAsync(new OrchestrationRequest.Shutdown(), cancellationToken);

            // Here a fired token does not throw: the cancelled Delay task wins WhenAny and only a
            // warning is logged.
            if (await Task.WhenAny(_pumpTask, Task.Delay(-1, cancellationToken)) != _pumpTask) {
                Loggers.WebConsole.Warning(
                    "Upload orchestration pump failed to shut down properly"
                );
            }
        } catch (System.OperationCanceledException ex) {
            // Reached when the caller's token fires while waiting for flows or while writing the
            // Shutdown request.
            Loggers.WebConsole.Warning(
                ex,
                "Upload orchestration service failed to shut down in time"
            );
        }
    }

    private void LaunchPumpInBackground() {
        // Each request is awaited before the next read, so failures, aborts and cleanups never run
        // concurrently with each other.
        _pumpTask = Task.Run(async () => {
            var shutdownToken = _shutdownToken.Token;

            while (true) {
                try {
                    var request = await _requests.Reader.ReadAsync();

                    switch (request) {
                        // Because the channel is FIFO, every request written before Shutdown has
                        // already been handled.
                        case OrchestrationRequest.Shutdown _:
                            return;
                        case OrchestrationRequest.UploadTaskAbort abortRequest:
                            await AbortUploadTask(abortRequest.UploadId, abortRequest.Reason);
                            break;
                        case OrchestrationRequest.UploadTaskLaunch launchRequest:
                            // This only starts the flow, so the pump moves on to the next request
                            // while the flow runs.
                            await LaunchUploadTask(
                                launchRequest.Computation,
                                launchRequest.Space
                            );
                            break;
                        case OrchestrationRequest.FailComputation failRequest:
                            await HandleFailComputation(
                                failRequest.Computation,
                                failRequest.Exception
                            );
                            break;
                        case OrchestrationRequest.TransferCleanup cleanupRequest:
                            await HandleTransferCleanup(cleanupRequest.Upload, cleanupRequest.SpaceName);
                            break;
                        default: throw new ArgumentOutOfRangeException("Unknown request type");
                    }
                } catch (System.Exception ex) {
                    // A failing request is logged and the loop continues, so one bad request does
                    // not stop the pump.
                    Loggers.WebConsole.Warning(
                        ex,
                        $"Upload orchestration service job failed"
                    );
                }
            }
        }, _shutdownToken.Token);
    }

    private async Task ScheduleTransferCleanup(FileUploadContext upload, string spaceName) {
        await _requests.Writer.WriteAsync(
            new OrchestrationRequest.TransferCleanup(upload, spaceName)
        );
    }

    /// <summary>
    /// Only StartUploadFlow during shutdown and the pump call HandleFailComputation; every other
    /// failure is routed through this method.
    /// </summary>
    private async Task ScheduleFailComputation(Computation computation, Exception ex) {
        await _requests.Writer.WriteAsync(
            new OrchestrationRequest.FailComputation(computation, ex)
        );
    }

    private async Task HandleTransferCleanup(FileUploadContext cleanupUpload, string spaceName) {
        await _uploadTransferService.DeleteTransferredUpload(
            cleanupUpload,
            spaceName
        );
    }

    /// <summary>
    /// The flow starts running before it is stored, and the indexer replaces any existing entry for
    /// the same ComputationId.
    /// </summary>
    private async Task LaunchUploadTask(Computation computation, IServerSpace space) {
        try {
            _uploadTasks[computation.ComputationId] = UploadFlowTask.LaunchBackground(
                UploadFlowCore,
                computation,
                space
            );
        } catch (System.Exception ex) {
            // A launch that throws never started a flow, so the computation is failed through the
            // queue like any failed flow.
            Loggers.WebConsole.Error(ex, "Failed to launch upload flow");
            await ScheduleFailComputation(computation, ex);
        }
    }

    #region finish with error

    /// <summary>
    /// Ignores finished computations quietly, and logs and leaves unchanged any computation outside
    /// the upload states. For example, a computation in Quarantining gets a failure result, moves
    /// to FinishedResultPending and has its finished event published.
    /// </summary>
    private Task HandleFailComputation(Computation computation, Exception ex) {
        if (computation.ComputationState is 
            ComputationState.Canceled or 
            ComputationState.Failure or 
            ComputationState.Success
        ) {
            Loggers.WebConsole.Debug(
                "Computation {computationId} is already finished, ignoring abort request",
                computation.ComputationId
            );
            return Task.CompletedTask;
        } else if (
            computation.ComputationState is not ComputationState.Enqueued and
            not ComputationState.Quarantining and
            not ComputationState.PullingUploads and
            not ComputationState.RetryPending and
            not ComputationState.TransferringUploads
        )
        {
            Loggers.WebConsole.Error(
                "Computation {computationId} is not in a upload-related state, cannot fail it",
                computation.ComputationId
            );
            return Task.CompletedTask;
        }

        // A validation exception replaces the generic failure with its own errors. The
        // cancellation check runs last, so a Canceled result overrides both.
        var result = ComputationResult.NewFailure(new MorphError(new CSContracts.Errors.Error(ex)));
        if (ex is UploadValidationFailedException e) {
            result = ComputationResult.NewFailure(e.Errors.Cast<MorphError>().ToArray());
        }

        if (ex is OperationCanceledException) {
            result = ComputationResult.Canceled;
        }

        // The event carries the upload context id when one exists; HandleAsync uses that id to
        // delete the upload.
        var computationFinishedEvent = new ComputationFinishedEvent(
            computation.InitiatorContext,
            computation.ProjectDetails,
            computation.RunSessionSourceType,
            computation.SpaceName,
            computation.GetRecentStatuses(),
            result,
            computation.Parameters,
            computation.StartTimestamp,
            computation.GetRecentWarnings(),
            computation.TotalWarningsCount,
            computation.WorkerDetails,
            computation.TotalStatusesCount,
            computation.ComputationId,
            FSContracts.OptionExt.SomeIfNotNull(computation.UploadContextId),
            eventSource: computation.EventSource
        );
        computationFinishedEvent.SetServerJob(computation.ServerJob);

        // The state change uses the event's timestamp and is signalled before the event is
        // enqueued.
        var computationState = computation.SetFinishedResultPending(
            computationFinishedEvent.Timestamp
        );
        computation.SignalNotification.ComputationStateChanged(computation, computationState);

        _eventBusPipe.EnqueueEvent(computationFinishedEvent);
        return Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Messages for the pump, one subclass per request kind, each holding only the values its
    /// handler needs.
    /// </summary>
    private abstract class OrchestrationRequest {
        public class TransferCleanup : OrchestrationRequest {
            public FileUploadContext Upload { get; }
            public string SpaceName { get; }

            public TransferCleanup(FileUploadContext upload, string spaceName) {
                Upload = upload;
                SpaceName = spaceName;
            }
        }

        /// <summary>
        /// AbortUploadTask uses UploadId as the key into the flow dictionary.
        /// </summary>
        public class UploadTaskAbort : OrchestrationRequest {
            public string UploadId { get; }
            public string Reason { get; }

            public UploadTaskAbort(string uploadId, string reason) {
                UploadId = uploadId;
                Reason = reason;
            }
        }

        /// <summary>
        /// Carries no data; its place in the FIFO queue marks where the pump stops.
        /// </summary>
        public class Shutdown : OrchestrationRequest {
            public Shutdown() { }
        }

        public class UploadTaskLaunch : OrchestrationRequest {
            public Computation Computation { get; }
            public Morph.Server.FSLogic.Models.IServerSpace Space { get; }

            public UploadTaskLaunch(Computation computation, Morph.Server.FSLogic.Models.IServerSpace space) {
                Computation = computation;
                Space = space;
            }
        }

        public class FailComputation : OrchestrationRequest {
            public Computation Computation { get; }
            public Exception Exception { get; }

            public FailComputation(Computation computation, Exception exception) {
                Computation = computation;
                Exception = exception;
            }
        }
    }
}
