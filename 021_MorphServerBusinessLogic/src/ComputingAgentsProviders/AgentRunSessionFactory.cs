/*
 * Turns a run session start request into an engine run session. BuildRunSession builds the model,
 * attaches an input dataset from a ticket if one is given, loads the repository's data connectors
 * and mutable state provider, and creates a server EngineClient. It then prepares the input data
 * reader and the parameter list, and assembles a CreateRunSessionCommand that
 * RunSessionFactory.create turns into the session. When the input stream is bound to a parameter,
 * its body replaces or extends the parameters and the reader is rebuilt, so both steps must follow
 * the stream read. Exceptions raised inside the try are returned as an error result tagged with
 * the "Scheduler" location instead of being thrown.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Engine;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.CSContracts.Database;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class AgentRunSessionFactory : IAgentRunSessionFactory
    {
        /// <summary>
        /// The shim factories and the file resolver below only feed the ServerRunEnv built in
        /// CreateEngineClient.
        /// </summary>
        private readonly IServerCatalogShimFactory _serverCatalogShimFactory;
        private readonly IServerIssuesShimFactory _serverIssuesShimFactory;
        private readonly ISharedMemoryShimFactory _sharedMemoryShimFactory;
        private readonly ICachedRepositoryService _cachedRepositoryService;
        private readonly IServerSpaceFileResolver _serverSpaceFileResolver;
        private readonly IRunSessionInputDataReaderFactory _runSessionInputDataReaderFactory;
        private readonly IServerInstanceId _serverInstanceId;
        /// <summary>
        /// Receives the RunSessionEvent values produced by the status and action-completed
        /// transformators wired in GetCreateRunSessionCommand.
        /// </summary>
        private readonly IProgress<RunSessionEvent> _runsessionProgressReporter;
        private readonly IRunSessionModelBuilder _runSessionModelBuilder;
        private readonly CSContracts.Network.ISslCertificateValidator _sslCertificateValidator;
        /// <summary>
        /// Opens input dataset tickets for MaybeAttachInputDatasetAsync and dismisses them
        /// afterwards.
        /// </summary>
        private readonly IDatasetExchangeTicketResolver _datasetExchangeTicketResolver;
        private readonly IServerLogger _serverLogger;

        /// <summary>
        /// Stores each dependency as given; serverLogger is optional and defaults to null.
        /// </summary>
        public AgentRunSessionFactory(
            IServerCatalogShimFactory serverCatalogShimFactory,
            ICachedRepositoryService cachedRepositoryService,
            IServerSpaceFileResolver serverSpaceFileResolver,
            IRunSessionInputDataReaderFactory runSessionInputDataReaderFactory,
            IServerInstanceId serverInstanceId,
            IProgress<RunSessionEvent> runsessionProgressReporter,
            IRunSessionModelBuilder runSessionModelBuilder,
            ISharedMemoryShimFactory sharedMemoryShimFactory,
            CSContracts.Network.ISslCertificateValidator sslCertificateValidator,
            IServerIssuesShimFactory serverIssuesShimFactory,
            IDatasetExchangeTicketResolver datasetExchangeTicketResolver,
            IServerLogger serverLogger = null)
        {
            this._serverCatalogShimFactory = serverCatalogShimFactory;
            this._cachedRepositoryService = cachedRepositoryService;
            this._serverSpaceFileResolver = serverSpaceFileResolver;
            this._runSessionInputDataReaderFactory = runSessionInputDataReaderFactory;
            this._serverInstanceId = serverInstanceId;
            this._runsessionProgressReporter = runsessionProgressReporter;
            this._runSessionModelBuilder = runSessionModelBuilder;
            _sharedMemoryShimFactory = sharedMemoryShimFactory;
            _sslCertificateValidator = sslCertificateValidator;
            _serverIssuesShimFactory = serverIssuesShimFactory;
            _datasetExchangeTicketResolver = datasetExchangeTicketResolver;
            _serverLogger = serverLogger;
        }
        /// <summary>
        /// On success it returns the awaited value of RunSessionFactory.create unchanged, so its
        /// result and warnings pass straight through; on failure the warnings array is empty.
        /// </summary>
        public async Task<Tuple<
            FSharpResult<Morph.Engine.RunSession.RunSession, Error[]>,
            Warning[]>> 
            BuildRunSession(RunSessionContext sessionContext, RunSessionStartRequest request, CancellationToken cancellationToken)
        {
            // This check and the cancellation check run outside the try, so they surface as
            // exceptions to the caller rather than as an error result.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var dlog = sessionContext.DiagnosticLogger;
                dlog.WriteString("Enter BuildRunSession");

                if (request == null)
                    throw new ArgumentNullException(nameof(request));

                // The model must exist before the next call, because MaybeAttachInputDatasetAsync
                // writes into model.InputDataset.
                var model = _runSessionModelBuilder.BuildModel(
                    request.ProjectReference,
                    request.Options.StartupModule,
                    request.Options.AllowUnsignedProjects,
                    sessionContext.DiagnosticLogger);

                // Does nothing unless the options carry an input dataset ticket.
                await MaybeAttachInputDatasetAsync(model, request.Options, cancellationToken).ConfigureAwait(false);

                dlog.WriteString("Begin obtaining data connectors from " + request.Options.RepositoryToken.SpaceName + ":" + request.Options.RepositoryToken.RepositoryPath);
                CachedDataConnectorCollection dataConnectors = await _cachedRepositoryService
                        .GetDataconnectorsAsync(
                            request.Options.RepositoryToken)
                        .ConfigureAwait(false);
                dlog.WriteString($"Obtained { dataConnectors.Count } connectors");

                CSContracts.MutableStateProvider.MutableStateProviderBase mutableStateService = await _cachedRepositoryService
                    .GetMutableStateProvider(request.Options.RepositoryToken)
                    .ConfigureAwait(false);

                // The null-conditional means a null provider only leaves the type name blank in
                // the log line instead of throwing.
                dlog.WriteString("Obtained " + mutableStateService?.GetType().Name + " mutable state service");

                EngineClient engineClient = this.CreateEngineClient(request.Options, dlog);

                // Default reader built from both the stream link and the input records; it is
                // replaced below when the stream body becomes a parameter.
                var reader = _runSessionInputDataReaderFactory.CreateReader(request.Options.InputDataStreamLink, request.Options.InputDataRecords);

                // Null unless a stream link exists and names a parameter to bind to.
                var bodyAsParam = await TryReadInputStreamAsParameterAsync(request.Options.InputDataStreamLink, cancellationToken)
                    .ConfigureAwait(false);

                // ToArray gives a new array, so replacing an entry below leaves request.Parameters
                // unchanged.
                AssignedParameter[] assignedParameters = request.Parameters.ToArray();

                if (bodyAsParam != null)
                {
                    var (overridenParameterName, bodyContent) = bodyAsParam.Value;
                    var bodyAssignedParameter = new AssignedParameter(overridenParameterName, bodyContent);

                    // Names are compared with ordinal string equality and only the first match is
                    // replaced. Example: parameters [a, body] bound to "body" keep two entries
                    // with index 1 swapped; bound to "x", the new parameter is appended, giving
                    // three.
                    int paramIndex = Array.FindIndex(assignedParameters, x => x.Name == overridenParameterName);
                    if (paramIndex != -1)
                        assignedParameters[paramIndex] = bodyAssignedParameter;
                    else
                        assignedParameters = assignedParameters.Concat(new[] { bodyAssignedParameter }).ToArray();

                    var recordsSetWithInputStreamOverride = request.Options.InputDataRecords;
                    // When input records are present, a record "inputStreamContent.stringData"
                    // with a single "value" item holding the body is added; when there are none,
                    // the set stays None.
                    if (recordsSetWithInputStreamOverride.IsSome())
                    {
                        recordsSetWithInputStreamOverride = recordsSetWithInputStreamOverride.Value.Concat(new RunSessionInputDataRecord(
                            "inputStreamContent.stringData",
                            new[] { new RunSessionInputValueItem("value", bodyContent) }
                        ));
                    }

                    // Rebuilt with no stream link, so the body reaches the session only as the
                    // bound parameter and the added record.
                    reader = _runSessionInputDataReaderFactory.CreateReader(
                        FSharpOption<InputDataStreamLink>.None,
                        recordsSetWithInputStreamOverride);
                }

                CreateRunSessionCommand command = GetCreateRunSessionCommand(
                    sessionContext,
                    model,
                    dataConnectors,
                    engineClient,
                    assignedParameters,
                    request.Options.TimeLimit,
                    request.ComputationId,
                    request.UploadedFiles,
                    mutableStateService,
                    request.Options.ExpectedResultType,
                    reader);

                dlog.WriteString("request RunSessionFactory to create a session ");

                // Whatever create returns, including its own error result, is returned as is.
                var session = await RunSessionFactory.create(command);

                dlog.WriteString("runsession created");
                dlog.WriteString("Leave BuildRunSession");

                return session;
            }
            catch (Exception ex)
            {
                // An AggregateException is flattened one level: an aggregate with two inner
                // exceptions yields two errors; any other exception yields one.
                var errors = ex is AggregateException ae
                    ? ae.InnerExceptions.Select(err => new Error(ExceptionToMessage(err), Location.Of("Scheduler"))).ToArray()
                    : new[] { new Error(ExceptionToMessage(ex), Location.Of("Scheduler")) };

                // Failures while logging are swallowed so the error result is still returned.
                try
                {
                    if (sessionContext.DiagnosticLogger.IsConfigured())
                    {
                        sessionContext.DiagnosticLogger.WriteString("Exception during BuildRunSession");
                        foreach (var errItem in errors)
                        {
                            sessionContext.DiagnosticLogger.WriteString(errItem.Message);
                        }
                    }

                }
                catch (Exception)
                {
                }

                // Error result paired with an empty warnings array.
                return new Tuple<FSharpResult<Morph.Engine.RunSession.RunSession, Error[]>, Warning[]>(
                    FSharpResult<Morph.Engine.RunSession.RunSession, Error[]>.NewError(errors),
                    new Warning[0]);
            }
        }

        /// <summary>
        /// Opens the input dataset ticket via the ticket resolver, wraps the stream
        /// in a seekable reader, deserializes it with the HIBC reader and binds the
        /// dataset to model.InputDataset. The container and the seekable reader are
        /// disposed afterwards; the ticket is dismissed on success and on failure.
        /// </summary>
        private async Task MaybeAttachInputDatasetAsync(
            Morph.Engine.Model model,
            Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionOptions options,
            CancellationToken cancellationToken)
        {
            // With no ticket the method returns before touching the model or the resolver, so
            // nothing is dismissed.
            if (options.InputDatasetTicket.IsNone())
                return;

            string ticket = options.InputDatasetTicket.Value;
            try
            {
                await using (var container = await _datasetExchangeTicketResolver.OpenReadAsync(ticket, options.SpaceName, cancellationToken).ConfigureAwait(false))
                {
                    // The exception still passes through the finally, so the ticket is dismissed;
                    // BuildRunSession then reports it as an error.
                    if (container.IsNotFound)
                        throw new InvalidOperationException("Input dataset ticket '" + ticket + "' was not found. It may have expired or may be deleted.");

                    await using (var seekable = await SeekableStreamStorage.MakeSeekableAsync(container.Stream, container.EstimatedSize, cancellationToken).ConfigureAwait(false))
                    {
                        var fields = HIBCDeserializer.CreateForNotEncodedDataset()
                            .ReadFromStream(seekable.Stream, cancellationToken)
                            .ToDataFields();
                        // The new Dataset is never null, so InputDataset becomes Some here.
                        model.InputDataset = OptionExt.SomeIfNotNull(new Dataset(fields));
                    }
                }
            }
            finally
            {
                // Dismissal errors are ignored so they cannot replace the outcome of the read,
                // whether success or the exception already in flight.
                try { await _datasetExchangeTicketResolver.DismissAsync(ticket, options.SpaceName, cancellationToken).ConfigureAwait(false); }
                catch { }
            }
        }

        /// <summary>
        /// Builds a server-mode EngineClient whose run environment gets the catalog, issues and
        /// shared memory shims, the file resolver, the space name, permissions, the instance run id
        /// and the initiator details.
        /// </summary>
        private EngineClient CreateEngineClient(Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionOptions sessionOptions, DiagnosticLogger dlog)
        {
            dlog.WriteString("Begin EngineClient construction");

            if (sessionOptions == null)
                throw new ArgumentNullException(nameof(sessionOptions));

            if (dlog == null)
                throw new ArgumentNullException(nameof(dlog));

            dlog.WriteString("DisableProgramsExecution = " + sessionOptions.DisableProgramsExecution);

            // Only DisableProgramsExecution feeds the permissions object.
            ServerRunEnvPermissions serverRunEnvPermission = new ServerRunEnvPermissions(
                sessionOptions.DisableProgramsExecution);

            EngineClient engineClient = EngineClient.NewServer(
                new ServerRunEnv(
                    this._serverCatalogShimFactory.GetCatalogServiceShim(),
                    _serverIssuesShimFactory.GetIssuesServiceShim(),
                    this._serverSpaceFileResolver,
                    _sharedMemoryShimFactory.GetSharedMemoryServiceShim(),
                    sessionOptions.SpaceName,
                    serverRunEnvPermission,
                    this._serverInstanceId.InstanceRunId,
                    sessionOptions.InitiatorWindowsIdentity,
                    sessionOptions.InvocatorDetails));

            dlog.WriteString("EngineClient created");

            return engineClient;
        }

        /// <summary>
        /// Starts from CreateRunSessionCommandModule.createDefault and then overrides cache mode,
        /// time limit, parameters, uploaded files and expected result before wiring progress hooks.
        /// </summary>
        private CreateRunSessionCommand GetCreateRunSessionCommand(
            RunSessionContext sessionContext,
            Morph.Engine.Model model,
            CSContracts.DataConnectors.DataConnectorCollection connectors,
            EngineClient engineClient,
            AssignedParameter[] assignedParameters,
            RunSessionTimeLimit timeLimit,
            string computationId,
            UploadRunSessionContext uploadedFiles,
            CSContracts.MutableStateProvider.MutableStateProviderBase mutableStateProvider,
            RunSessionExpectedResult runSessionExpectedResult,
            FSharpOption<IRunSessionInputContainerBuilder> runSessionInputDataReader)
        {
            var dlog = sessionContext.DiagnosticLogger;
            dlog.WriteString("Enter GetCreateRunSessionCommand");

            dlog.WriteString("begin Create RunSessionCommand Module");
            // dlogLink is None here; diagnostics go through the progress hooks below instead.
            var command = CreateRunSessionCommandModule.createDefault(
                                model, connectors,
                                DataTypesMapStorage.GetDataTypesMap(),
                                engineClient,
                                dlogLink: Morph.Engine.ServerLinkType.None,
                                mutableStateProvider: mutableStateProvider,
                                sslCertificateValidator: this._sslCertificateValidator,
                                inputDataReader: runSessionInputDataReader);
            dlog.WriteString("Create RunSessionCommand Module finished");

            // Datasets are not cached between actions of this session.
            command.DatasetCacheMode = DatasetCacheMode.NoCache;
            command.TimeLimit = timeLimit;
            command.AssignedParameters = assignedParameters;
            command.UploadedFiles = uploadedFiles;
            command.ExpectedResult = runSessionExpectedResult;

            dlog.WriteString("Create RunSessionCommand Module configured");

            dlog.WriteString("begin RunSessionCommand Module subscribe");

            // Each status update is written to the diagnostic logger with local time, then
            // forwarded as StatusTextChanged with a UTC timestamp and the computation id.
            var statusUpdatedProgressProvider = new ProgressTransformator<RunSessionProgress<RunProjectStatusEventArgs>, RunSessionEvent>(
                sessionProgress =>
                {
                    sessionContext.DiagnosticLogger.WriteStatus(DateTime.Now, sessionProgress.ProgressValue.Status);

                    // The cast wraps the event as Some, so every status update yields an event.
                    return (FSharpOption<RunSessionEvent>)new RunSessionEvent.StatusTextChanged(DateTime.UtcNow, computationId)
                    {
                        StatusText = sessionProgress.ProgressValue.Status
                    };
                },
                this._runsessionProgressReporter);

            command.ProgressProviders.OnStatusUpdated = OptionExt.SomeIfNotNull<IProgress<RunSessionProgress<RunProjectStatusEventArgs>>>(statusUpdatedProgressProvider);

            // Every completed action is closed in the diagnostic log, but an event is produced
            // only when the action has warnings.
            var actionCompletedProgressProvider = new ProgressTransformator<RunSessionProgress<RunActionCompletedEventArgs>, RunSessionEvent>(
                sessionProgress =>
                {
                    sessionContext.DiagnosticLogger
                        .EndAction(DateTime.Now, sessionProgress.ProgressValue.Action);

                    // Actions without warnings return None, so no ActionCompleted event is created
                    // for them.
                    if (sessionProgress.ProgressValue.Action.RunWarnings.Length == 0) return FSharpOption<RunSessionEvent>.None;

                    return OptionExt.SomeIfNotNull<RunSessionEvent>(
                        new RunSessionEvent.ActionCompleted(DateTime.UtcNow, computationId)
                        {
                            Warnings = sessionProgress.ProgressValue.Action.RunWarnings.Select(RunSessionAgentMapper.ObfuscateWarning).ToList(),
                        }
                    );
                },
                this._runsessionProgressReporter);

            command.ProgressProviders.OnActionCompleted = OptionExt.SomeIfNotNull<IProgress<RunSessionProgress<RunActionCompletedEventArgs>>>(actionCompletedProgressProvider);

            // Started and failed hooks only write to the diagnostic logger, so they are attached
            // only when it is configured and report nothing upstream.
            if (sessionContext.DiagnosticLogger.IsConfigured())
            {
                var actionStartedProgressProvider = new DirectProgress<RunSessionProgress<RunActionEventArgs>>(sessionProgress =>
                {
                    sessionContext.DiagnosticLogger
                        .BeginAction(DateTime.Now, sessionProgress.ProgressValue.Action);
                });

                command.ProgressProviders.OnActionStarted = OptionExt.SomeIfNotNull<IProgress<RunSessionProgress<RunActionEventArgs>>>(actionStartedProgressProvider);

                var actionFailedProgressProvider = new DirectProgress<RunSessionProgress<RunActionEventArgs>>(sessionProgress =>
                {
                    sessionContext.DiagnosticLogger.FailedAction(DateTime.Now, sessionProgress.ProgressValue.Action);
                });

                command.ProgressProviders.OnActionFailed = OptionExt.SomeIfNotNull<IProgress<RunSessionProgress<RunActionEventArgs>>>(actionFailedProgressProvider);
            }

            sessionContext.DiagnosticLogger.WriteString("RunSessionCommand Module subscribed");
            sessionContext.DiagnosticLogger.WriteString("Leave GetCreateRunSessionCommand");

            return command;
        }

        /// <summary>
        /// Reads the incoming request body only when the stream link names a parameter; the tuple
        /// holds that parameter name and the body.
        /// </summary>
        private async Task<(string StartParamName, string BodyStreamContent)?> TryReadInputStreamAsParameterAsync(
            FSharpOption<InputDataStreamLink> inputDataStreamLink,
            CancellationToken cancellationToken)
        {
            if (inputDataStreamLink.IsNone())
                return null;

            if (inputDataStreamLink.Value.BindToParameter.IsNone())
                return null;

            // A separate reader built from the link alone; .Value relies on the factory returning
            // Some when a link is given.
            IncomingRequestContainer incomingRequest = await _runSessionInputDataReaderFactory
                .CreateReader(inputDataStreamLink, FSharpOption<RunSessionInputDataRecordsSet>.None)
                .Value.BuildContainerAsync(cancellationToken)
                .ConfigureAwait(false);

            return (
                inputDataStreamLink.Value.BindToParameter.Value,
                incomingRequest.Body.IsSome() ? incomingRequest.Body.Value : string.Empty
            );
        }

        /// <summary>
        /// Null gives an empty string, a SimplifiedException gives only its message, and any other
        /// exception gives ToString, which includes the type and stack trace.
        /// </summary>
        static internal string ExceptionToMessage(Exception e)
        {
            if (e == null)
                return string.Empty;

            if (e is SimplifiedException se)
                return se.Message;

            return e.ToString();
        }

    }
}
