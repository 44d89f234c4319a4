/*
 * Builds and queues server computations for web tasks, ad-hoc SQL queries, custom API endpoints,
 * data catalog items and commands, and regular tasks, and accepts user requests to cancel or
 * dismiss them. Each start method uses the same pipeline: it derives a computation id from the
 * source type and a UTC timestamp, fetches the space's repository token and scopes it to the
 * caller, and fills a RunSessionOptions. It then wraps everything in a Computation, adds it to the
 * shared computations collection and enqueues a NormalStart message on the computations mailbox.
 * Catalog and task starts, as well as cancellation, run under named async locks, so competing
 * calls for the same key are handled one at a time.
 */
namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Server.BusinessLogic.Capsules;
    using Morph.Server.BusinessLogic.ComputingAgentsProviders;
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.BusinessLogic.Model;
    using Morph.Server.BusinessLogic.Model.CompressedData;
    using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
    using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
    using Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies;
    using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
    using Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy;
    using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
    using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
    using Morph.Server.FSLogic.Authorization.Operations;
    using Morph.Server.FSLogic.Authorization.Resources;
    using Morph.Server.FSLogic.Converters;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.AuthorizationModels;
    using Morph.Server.FSLogic.Models.CustomApiServer;
    using Morph.Server.FSLogic.Models.Exceptions;
    using Morph.Scheduler;

    /// <summary>
    /// Holds no per-computation state of its own beyond the lock table; every created computation
    /// is handed to the shared collection and mailbox services injected below.
    /// </summary>
    public class ComputationsManagementService : IComputationsManagementService
    {
        /// <summary>
        /// Per-key async locks used to serialize work on one logical target; keys take the forms
        /// "&lt;space&gt;|task=&lt;id&gt;", "&lt;space&gt;|catalog=&lt;id&gt;" and
        /// "ComputationId=&lt;id&gt;", so for example task 42 and catalog entity 42 in the same
        /// space never contend.
        /// </summary>
        private readonly AsyncNamedLock<string> _locks = new AsyncNamedLock<string>();
        private readonly IEventBusPipe<ComputationsManagementService> _eventBusPipe;
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        /// <summary>
        /// Registry of live computations; start methods add to it, cancellation looks computations
        /// up in it, and the startability check reads per-source active counts from it.
        /// </summary>
        private readonly IComputationsCollection _computationsCollection;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        /// <summary>
        /// Queue that receives start and cancel/dismiss messages; this service only enqueues and
        /// never waits for those messages to be processed.
        /// </summary>
        private readonly IComputationsMailboxService _computationsMailboxService;
        private readonly IComputationFinishedPolicyFactory _computationFinishedPolicyFactory;
        private readonly ICatalogItemStartProfileBuilder<CatalogStartOptions.StartItem> _itemProfileBuilder;
        private readonly ICatalogItemStartProfileBuilder<CatalogStartOptions.RunCommand> _commandProfileBuilder;
        private readonly ISignalNotificationStrategyResolver _signalNotificationStrategyResolver;
        private readonly IAuthorizationService _authorizationService;

        /// <summary>
        /// Stores the injected collaborators without validating them, so a missing dependency
        /// surfaces only when a method first uses it.
        /// </summary>
        public ComputationsManagementService(
            IEventBusPipe<ComputationsManagementService> eventBusPipe,
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            IComputationsCollection computationsCollection,
            IComputingAgentResolvingService computingAgentResolvingService,
            IComputationsMailboxService computationsMailboxService,
            IComputationFinishedPolicyFactory computationFinishedPolicyFactory,
            ICatalogItemStartProfileBuilder<CatalogStartOptions.StartItem> itemProfileBuilder,
            ICatalogItemStartProfileBuilder<CatalogStartOptions.RunCommand> commandProfileBuilder,
            ISignalNotificationStrategyResolver signalNotificationStrategyResolver,
            IAuthorizationService authorizationService)
        {
            _eventBusPipe = eventBusPipe;
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _computationsCollection = computationsCollection;
            _computingAgentResolvingService = computingAgentResolvingService;
            _computationsMailboxService = computationsMailboxService;
            _computationFinishedPolicyFactory = computationFinishedPolicyFactory;
            _itemProfileBuilder = itemProfileBuilder;
            _commandProfileBuilder = commandProfileBuilder;
            _signalNotificationStrategyResolver = signalNotificationStrategyResolver;
            _authorizationService = authorizationService;
        }

        /// <summary>
        /// Starts a web task run: no result is expected, output goes to DevNull, there are no
        /// retries or time limit, and the run is loaded from the local project file at
        /// ProjectFullPath.
        /// </summary>
        public async Task<Computation> StartWebTaskAsync(
            InitiatorContext initiatorContext,
            IServerSpace serverSpace, WebTaskStartOptions startOptions)
        {
            var runSessionSourceType = RunSessionSourceType.NewWebTask(startOptions.WebTaskId);
            var eventSourceType = EventSourceType.NewWebTask(startOptions.WebTaskId);
            var projectDetails = new ProjectDetails(startOptions.ProjectFullPath, null);

            try
            {
                var startTimeStamp = DateTime.UtcNow;
                // The id depends on the source type and the exact UTC start time, so two starts of
                // the same web task get different ids unless they share a timestamp.
                var computationId = ComputationIdBuilder.Build(runSessionSourceType, startTimeStamp);

                IResultValidator validator = NoResultValidator.Instance;

                // Either returns the caching details on success and rethrows the contained
                // exception on failure, which the catch below logs before propagating.
                var repositoryToken = _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                    .Either(
                        r => r, e => throw e);
                // The token passed to the run session is the one re-scoped to the initiator, so
                // credential resolution happens on behalf of the caller rather than the bare
                // space.
                repositoryToken = RepositoryTokenDtoBuilder.WithScope(repositoryToken, CredentialResolutionScope.FromInitiatorContext(initiatorContext));

                IRetryStrategy retryStrategy = NoRetryStrategy.Instance;

                // The three nulls are the input dataset ticket, input data stream and input record
                // set, none of which apply to a web task.
                var options = new RunSessionOptions(
                    serverSpace.Name,
                    serverSpace.SpaceSecurity.DisableProgramsExecution,
                    Morph.Engine.RunSessionTimeLimit.NoLimit,
                    DiagnosticLog.Disabled,
                    initiatorContext.InitiatorAuthentication.GetIdentity(),
                    Morph.Engine.RunSession.RunSessionExpectedResult.NoResult,
                    repositoryToken,
                    serverSpace.SpaceSecurity.AllowUnsignedProjects,
                    StartupModule.Default(),
                    null, null, null,
                    RunSessionResultOutput.DevNull,
                    InvocatorDetailsFactory.CreateForComputation(initiatorContext, computationId));

                // Upload-type parameters declared by the project are dropped here, so values
                // supplied for them in AssignedParameters never reach the run session.
                var parameters = await RemoveUploadParametersAsync(
                    startOptions.AssignedParameters,
                    serverSpace,
                    startOptions.ProjectFullPath).ConfigureAwait(false);

                var computation = new Computation(
                    projectDetails.ProjectName(),
                    iconName: null,
                    initiatorContext,
                    computationId,
                    serverSpace.Name,
                    runSessionSourceType,
                    projectDetails,
                    parameters,
                    eventSourceType,
                    itemTracker: NoItemTrack.Instance,
                    retryStrategy,
                    startTimeStamp,
                    options,
                    validator,
                    runSessionStartStrategy: LocalProjectFileRunSessionStartStrategy.Instance,
                    computationFinishStrategy: await _computationFinishedPolicyFactory.None(),
                    replaceableComputationId: null,
                    signalNotificationStrategy: _signalNotificationStrategyResolver.Get(NotificationStrategyType.Generic),
                    uploadContextId: startOptions.UploadContextId,
                    causalityId: CausalityId.None);
                // The status callback is attached before the computation is added and queued, so
                // it is already in place for any status change made after queuing.
                computation.OnStatusTextUpdate = startOptions.OnStatusTextChanged;

                // Adding before enqueuing means the computation is already present in the
                // collection whenever the start message is picked up.
                _computationsCollection.Add(computation);

                // Only the start request is awaited here; the returned computation is still
                // pending and its outcome is observed through the computation itself.
                await _computationsMailboxService.EnqueueAsync(
                    new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.NormalStart))
                    .ConfigureAwait(false);

                return computation;
            }
            catch (Exception ex)
            {
                // Logged and rethrown with a bare throw so the original stack trace is preserved
                // for the caller.
                _eventBusPipe.LogException(ex, $"Unable to start computation workflow");
                throw;
            }
        }

        /// <summary>
        /// Runs a single SQL statement against a shared data connector as a virtual project with no
        /// project file; the resulting dataset is routed into the result manager under a table name
        /// of null.
        /// </summary>
        public async Task<Computation> StartSqlQueryAsync(
            InitiatorContext initiatorContext,
            IServerSpace serverSpace,
            string querybookName,
            string queryName,
            string connectorName,
            string sqlText,
            int? maxRows,
            CancellationToken cancellationToken)
        {
            // Validation sits outside the try block, so an empty or whitespace-only SQL text
            // throws ArgumentException without being logged as a failed start.
            if (string.IsNullOrWhiteSpace(sqlText))
            {
                throw new ArgumentException("SQL text is required.", nameof(sqlText));
            }

            // The connector is always resolved as a shared one by name, and embedded parameters
            // are turned off, so the SQL text runs exactly as given.
            var query = new Query(sqlText)
            {
                DataConnectorDefinition = { Name = connectorName, IsShared = true },
                UseEmbeddedParameters = false
            };

            // The query is serialized to XML here and later compressed and attached to the
            // computation, which is how the virtual project start strategy receives the SQL.
            string queryXml = query.Save().ToString();
            var startTimeStamp = DateTime.UtcNow;
            var runSessionSourceType = RunSessionSourceType.NewSqlQuery(connectorName);
            var eventSourceType = EventSourceType.NewSqlQuery(querybookName, queryName);
            string computationId = ComputationIdBuilder.Build(runSessionSourceType, startTimeStamp);

            try
            {
                var repositoryToken = _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                    .Either(
                        r => r, e => throw e);
                repositoryToken = RepositoryTokenDtoBuilder.WithScope(repositoryToken, CredentialResolutionScope.FromInitiatorContext(initiatorContext));

                var options = new RunSessionOptions(
                    serverSpace.Name,
                    serverSpace.SpaceSecurity.DisableProgramsExecution,
                    Morph.Engine.RunSessionTimeLimit.NoLimit,
                    DiagnosticLog.Disabled,
                    initiatorContext.InitiatorAuthentication.GetIdentity(),
                    Morph.Engine.RunSession.RunSessionExpectedResult.NewTableName(null),
                    repositoryToken,
                    serverSpace.SpaceSecurity.AllowUnsignedProjects,
                    StartupModule.Default(),
                    null, null, null,
                    RunSessionResultOutput.DatasetIntoResultManager,
                    InvocatorDetailsFactory.CreateForComputation(initiatorContext, computationId));
                // The cap is copied as given; a null maxRows leaves PreviewRowsCap null.
                options.PreviewRowsCap = maxRows;

                // For example, queryName "Top" and querybookName "Sales" produce "SQL query 'Top'
                // from 'Sales' querybook".
                var computationName = $"SQL query '{queryName}' from '{querybookName}' querybook";

                var computation = new Computation(
                    computationName,
                    iconName: null,
                    initiatorContext,
                    computationId,
                    serverSpace.Name,
                    runSessionSourceType,
                    projectDetails: null,
                    assignedParameters: Array.Empty<Morph.Engine.RunSession.AssignedParameter>(),
                    eventSourceType: eventSourceType,
                    itemTracker: NoItemTrack.Instance,
                    retryStrategy: NoRetryStrategy.Instance,
                    startTimestamp: startTimeStamp,
                    runSessionOptions: options,
                    resultValidator: NoResultValidator.Instance,
                    runSessionStartStrategy: VirtualProjectQueryRunSessionStartStrategy.Instance,
                    computationFinishStrategy: await _computationFinishedPolicyFactory.None(),
                    replaceableComputationId: null,
                    signalNotificationStrategy: _signalNotificationStrategyResolver.Get(NotificationStrategyType.Generic),
                    uploadContextId: UploadContextId.NotSet,
                    causalityId: CausalityId.None);

                // SomeIfNotNull always yields Some here because a freshly constructed
                // CompressedString is never null.
                computation.SetQuery(OptionExt.SomeIfNotNull<CompressedString>(new CompressedString(queryXml)));

                _computationsCollection.Add(computation);

                await _computationsMailboxService.EnqueueAsync(
                    new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.NormalStart))
                    .ConfigureAwait(false);

                return computation;
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "Unable to start ad-hoc SQL computation");
                throw;
            }
        }

        /// <summary>
        /// Starts the workflow behind a custom API endpoint, passing the HTTP request's input
        /// stream or record set and diagnostic settings from startOptions into the run session.
        /// </summary>
        public async Task<Computation> StartCustomApiEndpointAsync(
            InitiatorContext initiatorContext,
            IServerSpace serverSpace, CustomApiEndpointStartOptions startOptions)
        {
            ApiServerEndpointDefinition endpointDefinition = startOptions.EndpointDefinition;
            RunSessionSourceType runSessionSourceType = RunSessionSourceType.NewAPIEndpoint(endpointDefinition);
            // The event source records the real HTTP method of the incoming request alongside the
            // endpoint definition, while the run session source uses only the definition.
            EventSourceType eventSourceType = EventSourceType.NewAPIEndpoint(startOptions.RealHttpMethod, endpointDefinition);

            var projectDetails = new ProjectDetails(startOptions.ProjectFullPath, null);

            try
            {
                var startTimeStamp = DateTime.UtcNow;
                var computationId = ComputationIdBuilder.Build(runSessionSourceType, startTimeStamp);

                IResultValidator validator = NoResultValidator.Instance;

                var repositoryToken = _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                    .Either(
                        r => r, e => throw e);
                repositoryToken = RepositoryTokenDtoBuilder.WithScope(repositoryToken, CredentialResolutionScope.FromInitiatorContext(initiatorContext));

                IRetryStrategy retryStrategy = NoRetryStrategy.Instance;

                // Unlike the other starts, the diagnostic log, startup module and both input
                // sources come from the endpoint options, and the output is a record built from
                // StreamedColumn.
                var options = new RunSessionOptions(
                    serverSpace.Name,
                    serverSpace.SpaceSecurity.DisableProgramsExecution,
                    Morph.Engine.RunSessionTimeLimit.NoLimit,
                    startOptions.DiagnosticLog,
                    initiatorContext.InitiatorAuthentication.GetIdentity(),
                    Morph.Engine.RunSession.RunSessionExpectedResult.NewTableName(null),
                    repositoryToken,
                    serverSpace.SpaceSecurity.AllowUnsignedProjects,
                    startOptions.StartupModule,
                    null,
                    startOptions.InputDataStream,
                    startOptions.InputDataRecordsSet,
                    RunSessionResultOutput.NewRecord(startOptions.StreamedColumn),
                    InvocatorDetailsFactory.CreateForComputation(initiatorContext, computationId));

                // Endpoint parameters are passed through as-is; unlike web task and regular task
                // starts, upload parameters are not filtered out.
                var parameters = startOptions.AlteredParameters
                   .Select(e => new Morph.Engine.RunSession.AssignedParameter(e.Name, e.Value))
                   .ToArray();

                var computation = new Computation(
                    projectDetails.ProjectName(),
                    iconName: null,
                    initiatorContext,
                    computationId,
                    serverSpace.Name,
                    runSessionSourceType,
                    projectDetails,
                    parameters,
                    eventSourceType,
                    itemTracker: NoItemTrack.Instance,
                    retryStrategy,
                    startTimeStamp,
                    options,
                    validator,
                    runSessionStartStrategy: LocalProjectFileRunSessionStartStrategy.Instance,
                    computationFinishStrategy: await _computationFinishedPolicyFactory.None(),
                    replaceableComputationId: null,
                    signalNotificationStrategy: _signalNotificationStrategyResolver.Get(NotificationStrategyType.Generic),
                    uploadContextId: UploadContextId.NotSet,
                    causalityId: CausalityId.None);

                _computationsCollection.Add(computation);

                await _computationsMailboxService.EnqueueAsync(
                    new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.NormalStart))
                    .ConfigureAwait(false);

                return computation;
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Unable to start computation workflow");
                throw;
            }
        }

        /// <summary>
        /// Marks a computation as cancellation-requested and queues a cancel-or-dismiss message; an
        /// unknown id is ignored without error, and only a null id throws.
        /// </summary>
        public async Task CancelOrDismissComputationAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, string computationId)
        {
            if (computationId == null) throw new ArgumentNullException(nameof(computationId));
            if (_computationsCollection.TryGet(computationId, out var computation))
            {
                // The lock makes the check of UserRequestCancellationOn and the marking atomic per
                // computation, so concurrent requests for one id queue at most one cancel message.
                using (await _locks.LockAsync("ComputationId=" + computationId))
                {
                    var cancellationRequestedOn = computation.UserRequestCancellationOn;
                    if (cancellationRequestedOn.IsSome()) // user already send request to cancel this computation
                        return;

                    // Marking happens before enqueuing, so a second request entering the lock
                    // after this point sees the mark and returns early.
                    computation.MarkAsUserCancellationRequested();

                    await _computationsMailboxService.EnqueueAsync(
                        new UserRequestedComputationCancellationOrDismiss(
                            computation.SpaceName, computation.ComputationId, initiatorContext, serverSpace))
                        .ConfigureAwait(false);

                }
            }
        }

        /// <summary>
        /// Translates a task's configured time limit into the engine's time limit; a null limit
        /// throws ArgumentNullException.
        /// </summary>
        private Morph.Engine.RunSessionTimeLimit Map(TaskRunTimeLimitBase taskRunTimeLimit)
        {
            if (taskRunTimeLimit == null)
                throw new ArgumentNullException(nameof(taskRunTimeLimit));

            switch (taskRunTimeLimit)
            {
                case TaskRunTimeNoLimit _:
                    return Morph.Engine.RunSessionTimeLimit.NoLimit;

                case TaskRunTimeCancelAfter cancelAfter:
                    return Morph.Engine.RunSessionTimeLimit.NewCancelAfter(cancelAfter.TaskTimeSpan.ToTimespan());

                case TaskRunTimeFailAfter failAfter:
                    return Morph.Engine.RunSessionTimeLimit.NewFailAfter(failAfter.TaskTimeSpan.ToTimespan());

                // Any other TaskRunTimeLimitBase subtype is rejected, so a new limit kind must get
                // its own case here before tasks using it can start.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Merges a job's default parameters with caller overrides, keeping only names the job
        /// already defines; jobAlteredParameters must not be null because its Count is read.
        /// </summary>
        private static Morph.Engine.RunSession.AssignedParameter[] ExtractAssignedParameters(ServerJob job, List<JobParameter> jobAlteredParameters)
        {
            // Names compare case-insensitively, so an override for "region" replaces a default
            // named "Region" and the key keeps the job's own spelling.
            var parameterDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            // Dictionary.Add throws ArgumentException if the job defines two parameters whose
            // names differ only by case.
            foreach (var parameter in job.Parameters)
                parameterDict.Add(parameter.Name, parameter.Value);

            // if caller defined explicit parameters we are going to use them instead of job defaults
            if (jobAlteredParameters.Count > 0)
            {
                // For example, defaults A=1 and B=2 with overrides a=5 and C=9 yield A=5 and B=2;
                // C is dropped because the job does not declare it.
                foreach (var jobParameter in jobAlteredParameters)
                {
                    if (parameterDict.ContainsKey(jobParameter.Name))
                        parameterDict[jobParameter.Name] = jobParameter.Value;
                }
            }

            // One AssignedParameter is produced per job-defined parameter, so the result always
            // has exactly as many entries as job.Parameters.
            return parameterDict.Select(
                e => new Morph.Engine.RunSession.AssignedParameter(e.Key, e.Value)).ToArray();
        }
        /// <summary>
        /// Throws if a task is disabled or has reached its simultaneous-run limit, logging a
        /// warning first; StartTaskAsync calls it while holding that task's lock.
        /// </summary>
        public void FailIfJobIsNotStartable(IServerSpace serverSpace, ServerJob serverJob, RunSessionSourceType runSessionSourceType)
        {
            if (serverJob == null) throw new ArgumentNullException(nameof(serverJob));

            if (serverJob.IsDisabled)
            {
                _eventBusPipe.LogWarn($"Unable to start task {serverJob.LongID}: task is disabled");
                throw new AttemptFailedDueToTaskDisabledException("Task failed to start because it's disabled.");
            }

            // Counts active computations for this space and this run-session source, meaning this
            // particular task.
            int computationCount = _computationsCollection.GetActiveCountPerEventSource(serverSpace.NameNormalized, runSessionSourceType);

            // Only a NoMoreThan setting imposes a limit; any other SimultaneousRuns value lets the
            // start proceed. For example, a count of 3 with 3 active runs throws, while 2 active
            // runs pass.
            if ((serverJob.SimultaneousRuns as NoMoreThan) is NoMoreThan noMoreThan &&
                computationCount >= noMoreThan.count)
            {
                // A limit of 1 gets a wording that explains simultaneous runs are not allowed at
                // all, while higher limits name the number in the message.
                if (noMoreThan.count == 1)
                {
                    _eventBusPipe.LogWarn($"Unable to start task {serverJob.LongID}: maximum concurrent workflow limit has been reached.");
                    throw new AttemptFailedDueToSimlRunsExceededException(
                        "Another workflow triggered by this task is still running. Simultaneous workflow runs are not allowed for this task.");
                }
                else
                {
                    _eventBusPipe.LogWarn($"Unable to start task {serverJob.LongID}: maximum concurrent workflow limit has been reached.");
                    throw new AttemptFailedDueToSimlRunsExceededException(
                        $"Task can't trigger a new workflow because it has reached the limit ({noMoreThan.count}) for simultaneously running workflows triggered by this task.");
                }
            }
        }

        /// <summary>
        /// Resolves a catalog command into a start profile and delegates to the shared catalog
        /// start path; profile building cannot be cancelled.
        /// </summary>
        public async Task<Computation> StartDataCatalogCommandAsync(
            InitiatorContext initiatorContext, IServerSpace serverSpace, CatalogStartOptions.RunCommand catalogStartOptions)
        {
            if (catalogStartOptions == null) throw new ArgumentNullException(nameof(catalogStartOptions));

            // Any exception from the profile builder propagates directly and is not logged by the
            // catch in StartDataCatalogEntityCore.
            var commandProfile = await _commandProfileBuilder.BuildProfileAsync(serverSpace, catalogStartOptions, CancellationToken.None);

            return await StartDataCatalogEntityCore(initiatorContext,
                serverSpace, commandProfile);
        }

        /// <summary>
        /// Same flow as the command variant, but the profile comes from the item profile builder.
        /// </summary>
        public async Task<Computation> StartDataCatalogItemAsync(
            InitiatorContext initiatorContext, IServerSpace serverSpace,
            CatalogStartOptions.StartItem catalogStartOptions)
        {
            if (catalogStartOptions == null) throw new ArgumentNullException(nameof(catalogStartOptions));

            var itemProfile = await _itemProfileBuilder.BuildProfileAsync(serverSpace, catalogStartOptions, CancellationToken.None);

            return await StartDataCatalogEntityCore(initiatorContext, serverSpace,
                startProfile: itemProfile);
        }

        /// <summary>
        /// Starts a computation described entirely by a prebuilt catalog start profile, which
        /// supplies the expected result, output, input ticket, validator, start and finish
        /// strategies, and the tracking data.
        /// </summary>
        public async Task<Computation> StartDataCatalogEntityCore(
            InitiatorContext initiatorContext, IServerSpace serverSpace,
            CatalogStartProfile startProfile)
        {
            // The lock is held until the method returns, including the Add and the enqueue, so
            // starts for the same catalog entity in one space never overlap.
            using var context = await _locks.LockAsync(serverSpace.NameNormalized +
                                          "|catalog=" + startProfile.TargetEntity.Id);
            // The triggered event is queued before the try block, so it is emitted even when
            // building or queuing the computation later fails.
            _eventBusPipe.EnqueueEvent(
                new CatalogItemTriggeredEvent(
                    initiatorContext, serverSpace,
                    catalogItemId: startProfile.TargetEntity.Id,
                    entityFullPath: startProfile.TargetEntity.FullPath,
                    startProfile.ProjectDetails));

            try
            {
                DateTime startTimeStamp = DateTime.UtcNow;

                var repositoryToken = _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                    .Either(
                        r => r, e => throw e);
                repositoryToken = RepositoryTokenDtoBuilder.WithScope(repositoryToken, CredentialResolutionScope.FromInitiatorContext(initiatorContext));

                // The id comes from the profile's run-session source type, so it reflects whether
                // the profile targets an item or a command.
                var computationId = ComputationIdBuilder.Build(startProfile.RunSessionSourceType, startTimeStamp);
                var runSessionOptions = new RunSessionOptions(
                    serverSpace.Name,
                    serverSpace.SpaceSecurity.DisableProgramsExecution,
                    Morph.Engine.RunSessionTimeLimit.NoLimit,
                    DiagnosticLog.Disabled,
                    initiatorContext.InitiatorAuthentication.GetIdentity(),
                    startProfile.ExpectedResult,
                    repositoryToken,
                    serverSpace.SpaceSecurity.AllowUnsignedProjects,
                    startProfile.StartupModule,
                    startProfile.InputDatasetTicket,
                    null,
                    null,
                    startProfile.RunSessionResultOutput,
                    InvocatorDetailsFactory.CreateForComputation(initiatorContext, computationId));

                var computation = new Computation(
                    startProfile.TargetEntity.DisplayName,
                    startProfile.IconName,
                    initiatorContext,
                    computationId,
                    serverSpace.Name,
                    startProfile.RunSessionSourceType,
                    startProfile.ProjectDetails,
                    startProfile.Parameters,
                    startProfile.EventSourceType,
                    startProfile.ItemTracker,
                    retryStrategy: NoRetryStrategy.Instance,
                    startTimeStamp,
                    runSessionOptions,
                    startProfile.Validator,
                    startProfile.RunSessionStartStrategy,
                    startProfile.ComputationFinishStrategy,
                    startProfile.ReplaceableComputationId,
                    _signalNotificationStrategyResolver.Get(NotificationStrategyType.Generic),
                    startProfile.UploadContextId,
                    startProfile.CausalityId);
                // The query comes from the profile, possibly as None, and is attached after
                // construction, before the computation becomes visible in the collection.
                computation.SetQuery(startProfile.QueryCompressed);

                _computationsCollection.Add(computation);

                await _computationsMailboxService.EnqueueAsync(
                    new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.NormalStart))
                    .ConfigureAwait(false);

                return computation;
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Unable to start computation workflow");
                throw;
            }
        }

        /// <summary>
        /// Starts a regular task after authorizing the caller, checking that it is startable,
        /// merging parameters and building its retry and time-limit policies.
        /// </summary>
        public async Task<Computation> StartTaskAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, ServerJob job,
            List<JobParameter> jobAlteredParameters,
            IResultValidator? resultValidator, UploadContextId uploadContextId, CausalityId causalityId)
        {
            // Authorization runs before any lock is taken, so denied callers never contend for the
            // task lock.
            var result = await _authorizationService.AuthorizeAsync(
                initiatorContext,
                new SpaceTaskResource(serverSpace, job),
                SpecificTaskExecutionOperations.TaskExecution,
                CancellationToken.None).ConfigureAwait(false);
            if (!result.Succeeded)
            {
                throw new ApiForbiddenException(result.GetSingleFailMessage());
            }

            // Held until the method returns, so the startability check and the Add for this task
            // run for only one caller at a time.
            using var context = await _locks.LockAsync(
                serverSpace.NameNormalized + "|task=" + job.ID);
            var runSessionSourceType = RunSessionSourceType.NewRegularTask(job.ID);
            var eventSourceType = EventSourceType.NewRegularTask(job.ID);
            // A disabled or saturated task throws here, before the TaskTriggeredEvent is queued
            // and outside the try, so the catch below does not log it again.
            FailIfJobIsNotStartable(serverSpace, job, runSessionSourceType);

            var projectDetails = new ProjectDetails(job.ProjectPath, null);
            // The event is queued once the task passes its checks but before the computation is
            // built, so it fires even if a later step throws.
            _eventBusPipe.EnqueueEvent(
                new TaskTriggeredEvent(initiatorContext, serverSpace,
                    job.ID,
                    projectDetails));

            try
            {
                DateTime startTimeStamp = DateTime.UtcNow;
                var computationId = ComputationIdBuilder.Build(runSessionSourceType, startTimeStamp);

                // A null validator falls back to NoResultValidator, so the computation always has
                // a validator.
                IResultValidator validator = resultValidator ?? NoResultValidator.Instance;
                
                var repositoryToken = _spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                    .Either(
                        r => r, e => throw e);
                repositoryToken = RepositoryTokenDtoBuilder.WithScope(repositoryToken, CredentialResolutionScope.FromInitiatorContext(initiatorContext));

                // Defaults are merged with overrides first, and upload parameters are removed
                // afterwards from the merged set.
                Morph.Engine.RunSession.AssignedParameter[] заданные_параметры = ExtractAssignedParameters(
                    job, jobAlteredParameters);
                // Upload parameters are filtered out after merging, so overriding an upload
                // parameter has no effect on the run.
                Morph.Engine.RunSession.AssignedParameter[] параметры = await RemoveUploadParametersAsync(
                    заданные_параметры,
                    serverSpace,
                    job.ProjectPath).ConfigureAwait(false);

                // A null or unrecognized RetryOnFailure throws NotSupportedException here, inside
                // the try, so it is logged as a failed start.
                var retryStrategy = BuildRetryStrategy(job.RetryOnFailure);

                // Unlike the other starts, the time limit and diagnostic log come from the task
                // definition, and the task's retry strategy is passed in below.
                var options = new RunSessionOptions(
                    serverSpace.Name,
                    serverSpace.SpaceSecurity.DisableProgramsExecution,
                    Map(job.TaskRunTimeLimit),
                    job.DiagnosticLog,
                    initiatorContext.InitiatorAuthentication.GetIdentity(),
                    Morph.Engine.RunSession.RunSessionExpectedResult.NoResult,
                    repositoryToken,
                    serverSpace.SpaceSecurity.AllowUnsignedProjects,
                    StartupModule.Default(),
                    null, null, null,
                    RunSessionResultOutput.DevNull,
                    InvocatorDetailsFactory.CreateForComputation(initiatorContext, computationId));

                var computation = new Computation(
                    projectDetails.ProjectName(),
                    iconName: null,
                    initiatorContext,
                    computationId,
                    serverSpace.Name,
                    runSessionSourceType,
                    projectDetails,
                    параметры,
                    eventSourceType,
                    itemTracker: NoItemTrack.Instance,
                    retryStrategy,
                    startTimeStamp,
                    options,
                    validator,
                    runSessionStartStrategy: LocalProjectFileRunSessionStartStrategy.Instance,
                    computationFinishStrategy: await _computationFinishedPolicyFactory.None().ConfigureAwait(false),
                    replaceableComputationId: null,
                    signalNotificationStrategy: _signalNotificationStrategyResolver.Get(NotificationStrategyType.Task),
                    uploadContextId,
                    causalityId);
                // Links the job to the computation before it is added and queued, so the job is
                // present whenever the start message is handled.
                computation.SetServerJob(job);

                _computationsCollection.Add(computation);

                await _computationsMailboxService.EnqueueAsync(
                    new StartComputationMessageRequest(computation, StartComputationMessageRequest.ReasonType.NormalStart))
                    .ConfigureAwait(false);

                return computation;
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Unable to start computation workflow");
                throw;
            }
        }

        /// <summary>
        /// Removes parameters that the project declares as upload parameters, looking the project
        /// up through the space's computing agent.
        /// </summary>
        private async Task<Morph.Engine.RunSession.AssignedParameter[]> RemoveUploadParametersAsync(Morph.Engine.RunSession.AssignedParameter[] parameters,
            IServerSpace serverSpace,
            string projectPath)
        {
            // The agent is resolved per call from the space, so the project details come from
            // whichever agent currently serves that space.
            var computingAgent = _computingAgentResolvingService.ResolveAgent(serverSpace);
            MorphProjectDetails? projectDetails = await computingAgent.MorphProjectServices.GetProjectDetailsAsync(
                projectPath,
                null,
                ParameterFilter.IncludeAll);
            // If no project details are found, or the project accepts no uploads, the same array
            // instance is returned unchanged.
            if (projectDetails == null || !projectDetails.AcceptsUploads)
                return parameters;

            // Upload parameter names go into a case-insensitive set, so "InputFile" also matches a
            // supplied "inputfile".
            var uploadParameters = projectDetails.AssignableParameters
                .OfType<MorphParameterUploads>()
                .Select(p => p.Name)
                .ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            
            // For example, with upload parameter InputFile, the input inputfile=x and Region=EU
            // returns only Region=EU, and the original order is kept.
            return parameters
                .Where(p => !uploadParameters.Contains(p.Name))
                .ToArray();
        }

        /// <summary>
        /// Maps a task's retry-on-failure setting to a retry strategy; there is one case for no
        /// retry and one for N retries at a fixed delay.
        /// </summary>
        private IRetryStrategy BuildRetryStrategy(TaskRetryOnFailureBase retryOnFailure)
        {
            switch (retryOnFailure)
            {
                case NoRetry _:
                    return NoRetryStrategy.Instance;

                case NTimesEqualIntervalRetry nTimesEqualIntervalRetry:
                    return new NTimesEqualIntervalRetryStrategy(nTimesEqualIntervalRetry.RetryTimes,
                        nTimesEqualIntervalRetry.RetryDelayTime.ToTimespan());

                // Null also ends up here because type patterns never match null, so a task without
                // a retry setting fails with NotSupportedException.
                default:
                    throw new NotSupportedException("Not supported configuration for retryOnFailure");
            }
        }
    }
}
