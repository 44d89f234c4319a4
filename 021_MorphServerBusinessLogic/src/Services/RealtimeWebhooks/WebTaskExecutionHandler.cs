/*
 * Drives one gateway web task execution through its lifecycle by handling messages that arrive one
 * at a time through a mailbox. A start message checks the gateway's pending submission and binds
 * parameters. It then records Starting locally, asks the gateway to confirm, and starts a
 * computation. Status text changes and the computation's result are sent back into the same
 * mailbox, so they are handled in order with cancel and start messages. Each outcome is written to
 * the local execution state and mirrored to the gateway. A feedback channel is then asked to
 * finalize the handler. Init must run before any message is handled, because the handler compares
 * messages and builds log lines from the execution identifier it stores.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.WebHook.ApiModels.WebTask;
using Newtonsoft.Json.Linq;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    public class WebTaskExecutionHandler : ICanConsumeAsync<WebTaskExecutionHandlerMessage>,
        IWebTaskExecutionHandler
    {
        /// <summary>
        /// Sink for every debug line and exception this handler logs.
        /// </summary>
        private readonly IEventBusPipe<WebTaskExecutionHandler> _eventBusPipe;

        /// <summary>
        /// Queue that feeds HandleAsync. Callbacks from the running computation post into it
        /// instead of touching state directly.
        /// </summary>
        private readonly IWebTaskExecutionHandlerMessageMailbox _mailbox;

        private readonly IFileUploadsService _uploadsService;

        private readonly IComputationsManagementService _computationsManagementService;

        private readonly IWebTaskExecutionSyncClient _webTaskExecutionSyncClient;

        /// <summary>
        /// Local web task linked to the execution. It is set during StartAsync and read later for
        /// log preambles and for the user-assigned parameter check when a computation fails.
        /// </summary>
        private Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.WebHookGateway.WebTaskEntity>
            _webTask =
                Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.WebHookGateway.WebTaskEntity>.None;

        /// <summary>
        /// Computation started for this execution. Whether it holds a value decides whether
        /// StartAsync's finally block requests finalization, and whether a cancel message has
        /// anything to act on.
        /// </summary>
        private Microsoft.FSharp.Core.FSharpOption<Morph.Server.BusinessLogic.Model.Computation> _computation;

        /// <summary>
        /// Set by CancelAsync before it cancels the computation. ComputationReadyAsync reads it to
        /// tell a user-requested cancellation apart from one triggered elsewhere.
        /// </summary>
        private bool _cancellationRequested;

        private readonly IWebTaskComputationParameterBinder _webTaskComputationParameterBinder;

        private readonly IInitiatorContextFactory _initiatorContextFactory;

        /// <summary>
        /// Set by Init and not passed to the constructor, so every handler method depends on Init
        /// having run first.
        /// </summary>
        private IWebAutomationFeature _webAutomationFeature;
        private IServerSpace _space;
        private GatewayWebTaskExecutionFqn _gatewayWebTaskExecutionFqn;
        /// <summary>
        /// Optional. It stays null until SetFeedbackChannel is called and is cleared again by
        /// Dispose. RequestRequestFinalization is a no-op while it is null.
        /// </summary>
        private IWebTaskExecutionFeedbackChannel _webTaskExecutionFeedbackChannel;

        public WebTaskExecutionHandler(IEventBusPipe<WebTaskExecutionHandler> eventBusPipe,
            IWebTaskExecutionHandlerMessageMailbox mailbox,
            IFileUploadsService uploadsService,
            IComputationsManagementService computationsManagementService,
            IWebTaskExecutionSyncClient webTaskExecutionSyncClient,
            IWebTaskComputationParameterBinder webTaskComputationParameterBinder,
            IInitiatorContextFactory initiatorContextFactory)
        {
            this._eventBusPipe = eventBusPipe;
            this._mailbox = mailbox;
            this._uploadsService = uploadsService;
            this._computationsManagementService = computationsManagementService;
            this._webTaskExecutionSyncClient = webTaskExecutionSyncClient;
            this._webTaskComputationParameterBinder = webTaskComputationParameterBinder;
            this._initiatorContextFactory = initiatorContextFactory;
            // Registers this instance as the mailbox consumer, so queued messages reach
            // HandleAsync and failures reach HandleException.
            _mailbox.SetConsumer(this);
        }

        /// <summary>
        /// Binds the handler to one execution. Any null argument throws ArgumentNullException
        /// before later fields are set. The stored identifier becomes the only one HandleAsync
        /// accepts.
        /// </summary>
        public void Init(IWebAutomationFeature webAutomationFeature, IServerSpace space,
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            _webAutomationFeature =
                webAutomationFeature ?? throw new ArgumentNullException(nameof(webAutomationFeature));
            _space = space ?? throw new ArgumentNullException(nameof(space));
            _gatewayWebTaskExecutionFqn =
                gatewayWebTaskExecutionFqn ?? throw new ArgumentNullException(nameof(gatewayWebTaskExecutionFqn));
        }

        /// <summary>
        /// Every exit that leaves no computation stored triggers the finally block's finalization
        /// request. That covers early returns, a rejected gateway call and an exception.
        /// </summary>
        public async Task StartAsync(Morph.Server.FSLogic.WebHooks.StartWebTaskHandlerMessage request)
        {
            WebTaskExecution webTaskExecution;
            WebTaskEntity webTask;
            try
            {
                LogDebug("Starting webtask execution");

                // Looks the execution up locally first, so a repeated start message cannot start a
                // second computation.
                var existingWebTaskExecutionOption = await _webAutomationFeature.WebTaskExecutions
                    .TryGetAsync(request.GatewayWebTaskExecutionFqn, CancellationToken.None).ConfigureAwait(false);

                // An existing execution is skipped only when its state cannot be started. A
                // startable existing record is reused further down instead of adding a new pending
                // one.
                if (OptionExt.IsSome(existingWebTaskExecutionOption) &&
                    !existingWebTaskExecutionOption.Value.State.IsAbleToBeStarted())
                {
                    LogDebug("Nothing to do, already running");
                    return;
                }

                LogDebug("We're retrieving webtask submission data from the gateway.");

                // Fetches the execution from the gateway. The submission data and the user
                // identity used for parameter binding come from this result.
                var gatewayWebTaskExecutionFSharpResult = await this._webTaskExecutionSyncClient
                    .GetByIdAsync(request.GatewayWebTaskExecutionFqn, CancellationToken.None).ConfigureAwait(false);

                LogGatewayInteraction("GetById", gatewayWebTaskExecutionFSharpResult);

                // Work continues only if the call succeeded and the gateway still reports the
                // execution as pending. Otherwise nothing is recorded locally and the finally
                // block requests finalization.
                if (gatewayWebTaskExecutionFSharpResult.IsOk &&
                    gatewayWebTaskExecutionFSharpResult.ResultValue.externalWebTaskExecutionState.IsPending)
                {
                    LogDebug("Submission data retrieved from the gateway.");

                    webTaskExecution = OptionExt.IsSome(existingWebTaskExecutionOption)
                                           ? existingWebTaskExecutionOption.Value
                                           : await _webAutomationFeature.WebTaskExecutions.AddNewPendingAsync(
                                                 gatewayWebTaskExecutionFSharpResult.ResultValue,
                                                 CancellationToken.None)
                                               .ConfigureAwait(false);

                    // An execution record may have no linked local web task. That case and the two
                    // checks that follow each mark the execution failed locally and on the gateway
                    // before returning.
                    if (OptionExt.IsNone(webTaskExecution.WebTask))
                    {
                        await LocalWebTaskNotFoundAsync(request.GatewayWebTaskExecutionFqn);
                        return;
                    }

                    webTask = webTaskExecution.WebTask.Value;
                    string projectPath = "";
                    // Stored before the project check so that log lines from here on, including
                    // failure logs, carry the web task id and name.
                    _webTask = webTask;
                    if (OptionExt.IsNone(webTask.Project.ProjectPath))
                    {
                        await LocalWebTaskProjectNotSpecifiedAsync(request.GatewayWebTaskExecutionFqn);
                        return;
                    }

                    projectPath = webTask.Project.ProjectPath.Value;
                    var gatewayWebTaskExecution = gatewayWebTaskExecutionFSharpResult.ResultValue;
                    if (OptionExt.IsNone(gatewayWebTaskExecution.submissionData))
                    {
                        await SubmissionDataIsNotSetAsync(request.GatewayWebTaskExecutionFqn);
                        return;
                    }

                    // Turns the web task's parameter bindings into assigned values, using the
                    // submitter's identity and submitted data. These values are recorded in the
                    // Starting and Running states and passed to the computation.
                    var assignedParameters = _webTaskComputationParameterBinder.BindAssignedParameters(
                        webTask.Configuration.ParameterBindings, gatewayWebTaskExecution.gatewayUserIdentity,
                        gatewayWebTaskExecution.submissionData.Value);

                    LogDebug("Everything is ready to start a computation.");

                    // Starting is stored locally before the gateway is told. If MarkStarted is not
                    // Ok, no computation is built and the local state remains Starting.
                    await _webAutomationFeature.WebTaskExecutions.SetStateAsync(request.GatewayWebTaskExecutionFqn,
                        WebTaskExecutionState.NewStarting(new WebTaskExecutionStarting(assignedParameters)),
                        CancellationToken.None);

                    LogDebug("Reporting to the gateway that we're starting");

                    var markStartedResult = await this._webTaskExecutionSyncClient
                        .MarkStartedAsync(request.GatewayWebTaskExecutionFqn, CancellationToken.None).ConfigureAwait(false);

                    LogGatewayInteraction("MarkStarted", markStartedResult);
                    if (markStartedResult.IsOk)
                    {
                        LogDebug("Intention confirmed by Gateway. Now, we're building and starting a computation.");

                        // Encryption details are passed on only when the gateway's reply carries a
                        // payload encryption key. A null reply or a missing key leaves the cached
                        // execution null.
                        UploadConsumerDefinition.WebTask.Execution? cachedExecution =
                            markStartedResult.ResultValue?.PayloadEncryptionKey == null
                                ? null
                                : new UploadConsumerDefinition.WebTask.Execution()
                                {
                                    EncryptedParameters = markStartedResult.ResultValue.EncryptedParameters,
                                    PayloadEncryptionKey = markStartedResult.ResultValue.PayloadEncryptionKey,
                                    PublicKeyHash = markStartedResult.ResultValue.PublicKeyHash
                                };

                        // Creates an upload context for this execution in the space. Its id is
                        // handed to the computation so uploads made during the run are tied to
                        // this execution.
                        var context = await _uploadsService.CreateUploadContext(
                            new UploadConsumerDefinition.WebTask()
                            {
                                Space = _space, ExecutionFqn = request.GatewayWebTaskExecutionFqn,
                                CachedExecution = cachedExecution
                            },
                            CancellationToken.None).ConfigureAwait(false);

                        // The status text callback only enqueues a message. The actual update
                        // therefore runs later on the mailbox, in order with other messages,
                        // rather than on the computation's thread.
                        var computation = await _computationsManagementService.StartWebTaskAsync(
                            _initiatorContextFactory.ForSystemModule<WebTaskExecutionHandler>(), _space,
                            new WebTaskStartOptions(webTask.WebTaskId, projectPath,
                                assignedParameters, UploadContextId.FromString(context.Id),
                                statusText => _mailbox.Enqueue(new ComputationStatusTextChangedHandlerMessage(
                                    webTaskExecution, request.GatewayWebTaskExecutionFqn, statusText)))).ConfigureAwait(false);
                        // Once stored, the finally block below no longer requests finalization.
                        // ComputationReadyAsync requests it after the result is processed.
                        _computation = OptionExt.SomeIfNotNull(computation);

                        // Running records the computation id, and CancelAsync later checks for
                        // this state.
                        await _webAutomationFeature.WebTaskExecutions.SetStateAsync(request.GatewayWebTaskExecutionFqn,
                            WebTaskExecutionState.NewRunning(new WebTaskExecutionRunning(assignedParameters,
                                computation.ComputationId)), CancellationToken.None).ConfigureAwait(false);

                        LogDebug("Computation enqueued. Computation Id = " + computation.ComputationId);

                        // The continuation is not awaited. When the computation finishes, a result
                        // message carrying the web task is queued, and ComputationReadyAsync
                        // handles it later through HandleAsync.
                        computation.AsAwaitable().ContinueWith(r => _mailbox.Enqueue(
                            new ComputationResultReadyHandlerMessage(webTaskExecution,
                                request.GatewayWebTaskExecutionFqn, r.Result, webTask)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above leads to Failed locally and MarkFailed on the
                // gateway, with a generic error and no journal entry id.
                await UnexpectedErrorOccured(ex, request.GatewayWebTaskExecutionFqn);
            }
            finally
            {
                if (!OptionExt.IsSome(this._computation))
                {
                    RequestRequestFinalization(request.GatewayWebTaskExecutionFqn);
                }
            }
        }

        /// <summary>
        /// The first line identifies the gateway web task, execution and space. A second line with
        /// the local web task id and name is added only after StartAsync has stored the web task.
        /// </summary>
        private string FormatLogPreamble()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(
                $"GatewayWebTaskId: {_gatewayWebTaskExecutionFqn.GatewayWebTaskId}, exId:{_gatewayWebTaskExecutionFqn.GatewayWebTaskExecutionId}, GatewayWebSpaceId:{_gatewayWebTaskExecutionFqn.GatewayWebSpaceId}");
            if (OptionExt.IsSome(this._webTask))
            {
                builder.AppendLine();
                builder.Append($"WebTask:{_webTask.Value.WebTaskId.AsString()}, Name: {_webTask.Value.Configuration.Name} ");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each debug entry is sent as multiple parts: the preamble from FormatLogPreamble, then
        /// the message.
        /// </summary>
        private void LogDebug(string message)
        {
            _eventBusPipe.LogMulti(LogLevel.Debug, new[] {FormatLogPreamble(), message});
        }

        /// <summary>
        /// Also logged at Debug level. It differs from LogDebug only by the extra marker part
        /// between the preamble and the message.
        /// </summary>
        private void LogDebugError(string message)
        {
            _eventBusPipe.LogMulti(LogLevel.Debug, new[]
                {FormatLogPreamble(), "Gateway WebTask processing Error", message});
        }

        /// <summary>
        /// This helper and the two "Local WebTask" helpers below follow the same order. Each first
        /// stores Failed locally with one error and no journal entry id, then reports the same
        /// error array to the gateway.
        /// </summary>
        private async Task SubmissionDataIsNotSetAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            var errors = new[] {new MorphError(new Error("Submission data is not set"))};
            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    gatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewFailed(
                        new WebTaskExecutionFailed(FSharpOption<long>.None, errors, DateTime.UtcNow)),
                    CancellationToken.None)
                .ConfigureAwait(false);

            var markFailedResult =
                await this._webTaskExecutionSyncClient.MarkFailedAsync(gatewayWebTaskExecutionFqn, errors,
                    CancellationToken.None).ConfigureAwait(false);

            LogGatewayInteraction("MarkFailed-SubmissionDataIsNotSet", markFailedResult);
        }

        /// <summary>
        /// Logs the exception with full details. Only a fixed, generic message is stored locally
        /// and sent to the gateway.
        /// </summary>
        private async Task UnexpectedErrorOccured(Exception exception,
            GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            var errors =
                new[]
                {
                    new MorphError(
                        new Error("An unexpected error occurred on the TordaNix Hub side. Please contact support."))
                };

            LogDebugError("Unexpected error occured, marking as failed");
            _eventBusPipe.LogException(exception, "Failed to start WebTaskExecution");

            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    gatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewFailed(
                        new WebTaskExecutionFailed(FSharpOption<long>.None, errors, DateTime.UtcNow)),
                    CancellationToken.None)
                .ConfigureAwait(false);

            var markFailedResult =
                await this._webTaskExecutionSyncClient.MarkFailedAsync(gatewayWebTaskExecutionFqn, errors,
                    CancellationToken.None).ConfigureAwait(false);
            LogGatewayInteraction("MarkFailed-UnexpectedErrorOccured", markFailedResult);
        }

        private async Task LocalWebTaskNotFoundAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            LogDebugError("Local WebTask not found");
            var errors = new[] {new MorphError(new Error("Local WebTask not found"))};

            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    gatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewFailed(
                        new WebTaskExecutionFailed(FSharpOption<long>.None, errors, DateTime.UtcNow)),
                    CancellationToken.None)
                .ConfigureAwait(false);

            var markFailedResult =
                await this._webTaskExecutionSyncClient.MarkFailedAsync(gatewayWebTaskExecutionFqn, errors,
                        CancellationToken.None).ConfigureAwait(false);
            LogGatewayInteraction("MarkFailed-LocalWebTaskNotFound", markFailedResult);
        }

        private async Task LocalWebTaskProjectNotSpecifiedAsync(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            LogDebugError("Local WebTask project not specified");
            var errors = new[] {new MorphError(new Error("Local WebTask project not specified"))};

            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    gatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewFailed(
                        new WebTaskExecutionFailed(FSharpOption<long>.None, errors, DateTime.UtcNow)),
                    CancellationToken.None)
                .ConfigureAwait(false);

            var markFailedResult =
                await this._webTaskExecutionSyncClient.MarkFailedAsync(gatewayWebTaskExecutionFqn, errors,
                    CancellationToken.None).ConfigureAwait(false);
            LogGatewayInteraction("MarkFailed-LocalWebTaskProjectNotSpecified", markFailedResult);
        }

        /// <summary>
        /// Uses the null-conditional call, so this does nothing when no feedback channel was set or
        /// after Dispose cleared it.
        /// </summary>
        private void RequestRequestFinalization(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn)
        {
            LogDebug("Requesting finalization");
            _webTaskExecutionFeedbackChannel?.RequestFinalization(gatewayWebTaskExecutionFqn);
        }

        /// <summary>
        /// A message for a different execution throws. Message types not listed in the switch are
        /// ignored without any error.
        /// </summary>
        public async Task HandleAsync(WebTaskExecutionHandlerMessage message)
        {
            if (!object.Equals(message.GatewayWebTaskExecutionFqn, this._gatewayWebTaskExecutionFqn))
            {
                throw new Exception("WebTaskExecutionHandler received message with wrong GatewayWebTaskExecutionFqn");
            }

            switch (message)
            {
                case StartWebTaskHandlerMessage start:
                    await StartAsync(start).ConfigureAwait(false);
                    break;

                case CancelWebTaskHandlerMessage cancel:
                    await CancelAsync(cancel).ConfigureAwait(false);
                    break;

                case ComputationResultReadyHandlerMessage result:
                    await ComputationReadyAsync(result).ConfigureAwait(false);
                    break;

                case ComputationStatusTextChangedHandlerMessage textChanged:
                    await StatusTextChanged(textChanged).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Writes the text locally first, then to the gateway. An exception from either call is
        /// logged and swallowed, so a failed status update never affects the execution state.
        /// </summary>
        private async Task StatusTextChanged(ComputationStatusTextChangedHandlerMessage computationStatusTextChangedHandlerMessage)
        {
            try
            {
                var gatewayWebTaskExecutionFqn = computationStatusTextChangedHandlerMessage.GatewayWebTaskExecutionFqn;
                await _webAutomationFeature.WebTaskExecutions.SetStatusTextAsync(gatewayWebTaskExecutionFqn,
                    computationStatusTextChangedHandlerMessage.StatusText,
                    CancellationToken.None).ConfigureAwait(false);

                var setStatusTextResult = await _webTaskExecutionSyncClient.SetStatusTextAsync(
                    gatewayWebTaskExecutionFqn, computationStatusTextChangedHandlerMessage.StatusText,
                    CancellationToken.None).ConfigureAwait(false);
                LogGatewayInteraction("StatusTextChanged", setStatusTextResult);
            }
            catch (Exception ex)
            {
                LogException("Unable to set StatusText", computationStatusTextChangedHandlerMessage.GatewayWebTaskExecutionFqn, ex);
            }
        }

        private void LogException(string message, GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, Exception exception)
        {
            // Prefixes the message with the gateway web task id and execution id, separated by a
            // backslash.
            _eventBusPipe.LogException(exception, $"{gatewayWebTaskExecutionFqn.GatewayWebTaskId}\\{gatewayWebTaskExecutionFqn.GatewayWebTaskExecutionId} - {message}");
        }

        /// <summary>
        /// Acts only once, and only when a computation was started and the local state is Running.
        /// Other cancel messages are logged and ignored.
        /// </summary>
        private async Task CancelAsync(CancelWebTaskHandlerMessage cancelWebTaskHandlerMessage)
        {
            LogDebug("Cancellation requested");
            if (OptionExt.IsNone(this._computation))
            {
                LogDebug("But no computation found, exiting");
                return;
            }

            if (this._cancellationRequested)
            {
                LogDebug("But the cancellation is already being processed.");
                return;
            }

            var webTaskExecution = await _webAutomationFeature.WebTaskExecutions
                .TryGetAsync(cancelWebTaskHandlerMessage.GatewayWebTaskExecutionFqn, CancellationToken.None)
                .ConfigureAwait(false);

            if (OptionExt.IsSome(webTaskExecution) && webTaskExecution.Value.State is WebTaskExecutionState.Running)
            {
                LogDebug("Set local state to Cancelling");
                // Set before any await, so a second cancel message handled after this point
                // returns early. ComputationReadyAsync later reads it to report Canceled instead
                // of Failed.
                this._cancellationRequested = true;
                await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    cancelWebTaskHandlerMessage.GatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewCancelling(
                        new WebTaskExecutionCancelling(Array.Empty<Engine.RunSession.AssignedParameter>(),
                            this._computation.Value.ComputationId)), CancellationToken.None);

                // Only asks for the computation to stop. The final Canceled state and gateway
                // report come later, when the computation's result message arrives.
                await this._computationsManagementService.CancelOrDismissComputationAsync(
                    this._initiatorContextFactory.ForSystemModule<WebTaskExecutionHandler>(), this._space,
                    this._computation.Value.ComputationId).ConfigureAwait(false);
            }
            else
            {
                LogDebugError("WebTask execution is not found on the Gateway, or WebTaskExecutionState is not Running.");
            }
        }

        /// <summary>
        /// Reads the final state from the stored computation rather than from the result carried by
        /// the message. It branches on success, failure, timeout or cancellation. Any other result
        /// changes no state. In every case the finally block requests finalization and refreshes
        /// web task metrics.
        /// </summary>
        private async Task ComputationReadyAsync(ComputationResultReadyHandlerMessage computationResultReadyHandlerMessage)
        {
            try
            {
                this.LogDebug("Linked computation completed...");
                var finished = this._computation.Value.ComputationState as ComputationState.TaskFinished;
                switch (finished.WorkflowExecutionResult.ComputationResult)
                {
                    case ComputationResult.Success _:
                    {
                        this.LogDebug(
                            "Linked computation completed successfully, update state and report to the Gateway");

                        await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                            computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                            WebTaskExecutionState.NewSuccess(new WebTaskExecutionStateSuccess(
                                finished.WorkflowExecutionResult.FinishedTime,
                                finished.WorkflowExecutionResult.JournalEntryId)), CancellationToken.None);

                        // The default is Completed. RenderMessage replaces it with the configured
                        // text. UseLastStatusMessage replaces it with the latest status text, but
                        // only if one exists and is not empty.
                        WebTaskExecutionCompletedResult result =
                            WebTaskExecutionCompletedResult.Completed;
                        if (computationResultReadyHandlerMessage.WebTask.Configuration
                            .SuccessBehaviour is
                            WebTaskSuccessBehaviour.RenderMessage renderMessage)
                        {
                            result = WebTaskExecutionCompletedResult.NewPlainText(
                                renderMessage
                                    .messageText.GetContentString());
                        }

                        if (computationResultReadyHandlerMessage.WebTask.Configuration.SuccessBehaviour is
                            WebTaskSuccessBehaviour.UseLastStatusMessage useLastStatusMessage)
                        {
                            var lastStatusItem = _computation.Value.GetRecentStatuses().LastOrDefault();
                            if (lastStatusItem != null && !string.IsNullOrEmpty(lastStatusItem.StatusText))
                            {
                                result = WebTaskExecutionCompletedResult.NewPlainText(lastStatusItem.StatusText);
                            }
                        }

                        var markCompletedResult = await this._webTaskExecutionSyncClient.MarkCompletedAsync(
                                computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn, result,
                                CancellationToken.None)
                            .ConfigureAwait(false);
                        LogGatewayInteraction("MarkCompleted", markCompletedResult);
                    }
                        break;

                    case ComputationResult.Failure failure:
                    {
                        this.LogDebug(
                            "Linked computation failed, update state and report to the Gateway");

                        // Example: failure errors [parameter error on a user-assigned parameter,
                        // parameter error on another user-assigned parameter] report
                        // ValidationFailed. If either error is not a parameter error, or names a
                        // parameter users cannot assign, the counts differ or All fails, and the
                        // result is Failed. An empty error list passes both checks.
                        var morphParameterErrors = failure.errors.OfType<MorphParameterError>().ToArray();

                        if (failure.errors.Length == morphParameterErrors.Length && morphParameterErrors.All(
                                morphParameterError => _webTask.Value.Configuration.ParameterBindings
                                    .UserAssignedParameters
                                    .Contains(
                                        morphParameterError.ParameterName)))
                        {
                            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                                computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                WebTaskExecutionState.NewValidationFailed(
                                    new WebTaskValidationFailed(
                                        finished.WorkflowExecutionResult.JournalEntryId,
                                        morphParameterErrors,
                                        finished.WorkflowExecutionResult
                                            .FinishedTime)),
                                CancellationToken.None);

                            var markValidationFailedResult = await _webTaskExecutionSyncClient
                                .MarkValidationFailedAsync(
                                    computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                    morphParameterErrors, CancellationToken.None).ConfigureAwait(false);
                            LogGatewayInteraction("MarkValidationFailed",
                                markValidationFailedResult);
                            break;
                        }

                        await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                            computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                            WebTaskExecutionState.NewFailed(
                                new WebTaskExecutionFailed(
                                    finished.WorkflowExecutionResult.JournalEntryId,
                                    failure.errors, finished
                                        .FinishTimestamp)),
                            CancellationToken.None);

                        var markFailedResult =
                            await this._webTaskExecutionSyncClient.MarkFailedAsync(
                                    computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                    failure.errors,
                                    CancellationToken.None)
                                .ConfigureAwait(false);
                        LogGatewayInteraction("MarkFailed-ComputationFailed", markFailedResult);
                    }
                        break;
                    // Reached for results that are neither success nor failure. Only timeout and
                    // cancellation are handled; any other result leaves the state unchanged.
                    default:
                    {
                        if (finished.WorkflowExecutionResult.ComputationResult.IsTimedOut)
                        {
                            this.LogDebug(
                                "Linked computation timed-out, update state and report to the Gateway");

                            var timeoutErrors = new[]
                            {
                                new MorphError("The web task has run out of time and failed: timeout",
                                    new Exception("TimedOut"),
                                    Location.Of("WebTaskExecutionHandler"), Array.Empty<string>())
                            };

                            await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                                computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                WebTaskExecutionState.NewFailed(
                                    new WebTaskExecutionFailed(
                                        finished.WorkflowExecutionResult.JournalEntryId,
                                        timeoutErrors, finished
                                            .FinishTimestamp)),
                                CancellationToken.None);

                            var markFailedResult =
                                await this._webTaskExecutionSyncClient.MarkFailedAsync(
                                        computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                        timeoutErrors,
                                        CancellationToken.None)
                                    .ConfigureAwait(false);
                            LogGatewayInteraction("MarkFailed-ComputationTimedOut", markFailedResult);
                        }
                        else if (finished.WorkflowExecutionResult.ComputationResult.IsCanceled)
                        {
                            this.LogDebug("Linked computation cancelled, update state and report to the Gateway");

                            // False means CancelAsync never ran for this execution, so the
                            // cancellation came from elsewhere. It is reported to the gateway as a
                            // failure with an explanatory error, not as a cancellation.
                            if (_cancellationRequested == false)
                            {
                                var cancellationErrors = new[]
                                {
                                    new MorphError(
                                        "The execution of the web task was interrupted by the Hub administrator",
                                        new Exception("Canceled"),
                                        Location.Of("WebTaskExecutionHandler"), Array.Empty<string>())
                                };

                                await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                                    computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                    WebTaskExecutionState.NewFailed(
                                        new WebTaskExecutionFailed(
                                            finished.WorkflowExecutionResult
                                                .JournalEntryId,
                                            cancellationErrors, finished.FinishTimestamp)),
                                    CancellationToken.None);

                                var markFailedResult =
                                    await this._webTaskExecutionSyncClient.MarkFailedAsync(
                                            computationResultReadyHandlerMessage
                                                .GatewayWebTaskExecutionFqn,
                                            cancellationErrors, CancellationToken.None)
                                        .ConfigureAwait(false);

                                LogGatewayInteraction("MarkFailed-ComputationCancelled", markFailedResult);
                            }
                            else
                            {
                                // Cancellation that this handler requested is stored as Canceled
                                // and reported through MarkCancelled, without errors.
                                await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                                    computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                    WebTaskExecutionState.NewCanceled(
                                        new WebTaskValidationCancelled(
                                            finished.WorkflowExecutionResult.JournalEntryId,
                                            finished.FinishTimestamp)),
                                    CancellationToken.None);

                                var markCancelledResult = await this._webTaskExecutionSyncClient
                                    .MarkCancelledAsync(
                                        computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                                        CancellationToken.None).ConfigureAwait(false);
                                LogGatewayInteraction("MarkCancelled", markCancelledResult);
                            }
                        }
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                this.LogDebugError("Error occured : " + ex.Message);
                _eventBusPipe.LogException(ex, "Failed to process WebTaskExecution ComputationReady");
                // Locally, the caught exception itself is stored as the error. The gateway
                // receives only a fixed generic error.
                await _webAutomationFeature.WebTaskExecutions.SetStateAsync(
                    computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                    WebTaskExecutionState.NewFailed(
                        new WebTaskExecutionFailed(FSharpOption<long>.None,
                            new[] {new MorphError(new Error(ex))}, DateTime.UtcNow)),
                    CancellationToken.None);

                var errors = new[]
                {
                    new MorphError("An error occured during processing the request",
                        new Exception("An error occured during processing the request"),
                        Location.Of("WebTaskExecutionHandler"), Array.Empty<string>())
                };
                var markFailedResult =
                    await this._webTaskExecutionSyncClient.MarkFailedAsync(
                            computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn,
                            errors,
                            CancellationToken.None)
                        .ConfigureAwait(false);
                LogGatewayInteraction("MarkFailed", markFailedResult);
            }
            finally
            {
                // Runs on every path, including after the catch block reports a failure, so the
                // handler is always asked to finalize once a result has been processed.
                RequestRequestFinalization(computationResultReadyHandlerMessage.GatewayWebTaskExecutionFqn);
                await _webAutomationFeature.WebTasks.RefreshMetricsAsync(
                    _initiatorContextFactory.ForSystemModule<WebTaskExecutionHandler>(), CancellationToken.None).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Logs the outcome of a gateway call and never throws, because any exception while
        /// formatting is caught and logged. String results are included in the log line. Validation
        /// errors are joined with commas, using each error's first message, or an empty string if
        /// it has none.
        /// </summary>
        private void LogGatewayInteraction<T>(string message,
            Microsoft.FSharp.Core.FSharpResult<T, Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError>
                gatewayInteractionResult)
        {
            try
            {
                string baseMessage = "Gateway invocation of " + message + " is";
                if (gatewayInteractionResult.IsOk)
                {
                    if (gatewayInteractionResult.ResultValue is string sheetOkResult)
                    {
                        LogDebug(baseMessage + " OK: " + sheetOkResult);
                    }
                    else
                    {
                        LogDebug(baseMessage + " OK");
                    }
                }
                else
                {
                    switch (gatewayInteractionResult.ErrorValue)
                    {
                        case Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.Unreachable unreachable:
                            LogDebugError(baseMessage + " Unreachable: " + unreachable.Item.FirstErrorMessage);
                            break;
                        case Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.GenericError genericError:
                            LogDebugError(baseMessage + " Error:" + genericError.Item.FirstErrorMessage);
                            break;
                        case Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.NotFound notFoundError:
                            LogDebugError(baseMessage + " NotFound:" + notFoundError.Item.FirstErrorMessage);
                            break;
                        case Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.Validation validationError:
                            LogDebugError(baseMessage + " Validation:" +
                                          string.Join(",",
                                              validationError.errors.Select(x => x.ErrorMessage.FirstOrDefault() ?? string.Empty)));
                            break;
                        default:
                            LogDebugError(baseMessage + " Other:" + gatewayInteractionResult.ErrorValue.AsMessage());
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                _eventBusPipe.LogException(exception, "Error during LogGatewayInteraction invocation");
            }
        }

        /// <summary>
        /// Logs the failed message's execution id and returns a completed task. Execution state is
        /// not changed here.
        /// </summary>
        public Task HandleException(WebTaskExecutionHandlerMessage value, Exception ex)
        {
            _eventBusPipe.LogException(ex,
                $"Failed to execute gateway webtaskexection with id = ('{value.GatewayWebTaskExecutionFqn.GatewayWebTaskExecutionId}') task .");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Entry point for outside callers. Messages are queued, not handled inline, so they are
        /// processed one at a time by HandleAsync.
        /// </summary>
        public async Task EnqueueMessageAsync(Morph.Server.FSLogic.WebHooks.WebTaskExecutionHandlerMessage request)
        {
            await _mailbox.EnqueueAsync(request).ConfigureAwait(false);
        }

        public void SetFeedbackChannel(IWebTaskExecutionFeedbackChannel webTaskExecutionFeedbackChannel)
        {
            _webTaskExecutionFeedbackChannel = webTaskExecutionFeedbackChannel;
        }

        /// <summary>
        /// Disposes and forgets the computation and clears the web task and the feedback channel.
        /// After this, finalization requests do nothing and log lines lose the web task line.
        /// </summary>
        public void Dispose()
        {
            LogDebug("Finalization");
            if (OptionExt.IsSome(this._computation))
            {
                this._computation.Value.Dispose();
                this._computation = FSharpOption<Computation>.None;
            }

            _webTask = FSharpOption<WebTaskEntity>.None;
            _webTaskExecutionFeedbackChannel = null;
        }
    }
}
