/*
 * Starts job runs on a computing agent, tracks each run until it ends, and records the results on
 * the job and in its task log. A run can be started manually, by schedule, or by a GET request
 * whose token signature is checked first; all three go through Run. Run builds a RunContext and
 * stores it in _runContextByTag under a fresh tag, then asks the agent to start a run session.
 * Agent events come back through ReportAsync, which finds the context by tag and sends each event
 * to its handler. The Stopped and StartFailed handlers remove the context again, and an agent
 * shutdown is turned into a Failure stop for each run on that agent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.AgentContracts;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using ComputationState = Morph.Server.FSLogic.Models.ComputationState;

namespace Morph.Server.BusinessLogic.Services
{
    public class JobTriggeringService : IJobTriggeringService,
                                        IProgressAsync<AgentEvent>
    {
        /// <summary>
        /// Holds everything the event handlers need for one run, keyed in _runContextByTag by Tag.
        /// RunSessionToken stays null until the agent's Start call returns. Agent is used both to
        /// cancel the session and to find the runs hit by an AgentStoppedEvent.
        /// </summary>
        private class RunContext
        {
            public string Tag {get;set;}
            public string RunSessionToken { get; set; }
            public JobTriggerType JobTriggerType { get; set; }
            public IComputingAgent Agent {get;set;}
            public IServerSpace Space {get;set;}
            public ServerJob Job { get; set; }
            public RepositoryCachingDetails RepositoryToken { get; set; }
        }
        public JobTriggeringService( ICryptor cryptor, IEventBusService eventBusService,
                                    IJobLoggerService jobLoggerService,
                                    ISpaceSharedConnectorsService spaceSharedConnectorsService,
                                    IJobEventsMainboxService jobEventsService,
                                    IComputingAgentResolvingService computingAgentResolvingService
                                    )
        {
            _cryptor = cryptor;
            _serverLog = new EventBusPipe(nameof(JobTriggeringService), eventBusService);
            _eventBusService = eventBusService;
            _jobLoggerService = jobLoggerService;
            this.spaceSharedConnectorsService = spaceSharedConnectorsService;
            this.jobEventsService = jobEventsService;
            this.computingAgentResolvingService = computingAgentResolvingService;

            // Registers this instance as the receiver of agent events, so ReportAsync is called
            // for them from the moment the service is built.
            jobEventsService.SetConsumer(this);
        }

        #region fields
        private readonly ICryptor _cryptor;
        private readonly IEventBusService _eventBusService;
        private readonly IJobLoggerService _jobLoggerService;
        private readonly ISpaceSharedConnectorsService spaceSharedConnectorsService;
        private readonly IJobEventsMainboxService jobEventsService;
        private readonly IComputingAgentResolvingService computingAgentResolvingService;
        /// <summary>
        /// One entry per run in progress. Run adds the entry before asking the agent to start. It
        /// is removed by the Stopped or StartFailed handler, or by Run's catch when starting fails.
        /// The concurrent dictionary allows event handlers and Run to add and remove entries at the
        /// same time.
        /// </summary>
        private readonly ConcurrentDictionary<string, RunContext> _runContextByTag = new ConcurrentDictionary<string, RunContext>();

        private readonly EventBusPipe _serverLog;
        #endregion


        #region eventsHanlers
        /// <summary>
        /// Ends a run. It logs the final state, clears the job's ComputationInfo and drops the
        /// run's context. For a Failure it also publishes a TaskFailedEvent. ReportAsync calls it
        /// for a real Stopped event and for a Failure built when an agent stops.
        /// </summary>
        private Task OnRunSession_Stopped(RunContext context, RunSessionEvent.Stopped stopped)
        {
            try
            {
                var job = context.Job; 

                try
                {
                    // Logging sits in its own try so that a logger failure still reaches the
                    // finally. That finally is what frees the job for a new run.
                    var taskLogger = _jobLoggerService.GetTaskLogger(context.Space, job);
                    LogRunState(stopped.State, job, taskLogger);
                }
                finally
                {
                    job.ComputationInfo = null; 

                    // Once the entry is removed, later events carrying this tag are ignored by
                    // ReportAsync, and CancelJob can no longer find the run.
                    _runContextByTag.TryRemove(context.Tag, out var _);

                    // TaskFailedEvent is enqueued only after cleanup, so anyone handling it sees
                    // the job already stopped. Canceled and Success states publish nothing here.
                    if (stopped.State is RunSessionStateModel.Failure f)
                    {
                        _eventBusService.EnqueueEvent(new TaskFailedEvent(context.Space,
                                                                          context.Job,
                                                                          context.JobTriggerType,
                                                                          f.Errors));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failing handler does not disturb
                // ReportAsync's event processing.
                _serverLog.Exception(ex, "Job STOPPED HANDLER failed ");
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// Writes the outcome both to the job's task log and to the server log. It also sets
        /// job.Errors for the Failure and default cases. For Canceled and Success, job.Errors keeps
        /// the empty array that Run set at start.
        /// </summary>
        private void LogRunState(RunSessionStateModel state, ServerJob job, ILogger taskLogger )
        {
            switch (state)
            {
                //=================================================================================
                case RunSessionStateModel.Canceled _:

                    taskLogger.LogInfo("Task stopped due to cancellation.");
                    _serverLog.Info($"Job stopped due to cancellation: {job.LongID}.");
                    break;
                //=================================================================================
                case RunSessionStateModel.Success ss:

                    taskLogger.LogInfo("Task completed successfully");
                    _serverLog.Info($"Job completed successfully: {job.LongID}.");
                    break;
                //=================================================================================
                case RunSessionStateModel.Failure f:

                    var errors = f.Errors;

                    taskLogger.LogError($"Task failed: {errors.Length} error(s).");
                    _serverLog.Error($"Task {job.LongID} failed with {errors.Length} error(s).");

                    foreach (var error in errors)
                    {
                        // Inner messages are added to the line after " Details: " and separated by
                        // "; ". For example, messages "a" and "b" give " Details: a; b". With no
                        // inner messages nothing is added.
                        var details = error.InnerMessages != null && error.InnerMessages.Length > 0
                                                                    ? " Details: " + string.Join("; ", error.InnerMessages)
                                                                    : string.Empty;

                        taskLogger.LogError((error.Location?.Description ?? "[Error location is not set]") + ": " + error.Message + details);
                    }

                    // Only the message and location of each error are kept on the job. The inner
                    // messages appear in the log but not in job.Errors.
                    job.Errors = errors.Select(x => new Error(x.Message, x.Location)).ToArray();
                    break;
                //=================================================================================
                default:
                    // Any state other than Canceled, Success or Failure is reported as an error. A
                    // synthetic error is stored so the job still shows why it ended.
                    var txt = state.ToString();

                    taskLogger.LogError("Task finished with wrong state " + txt + ".");
                    _serverLog.Error($"Job finished with wrong state ({txt}): {job.LongID}.");

                    job.Errors = new [] { new Error("Task finished with wrong state " + txt + ".", Location.Of("JobTriggeringService")) };
                    break;
            }
        }
        /// <summary>
        /// Stores the latest custom status text on the running job's ComputationInfo and logs it
        /// under the Status domain. Exceptions are swallowed, so a status update can never end the
        /// run.
        /// </summary>
        private void OnRunSession_StatusTextOccured(RunContext context, RunSessionEvent.StatusTextChanged statusText)
        {
            try
            {
                var job = context.Job;
                var taskLogger = _jobLoggerService.GetTaskLogger(context.Space, job);

                // Acts only when ComputationInfo is set. A null status text becomes an empty
                // option instead of a null value.
                OptionExt.MatchSome(job.ComputationInfo, s => s.LastCustomStatus = OptionExt.SomeIfNotNull(statusText.StatusText));
                taskLogger.Log(LogLevel.NewRegular(LogDomainType.Status), statusText.StatusText);

                // Raises a change notification for StatusText, so anything bound to that property
                // reads it again.
                job.TriggerPropertyChangedEvent(nameof(job.StatusText));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Logs each warning from a finished action as a warning in the task log. The logger is
        /// fetched only when there is at least one warning.
        /// </summary>
        private void OnRunSession_ActionCompleted(RunContext context, RunSessionEvent.ActionCompleted competedAction)
        {
            try
            {
                if (competedAction.Warnings.Count > 0)
                {
                    var job = context.Job;
                    var taskLogger = _jobLoggerService.GetTaskLogger(context.Space, job);
                    foreach (var warning in competedAction.Warnings)
                    {
                        taskLogger.Log(LogLevel.Warning, (warning.Location?.Description ?? "[Warning location is not set]") + ": " + warning.Message);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Announces the run with a TaskStartedEvent and moves the job's ComputationInfo from
        /// Staring to Running. It then writes the module, project, changed parameters and start
        /// warnings to the task log.
        /// </summary>
        private void OnRunSession_Started(RunContext context, RunSessionEvent.Started started)
        {
            try
            {
                _eventBusService.EnqueueEvent(new TaskStartedEvent(context.Space,
                                                                   context.Job,
                                                                   context.JobTriggerType));

                var job = context.Job;
                var taskLogger = _jobLoggerService.GetTaskLogger(context.Space, job);

                // Does nothing if ComputationInfo was already cleared, for example by a failure in
                // Run racing with this event.
                OptionExt.MatchSome(job.ComputationInfo, s => s.ComputationState = Morph.Server.FSLogic.Models.ComputationState.Running);
                // These notifications tell listeners to read the job's derived properties again
                // now that its state is Running.
                job.TriggerPropertyChangedEvent("StatusText");
                job.TriggerPropertyChangedEvent("Status");
                job.TriggerPropertyChangedEvent("IsRunning");
                job.TriggerPropertyChangedEvent("TaskExecutionDuration");

                taskLogger.LogInfo($"Running {started.ModuleDisplayName} in project {started.FilePath}");

                foreach (var param in started.AlteredParameters)
                {
                    taskLogger.LogInfo($"Parameter {param.Name}={param.Value}");
                }

                foreach (var warning in started.Warnings)
                {
                    taskLogger.Log(LogLevel.Warning, (warning.Location?.Description ?? "[Warning location is not set]") + ": " + warning.Message);
                }

            }
            catch (Exception ex)
            {
                _serverLog.Exception(ex, "Job STARTED HANDLER failed ");
            }
        }
        #endregion





        /// <summary>
        /// Manual start. The caller's parameters override matching job parameters. Both job and
        /// parameter list must be non-null.
        /// </summary>
        public async Task StartJobManual(IServerSpace serverSpace, ServerJob job, List<JobParameter> jobParameters)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (jobParameters == null) throw new ArgumentNullException(nameof(jobParameters));
            await Run(serverSpace, job, jobParameters, JobTriggerType.Manual);
        }

        /// <summary>
        /// Scheduled start. It passes an empty list, so the job runs with its own stored parameter
        /// values.
        /// </summary>
        public async Task StartJobBySchedule(IServerSpace serverSpace, ServerJob job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            await Run(serverSpace, job, new List<JobParameter>(), JobTriggerType.Schedule);
        }

        /// <summary>
        /// Shared start path for every trigger. A disabled or already running job makes it throw to
        /// the caller. Failures after the run tag is created are caught instead: they are stored in
        /// job.Errors and logged, so the task does not fault. On success the task completes once
        /// the agent has accepted the run, not when the run ends.
        /// </summary>
        public async Task Run(IServerSpace serverSpace, ServerJob job, List<JobParameter> jobAlteredParameters, JobTriggerType jobTriggerType)
        {
            var space = serverSpace as SpaceBase<ServerJob>;
            var taskLogger = _jobLoggerService.GetTaskLogger(serverSpace, job);

            if (job.IsDisabled)
            {
                _serverLog.Warn($"Can't start task {job.LongID} because it's disabled.");
                taskLogger.LogWarn("Task failed to start because it's disabled.");
                throw new Exception("Task failed to start because it's disabled.");
            }

            // Quick check before waiting on the job, so a running job is rejected at once.
            if (job.IsRunning == false)
            {
                // WaitAsync is awaited before IsRunning is checked again. The finally pairs
                // Release with it on every path after the wait, including the throws.
                await job.WaitAsync();
                try
                {
                    // Second check after the wait. Two callers can both pass the first check, but
                    // only one finds the job still not running here.
                    if (job.IsRunning == false)
                    {
                        // Space name, job id and a new GUID are joined by '|'. Each run of the
                        // same job therefore gets its own key in _runContextByTag and its own tag
                        // on agent events.
                        var runSessionTag = space.NameNormalized + '|' + job.IdAsString + '|' + Guid.NewGuid();

                        try
                        {
                            var computationInfo = new Morph.Server.FSLogic.Models.ComputationInfo
                            {
                                ComputationState = Morph.Server.FSLogic.Models.ComputationState.Staring,
                                Tag = runSessionTag
                            };

                            // Setting ComputationInfo in the Staring state marks the job as having
                            // a run in progress before the agent is asked.
                            job.ComputationInfo = OptionExt.SomeIfNotNull(computationInfo);

                            var agent = computingAgentResolvingService.ResolveAgent(serverSpace);

                            // Clears errors left from the previous run. Failure handlers fill them
                            // again later.
                            job.Errors = new Error[]{};
                            LogTaskBeingStarted(job, jobTriggerType, taskLogger);

                            // Either returns the caching details or throws the error. The catch
                            // below then records it as the job's error.
                            var repositoryCachingDetails = spaceSharedConnectorsService.GetRepositoryCachingDetails(serverSpace)
                                                                                       .Either( r => r, e => throw e );

                            var runContext = new RunContext
                            {
                                Agent = agent,
                                Space = serverSpace,
                                Job = job,
                                JobTriggerType = jobTriggerType,
                                RepositoryToken = repositoryCachingDetails,
                                Tag = runSessionTag
                            };
                            // The context is registered before Start is called. Events the agent
                            // sends with this tag can then be matched, even if they arrive before
                            // the token below is stored.
                            _runContextByTag[runSessionTag] = runContext;

                            var runSessionOptions = new RunSessionOptions
                            {
                                DisableProgramsExecution = serverSpace.SpaceSecurity.DisableProgramsExecution,
                                TimeLimit = Map( job.TaskRunTimeLimit ),
                                DiagnosticLog = job.DiagnosticLog,
                                SpaceName = serverSpace.Name
                            };

                            var parameters = ExtractAssignedParameters(job, jobAlteredParameters);

                            var runSessionStartRequest = new RunSessionStartRequest
                            {
                                ProjectPath = job.ProjectPath,
                                Parameters = parameters,
                                Tag = runSessionTag,
                                Options = runSessionOptions,
                                RepositoryToken = repositoryCachingDetails
                            };

                            // The returned token is what CancelJob later hands to the agent.
                            var response = await agent.RunSessions.Start(runSessionStartRequest);
                            computationInfo.RunSessionToken = response.RunSessionToken;
                            runContext.RunSessionToken = response.RunSessionToken;

                            taskLogger.LogInfo($"Agent \"{agent.DisplayName}\" tasked with {job.LongID}.");
                        }
                        catch (Exception ex)
                        {
                            // Undoes the setup of this failed start: the context is removed and
                            // ComputationInfo is cleared, so the job no longer counts as started.
                            // The exception text is stored as the job's only error.
                            _runContextByTag.TryRemove(runSessionTag, out _);

                            job.ComputationInfo = null;

                            job.Errors = new Error[] { new Error(ex.ToString(), Location.Of("JobTriggering")) };

                            var errors = job.Errors;

                            taskLogger.LogError($"Task failed: {errors.Length} error(s).");
                            _serverLog.Error($"Task {job.LongID} failed with {errors.Length} error(s).");

                            foreach (var error in errors)
                            {
                                var details = error.InnerMessages != null && error.InnerMessages.Length > 0
                                    ? " Details: " + string.Join("; ", error.InnerMessages)
                                    : string.Empty;

                                taskLogger.LogError((error.Location?.Description ?? "[Error location is not set]") + ": " + error.Message + details);
                            }
                        }
                    }
                    else
                    {
                        _serverLog.Warn($"Can't start task {job.LongID} because it's already running.");
                        throw new Exception($"Can't start task {job.LongID} because it's already running.");
                    }
                }
                finally
                {
                    job.Release();
                }
            }
            else
            {
                _serverLog.Warn($"Can't start task {job.LongID} because it's already running.");
                throw new Exception($"Can't start task {job.LongID} because it's already running.");
            }
        }

        /// <summary>
        /// Builds the run's parameters from the job's own list. A supplied value replaces a job
        /// value whose name matches, ignoring case. For example, job {Path=a, Mode=x} with altered
        /// {mode=y, Extra=z} gives Path=a, Mode=y. Names the job does not define are dropped.
        /// Duplicate names in job.Parameters, ignoring case, make Add throw.
        /// </summary>
        private static AssignedParameter[] ExtractAssignedParameters(ServerJob job, List<JobParameter> jobAlteredParameters)
        {
            var alteredParamsDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var param in job.Parameters)
            {
                alteredParamsDictionary.Add(param.Name, param.Value);
            }

            if (jobAlteredParameters.Count > 0)
            {
                foreach (var alteredParam in jobAlteredParameters)
                {
                    if (alteredParamsDictionary.ContainsKey(alteredParam.Name))
                        alteredParamsDictionary[alteredParam.Name] = alteredParam.Value;
                }
            }

            return alteredParamsDictionary.Select(e => new AssignedParameter(e.Key, e.Value)).ToArray();
        }

        /// <summary>
        /// Converts the job's time limit setting into the run-session limit: no limit, cancel after
        /// a span, or fail after a span. Any other subtype throws NotSupportedException.
        /// </summary>
        private RunSessionTimeLimit Map(TaskRunTimeLimitBase taskRunTimeLimit)
        {
            if (taskRunTimeLimit == null) throw new ArgumentNullException(nameof(taskRunTimeLimit));

            switch (taskRunTimeLimit)
            {
                case TaskRunTimeNoLimit _:       return RunSessionTimeLimit.NoLimit;
                case TaskRunTimeCancelAfter c:   return RunSessionTimeLimit.NewCancelAfter(c.TaskTimeSpan.ToTimespan());
                case TaskRunTimeFailAfter f:     return RunSessionTimeLimit.NewFailAfter(f.TaskTimeSpan.ToTimespan());
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Logs the start and its trigger. An unrecognised trigger type throws
        /// NotImplementedException. Run calls this inside its try, so that exception becomes a job
        /// error.
        /// </summary>
        private void LogTaskBeingStarted(ServerJob job, JobTriggerType jobTriggerType, ILogger taskLogger)
        {
            _serverLog.Info($"Started task {job.LongID}.");
            taskLogger.LogInfo($"Starting task {job.LongID}.");

            switch (jobTriggerType)
            {
                // Guards on the trigger's Is properties are used because the cases match flags on
                // the value, not its type.
                case var _ when jobTriggerType.IsSchedule:
                    taskLogger.LogInfo($"Task started on schedule: {job.Schedule.Description}");
                    break;
                case var _ when jobTriggerType.IsManual:
                    taskLogger.LogInfo("Task started manually.");
                    break;
                case var _ when jobTriggerType.IsByGetRequest:
                    taskLogger.LogInfo("Reload triggered by GET request.");
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// GET-request start. The token signature must pass IsJobTriggeringTokenSignatureValid
        /// before Run is called.
        /// </summary>
        public async Task StartJobByGetRequest(IServerSpace serverSpace, ServerJob job, List<JobParameter> jobParameters, string tokenSignature)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (jobParameters == null) throw new ArgumentNullException(nameof(jobParameters));
            if (!IsJobTriggeringTokenSignatureValid(serverSpace, job, tokenSignature))
                throw new Exception("Invalid token signature");

            await Run(serverSpace, job, jobParameters, JobTriggerType.ByGetRequest);
        }

        /// <summary>
        /// Produces the signature a GET request must present for this job. It returns null when the
        /// space uses anonymous authentication. Otherwise the password hash of the first Admin
        /// basic authentication is included, or no hash if there is none.
        /// </summary>
        public string GenerateJobTriggerTokenSignatute(IServerSpace serverSpace, ServerJob job)
        {
            if (serverSpace == null) throw new ArgumentNullException(nameof(serverSpace));
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (serverSpace.SpaceSecurity.SpaceAuthentication is AnonymousSpaceAuthentication)
                return null;

            var passwordhash = string.Empty;
            var authentication = serverSpace.SpaceSecurity.ConfiguredSpaceAuthentications.FirstOrDefault(x =>
                    x.AccessRestriction == SpaceAccessRestriction.Admin) as BasicSpaceAuthentication;

            if (authentication is object)
                passwordhash = authentication.PasswordHash;
            return ComputeAccessToken(job, serverSpace.NameNormalized, passwordhash);
        }

        /// <summary>
        /// Joins job id, normalized space name and password hash with '_', computes an HMAC over
        /// that key with the cryptor, and encodes it as URL-safe Base64. Changing any of the three
        /// parts changes the token.
        /// </summary>
        private string ComputeAccessToken(ServerJob job, string spaceNameNormalized, string passwordHash)
        {
            var key = job.IdAsString + '_'
                      + spaceNameNormalized + '_'
                      + passwordHash;
            var hmac = _cryptor.CalculateHmac(key);
            return ConvertHelper.ToBase64StringUrlSafe(hmac);
        }

        /// <summary>
        /// Checks a GET-trigger signature. It is false if the job has GET triggering turned off and
        /// true for an anonymous space whatever the token is.
        /// </summary>
        public bool IsJobTriggeringTokenSignatureValid(IServerSpace serverSpace, ServerJob job, string tokenSignature)
        {
            if (serverSpace == null) throw new ArgumentNullException(nameof(serverSpace));
            if (job == null) throw new ArgumentNullException(nameof(job));

            if (job.IsGetTriggerEnabled == false)
                return false;
            if (serverSpace.SpaceSecurity.SpaceAuthentication is AnonymousSpaceAuthentication)
                return true;

            var passwordhash = string.Empty;
            var authentication = serverSpace.SpaceSecurity.ConfiguredSpaceAuthentications.FirstOrDefault(x =>
                    x.AccessRestriction == SpaceAccessRestriction.Admin) as BasicSpaceAuthentication;

            if (authentication is object)
                passwordhash = authentication.PasswordHash;
            // Two tokens are accepted: one built without a password hash and one with the current
            // Admin hash. Either form matches. A token made without a hash still works after an
            // Admin password is configured.
            var tokens = new[]
            {
                ComputeAccessToken(job, serverSpace.NameNormalized, string.Empty),
                ComputeAccessToken(job, serverSpace.NameNormalized, passwordhash)
            };
            return tokens.Contains(tokenSignature);
        }

        /// <summary>
        /// Cancels a running job through its agent. Nothing happens if the job is not running, has
        /// no run tag, or its context was already removed.
        /// </summary>
        public async Task CancelJob(IServerSpace serverSpace, ServerJob job)
        {
            if (job.IsRunning)
            {
                var tag = job.RunSessionTag;
                if (OptionExt.IsSome(tag) && _runContextByTag.TryGetValue(tag.Value, out var context))
                {
                    _serverLog.Info("cancellation for  " + job.LongID);
                    // The agent is asked to cancel first, then the job's own Cancel runs and
                    // Status listeners are notified. The session's final Stopped event later does
                    // the cleanup through OnRunSession_Stopped.
                    await context.Agent.RunSessions.Cancel(context.RunSessionToken);
                    job.Cancel();
                    job.TriggerPropertyChangedEvent("Status");
                }
            }
        }

        /// <summary>
        /// Receives agent events registered in the constructor. Run-session events are sent to the
        /// handler for their kind, but only when their tag matches a run this service started.
        /// Events without a tag or with an unknown tag are ignored.
        /// </summary>
        public async Task ReportAsync(AgentEvent evt)
        {
            switch (evt)
            {
                //----------------------------------------------------------
                case AgentRunSessionReportEvent runSession:
                {
                    if (runSession.RunSessionEvent.Tag == null) return;

                    if (_runContextByTag.TryGetValue(runSession.RunSessionEvent.Tag, out var context))
                    {
                        switch (runSession.RunSessionEvent)
                        {
                            case RunSessionEvent.Started started:
                                OnRunSession_Started(context, started);
                                break;
                            case RunSessionEvent.ActionCompleted completed:
                                OnRunSession_ActionCompleted(context, completed);
                                break;
                            case RunSessionEvent.StatusTextChanged statusText:
                                OnRunSession_StatusTextOccured(context, statusText);
                                break;
                            case RunSessionEvent.Stopped stopped:
                                await OnRunSession_Stopped(context, stopped);
                                break;
                            // A failed start is handled apart from Stopped, because the run never
                            // began and only cleanup and failure reporting apply.
                            case RunSessionEvent.StartFailed startFailed:
                                OnRunSession_StartFailed(context, startFailed);
                                break;
                        }
                    }

                    break;
                }
                //----------------------------------------------------------
                case AgentStoppedEvent agentStoppedEvent:
                {
                    // A ConcurrentDictionary can be enumerated while OnRunSession_Stopped removes
                    // entries from it. No exception is raised, and removed entries are not
                    // revisited.
                    foreach (var kvp in _runContextByTag)
                    {
                        if (kvp.Value.Agent.AgentInstanceId == agentStoppedEvent.AgentInstanceId)
                        {
                            await OnRunSession_Stopped(kvp.Value,
                                                       new RunSessionEvent.Stopped(kvp.Value.RunSessionToken, 
                                                              kvp.Value.Tag, 
                                                              new RunSessionStateModel.Failure(
                                                                                     new[] { new MorphError(new Error(agentStoppedEvent.Exception, (Location)null)) }
                                                                                    )
                                                                   )
                                                   );
                        }
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// Cleans up after the agent reports that a run could not start. It clears ComputationInfo
        /// and logs the reason. For a Failure it copies the errors to the job and publishes
        /// TaskFailedEvent. Any reason other than Cancelled or Failure only removes the context.
        /// </summary>
        private void OnRunSession_StartFailed(RunContext context, RunSessionEvent.StartFailed startFailed)
        {
            try
            {
                var job = context.Job;

                try
                {
                    var taskLogger = _jobLoggerService.GetTaskLogger(context.Space, job);
                    // ComputationInfo is cleared before the reason is examined, so even an
                    // unexpected reason leaves the job not running.
                    job.ComputationInfo = null;
                    switch (startFailed.Reason)
                    {
                        case StartFailedReason.Cancelled _:
                            taskLogger.LogInfo("Task stopped due to cancellation.");
                            _serverLog.Info($"Job stopped due to cancellation: {job.LongID}.");
                            break;
                        //-------------------------------------------------------------------------
                        case StartFailedReason.Failure f:
                        {
                            var errors = f.Errors;

                            taskLogger.LogError($"Task failed: {errors.Length} error(s).");
                            _serverLog.Error($"Task {job.LongID} failed with {errors.Length} error(s).");

                            foreach (var error in errors)
                            {
                                var details = error.InnerMessages != null && error.InnerMessages.Length > 0
                                    ? " Details: " + string.Join("; ", error.InnerMessages)
                                    : string.Empty;

                                taskLogger.LogError((error.Location?.Description ?? "[Error location is not set]") + ": " + error.Message + details);
                            }

                            job.Errors = errors.Select(x => new Error(x.Message, x.Location)).ToArray();
                            break;
                        }
                        //-------------------------------------------------------------------------
                        default:
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // The finally removes the context whatever happens in logging. A later event
                    // with the same tag is then ignored.
                    _runContextByTag.TryRemove(context.Tag, out _);

                    if (startFailed.Reason is StartFailedReason.Failure f1)
                    {
                        _eventBusService.EnqueueEvent(new TaskFailedEvent(context.Space,
                            context.Job,
                            context.JobTriggerType,
                            f1.Errors));
                    }
                }
            }
            catch (Exception ex)
            {
                _serverLog.Exception(ex, "Job StartFailed HANDLER failed ");
            }

        }
    }
}
