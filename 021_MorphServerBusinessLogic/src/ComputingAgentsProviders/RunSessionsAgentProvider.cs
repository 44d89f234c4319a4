/*
 * Accepts requests to start, fail and cancel run sessions, and drives each run session from
 * building through execution to cleanup. Start, fail and fail-all requests are written to an
 * unbounded channel, which one background loop drains. The loop awaits each handler before reading
 * the next command, so session building runs one at a time, while started runs continue in the
 * background. Each context stays in a dictionary keyed by ComputationId until CleanUp removes and
 * disposes it, and CleanUp raises RunSessionsQueueEmpty once none remain. Cancel requests bypass
 * the channel. Complete stops new starts, and CancelAllSession also cancels every context through
 * a shared parent token.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Server.FSLogic.Services;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionsAgentProvider : IRunSessionsAgentProvider
    {
        /// <summary>
        /// This is the parent of every context's linked token, so cancelling it in CancelAllSession
        /// cancels all live run sessions at once.
        /// </summary>
        private readonly CancellationTokenSource _allRunSessionsCancellationTokenSource = new CancellationTokenSource();
        private readonly RunSessionManagerAdapter _runSessionManager;
        private readonly IProgress<RunSessionEvent> _runsessionProgressReporter;
        /// <summary>
        /// Live contexts keyed by ComputationId, from StartRunSession until CleanUp. Contexts still
        /// waiting in the channel are included.
        /// </summary>
        private readonly ConcurrentDictionary<string, RunSessionContext> _runsessions = new ConcurrentDictionary<string, RunSessionContext>();
        private readonly IAgentRunSessionFactory _agentRunSessionFactory;
        /// <summary>
        /// Holds cancel requests whose ComputationId had no context yet. Each entry expires after
        /// its TTL, so a request that never meets its session does not linger.
        /// </summary>
        private readonly ITTLConcurrentDictionary<string, bool> _queuedCancellationRequests;
        private readonly IAgentRunSessionResultProcessor _agentRunSessionResultProcessor;
        /// <summary>
        /// Marked volatile so that a Complete call on one thread is seen by StartRunSession on
        /// other threads.
        /// </summary>
        private volatile bool _allowNewRunSessions = true;
        /// <summary>
        /// Commands passed through the channel to the background loop. HandleProviderQueuedCommand
        /// dispatches on their concrete type.
        /// </summary>
        internal abstract class ProviderQueuedCommand
        {
            protected ProviderQueuedCommand() { }

            internal sealed class StartRunSession : ProviderQueuedCommand
            {
                public RunSessionContext RunSessionContext { get; }

                public StartRunSession(RunSessionContext runSessionContext)
                {
                    RunSessionContext = runSessionContext ?? throw new ArgumentNullException(nameof(runSessionContext));
                }
            }

            internal sealed class FailRunSession : ProviderQueuedCommand
            {
                public string ComputationId { get; }
                public string Reason { get; }

                public FailRunSession(string computationId, string reason)
                {
                    ComputationId = computationId ?? throw new ArgumentNullException(nameof(computationId));
                    Reason = reason ?? throw new ArgumentNullException(nameof(reason));
                }
            }

            internal sealed class ForceAllToFail : ProviderQueuedCommand
            {
                public string Reason { get; }

                public ForceAllToFail(string reason)
                {
                    Reason = reason ?? throw new ArgumentNullException(nameof(reason));
                }
            }
        }
        ChannelWriter<ProviderQueuedCommand> writer;
        /// <summary>
        /// Unbounded, so WriteAsync never waits for room. Nothing here completes the writer, so the
        /// loop below runs for the provider's lifetime.
        /// </summary>
        private Channel<ProviderQueuedCommand> s_channel = System.Threading.Channels.Channel.CreateUnbounded<ProviderQueuedCommand>();

        public event EventHandler RunSessionsQueueEmpty;

        public RunSessionsAgentProvider(
            RunSessionManagerAdapter runSessionManager
            , IProgress<RunSessionEvent> runsessionProgressReporter
            , IAgentRunSessionResultProcessor agentRunSessionResultProcessor
            , IAgentRunSessionFactory agentRunSessionFactory)
        {
            // ReSharper disable ExceptionNotDocumented
            _runSessionManager = runSessionManager;
            _runsessionProgressReporter = runsessionProgressReporter;
            _agentRunSessionResultProcessor = agentRunSessionResultProcessor;
            _agentRunSessionFactory = agentRunSessionFactory;
            _queuedCancellationRequests = new TTLConcurrentDictionary<string, bool>();
            // ReSharper restore ExceptionNotDocumented

            writer = s_channel.Writer;

            // The outer loop waits until items are available, and the inner loop drains everything
            // that can be read now. Commands are handled in the order they were written. A handler
            // exception is logged and the next command is still read.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var reader = s_channel.Reader;

                    while (await reader.WaitToReadAsync().ConfigureAwait(false))
                        while (reader.TryRead(out var providerQueuedCommand))
                        {
                            try
                            {
                                // StartNew with an async delegate yields a Task of Task; it is
                                // unwrapped so the await lasts until the handler completes.
                                await Task.Factory
                                    .StartNew(HandleProviderQueuedCommand, providerQueuedCommand, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default)
                                    .Unwrap()
                                    .ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Loggers.Agent.Error(ex, "RunSessions AgentProvider HandleProviderQueuedCommand error");
                            }
                        }
                }
                catch (Exception ex)
                {
                    // Reached only if reading from the channel itself throws, which ends the loop.
                    Loggers.Agent.Error(ex, "RunSessions AgentProvider channel loop error");
                }
            },
            CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// Contexts are added before their start command is queued, so this is false while any
        /// session is queued or running.
        /// </summary>
        public bool IsRunSessionsQueueEmpty => _runsessions.IsEmpty;


        /// <summary>
        /// Only enqueues the command. FailAll runs when the loop reaches it, after every command
        /// written earlier.
        /// </summary>
        public async Task ForceAllToFail(string reason)
        {
            Loggers.Agent.Warning("Received RunSessionsAgentProvider.ForceAllToFail due to {reason}", reason);
            await writer.WriteAsync(new ProviderQueuedCommand.ForceAllToFail(reason)).ConfigureAwait(false);
        }

        public async Task<RunSessionStartResponse> StartRunSession(RunSessionStartRequest request)
        {
            // ReSharper disable ExceptionNotDocumented
            if (request == null) throw new ArgumentNullException(nameof(request));
            // Once Complete has run, new starts are rejected with a plain Exception before any
            // logger or context is created.
            if (!_allowNewRunSessions) throw new Exception("RunSession agent provider already in completed state");
            // ReSharper restore ExceptionNotDocumented
            
            var logger = new DiagnosticLogger(request.Options.DiagnosticLogConfiguration);
            logger.WriteString("Enter StartRunSession");
            if (request.ProjectReference is ProjectReference.LocalFile lf)
            {
                logger.WriteString($"Project path '{lf.ProjectPath}'");
            }
            logger.WriteString($"Request tag '{request.ComputationId}'");

            logger.WriteString("Creating RunSessionContext");
            // The context is registered before its start command is queued, so CancelRunSession
            // can find and cancel it while it waits in the channel.
            var runSessionContext = new RunSessionContext(_runsessionProgressReporter, logger, request, _allRunSessionsCancellationTokenSource.Token);

            
            // Should not happen
            if (!_runsessions.TryAdd(runSessionContext.Request.ComputationId, runSessionContext))
                throw new Exception("RunSession Provider found ComputationId duplicate");

            logger.WriteString("Enqueue event message EnqueuedRunSession");
            await writer.WriteAsync(new ProviderQueuedCommand.StartRunSession(runSessionContext)).ConfigureAwait(false);

            // Returns as soon as the command is queued. The response carries only the
            // ComputationId, and the outcome arrives later through the progress reporter.
            return new RunSessionStartResponse(request.ComputationId);
        }

        /// <summary>
        /// Removes and disposes the context, then raises RunSessionsQueueEmpty if no contexts
        /// remain. Errors are logged, not thrown, because this runs at the end of continuation
        /// chains and handlers.
        /// </summary>
        private void CleanUp(RunSessionContext runSessionContext)
        {
            try
            {
                runSessionContext.DiagnosticLogger.WriteString("cleanUp called");

                // TryRemove makes removal and disposal happen once, even if CleanUp runs twice for
                // the same context.
                if (_runsessions.TryRemove(runSessionContext.Request.ComputationId, out var removd))
                    removd.Dispose();

                if (_runsessions.IsEmpty)
                {
                    // The second IsEmpty check under the lock means concurrent cleanups invoke the
                    // event one at a time. Each invokes it only if the dictionary is still empty
                    // once it holds the lock.
                    lock (_runsessions)
                    {
                        if (_runsessions.IsEmpty)
                        {
                            try
                            {
                                RunSessionsQueueEmpty?.Invoke(this, EventArgs.Empty);
                            }
                            catch (Exception ex)
                            {
                                Loggers.Agent.Error(ex, "RunSessionsQueueEmpty handler failed");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loggers.Agent.Error(ex, "RunSession cleanup failed for ComputationId {computationId}", runSessionContext.Request.ComputationId);
            }
        }

        /// <summary>
        /// Takes object because it is passed to StartNew as the state argument. A command of any
        /// other type matches no case and does nothing.
        /// </summary>
        private async Task HandleProviderQueuedCommand(object providerQueuedCommand)
        {
            switch (providerQueuedCommand)
            {
                case ProviderQueuedCommand.StartRunSession start:
                    await StartRunSessionHandler(start.RunSessionContext).ConfigureAwait(false);
                    break;
                case ProviderQueuedCommand.ForceAllToFail forceAll:
                    await ForceAllToFailHandler(forceAll).ConfigureAwait(false);
                    break;
                case ProviderQueuedCommand.FailRunSession fail:
                    await ForceRunSessionFailHandler(fail).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Acts only on a context whose run session Guid is set, which happens after it has been
        /// built. An unknown ComputationId, or a context still waiting in the channel, is left
        /// alone.
        /// </summary>
        private Task ForceRunSessionFailHandler(ProviderQueuedCommand.FailRunSession failRunSession)
        {
            try
            {
                if (_runsessions.TryGetValue(failRunSession.ComputationId, out var context))
                {
                    context.TryGetRunSessionGuid().MatchSome(runSessionGuid =>
                    {
                        _runSessionManager.TryFail(runSessionGuid, failRunSession.Reason);
                    });
                }
            }
            catch (Exception ex)
            {
                Loggers.Agent.Error(ex, "ForceRunSessionFail failed for ComputationId {computationId}", failRunSession.ComputationId);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Hands the whole fail-all to the manager. It neither removes contexts from _runsessions
        /// nor cancels their tokens.
        /// </summary>
        private Task ForceAllToFailHandler(ProviderQueuedCommand.ForceAllToFail forceAllToFail)
        {
            try
            {
                Loggers.Agent.Warning("Processing RunSessionsAgentProvider.ForceAllToFail due to {reason}", forceAllToFail.Reason);
                _runSessionManager.FailAll();
                Loggers.Agent.Warning("Executed RunSessionsAgentProvider.ForceAllToFail due to {reason}", forceAllToFail.Reason);
            }
            catch (Exception ex)
            {
                Loggers.Agent.Error(ex, "ForceAllToFail failed due to {reason}", forceAllToFail.Reason);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the session, applies any pending cancel, then either runs the session or reports
        /// the start failure and cleans up. On success, cleanup happens in ExecuteRunSession's
        /// final continuation; on every failure path it happens here.
        /// </summary>
        private async Task StartRunSessionHandler(RunSessionContext runSessionContext)
        {
            try
            {
                var logger = runSessionContext.DiagnosticLogger;
                logger.WriteString("EnqueueTaskStart: AgentProvider starts enqueued task ");

                var  (result, warnings) = await _agentRunSessionFactory.BuildRunSession(runSessionContext, runSessionContext.Request, runSessionContext.CancellationToken).ConfigureAwait(false);

                logger.WriteString("EnqueueTaskStart: Check if task cancellation required");
                // A cancel request that arrived before the context was registered leaves its ID in
                // the TTL dictionary. Removing the entry here turns it into a real cancel.
                if (_queuedCancellationRequests.TryRemoveItem(runSessionContext.Request.ComputationId, out var _))
                {
                    runSessionContext.CancelRunSession();
                }
                // Throws OperationCanceledException if this context was cancelled by that entry,
                // by CancelRunSession, or through the shared token. The catch below then handles
                // it as a cancellation.
                runSessionContext.CancellationToken.ThrowIfCancellationRequested();
                logger.WriteString("EnqueueTaskStart: not required");


                result.EitherUnit(runSession =>
                {
                    {
                        // The Guid is set before the run starts, so ForceRunSessionFailHandler can
                        // find this session from now on.
                        runSessionContext.SetRunSessionGuid(runSession.ID);
                        ExecuteRunSession(runSessionContext, runSession, warnings, logger);
                    }
                },
                errors =>
                {
                    runSessionContext.RunSessionReporter.ReportStartFailedDueError(errors);
                    CleanUp(runSessionContext);
                });
            }
            catch (Exception ex)
            {
                // Counts as a cancellation only when this context's own token is set. Any other
                // exception, including a cancellation from an unrelated token, is logged and
                // reported as an error.
                if (ex is OperationCanceledException && runSessionContext.CancellationToken.IsCancellationRequested)
                {
                    runSessionContext.RunSessionReporter.ReportStartFailedDueCancellation();
                }
                else
                {
                    Loggers.Agent.Error(ex, "RunSession start failed for ComputationId {computationId}", runSessionContext.Request.ComputationId);

                    var errors = new[] {new Error(ex, Location.Of("EnqueueTaskStart"))};
                    runSessionContext.RunSessionReporter.ReportStartFailedDueError(errors);
                }
                CleanUp(runSessionContext);
            }
        }

        /// <summary>
        /// Hooks runSession.Cancel to the context token and reports Started with the mapped
        /// parameters and project details. It then starts the run without awaiting it, and chains
        /// continuations that report the final state and clean up.
        /// </summary>
        private void ExecuteRunSession(RunSessionContext context, RunSession runSession, Morph.CSContracts.Errors.Warning[] warnings, DiagnosticLogger logger)
        {
            logger.WriteString("EnqueueTaskStart: have a valid runsession");

            // Add cancellation token registration
            var reg = context.CancellationToken.Register(() => runSession.Cancel());
            // The registration is disposed with the context, so a later cancel of the shared token
            // no longer reaches this run.
            context.RegisterForDispose(reg);

            // Log parameters
            RunSessionAgentProviderLogHelper.log_parameters(logger, runSession);

            // Each altered parameter is turned into a name/value pair by Map. A parameter that
            // fails to map yields a placeholder value instead of breaking the report.
            context.RunSessionReporter.ReportStarted(new RunSessionEvent.Started(DateTime.UtcNow, context.Request.ComputationId, runSession.ID)
            {
                AlteredParameters = runSession.AlteredParameters.Select(Map).ToList(),
                FilePath = runSession.Model.Module.Project.FilePath,
                ModuleDisplayName = runSession.Model.Module.DisplayName,
                Warnings = warnings.Select(RunSessionAgentMapper.ObfuscateWarning).ToList(),
                FileLastWriteTimeUtc = ((RunSessionModel)runSession.Model).ProjectFileLastWriteTimeUtc
            });

            logger.WriteString("call RunSessionManager to run RunSession in Async mode");
            // The first continuation passes a faulted run on as is; the second handles a faulted or
            // cancelled run or result step; the third fills in a missing final state; the last
            // always cleans up.
            _runSessionManager.RunAsync(runSession).ContinueWith(t =>
            {
                // GetResult rethrows a faulted run's exception without wrapping it in
                // AggregateException. The thrown exception faults this continuation, and Unwrap
                // passes that fault on.
                return _agentRunSessionResultProcessor.RunSessionCompletionContinuationFunction(t.GetAwaiter().GetResult(), context);
            }).Unwrap()
            .ContinueWith(t =>
            {
                // A cancelled context token takes priority, so the run is reported Canceled even
                // when the task faulted.
                if (context.CancellationToken.IsCancellationRequested)
                {
                    context.RunSessionReporter.ReportFinished(new RunSessionStateModel.Canceled());
                }
                else if (t.IsCanceled)
                {
                    context.RunSessionReporter.ReportFailed(new Exception("Task was cancelled in a wrong way."));
                }
                else
                {
                    context.RunSessionReporter.ReportFailed(t.Exception ?? new Exception("Chained task failed"));

                    if (t.Exception != null)
                    {
                        context.DiagnosticLogger.WriteException("RunSession Completion failed", t.Exception);
                        Loggers.Agent.Error(t.Exception, "RunSession Completion failed");
                    }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion)
            .ContinueWith(t =>
            {
                // Runs on every outcome. If neither the result processor nor the branch above
                // reported a final state, a failure is reported before cleanup.
                if (!context.RunSessionReporter.IsFinalStateReported)
                {
                    context.RunSessionReporter.ReportFailed(new Exception("Final state was not properly reported."));
                }
            }).ContinueWith(t =>
            {
                // The last link runs whatever the earlier ones did, so the context is removed and
                // disposed once the run has ended.
                CleanUp(context);
            });
        }

        /// <summary>
        /// Queues a fail command and returns an empty RunSessionInfo at once. The fail applies only
        /// when the loop reaches it and the session has a Guid. A null reason makes the command's
        /// constructor throw ArgumentNullException.
        /// </summary>
        public async Task<RunSessionInfo> FailRunSession(string runSessionToken, string reason)
        {
            // ReSharper disable ExceptionNotDocumented
            if (runSessionToken == null) throw new ArgumentNullException(nameof(runSessionToken));
            // ReSharper restore ExceptionNotDocumented

            Loggers.Agent.Warning("Received RunSessionsAgentProvider.FailRunSession due to {reason}", reason);
            await writer.WriteAsync(new ProviderQueuedCommand.FailRunSession(runSessionToken, reason)).ConfigureAwait(false);
            return new RunSessionInfo();
        }

        /// <summary>
        /// Records the request with a five-minute expiry. If the context is registered, it cancels
        /// the context directly and drops the record. Otherwise StartRunSessionHandler picks up the
        /// record after building, and an unmatched ID expires. Returns without waiting for the
        /// session to stop.
        /// </summary>
        public Task<RunSessionInfo> CancelRunSession(string runSessionToken)
        {
            // ReSharper disable ExceptionNotDocumented
            if (runSessionToken == null) throw new ArgumentNullException(nameof(runSessionToken));
            // ReSharper restore ExceptionNotDocumented

            // Add runSessionToken to the queued cancellation requests
            _queuedCancellationRequests.AddOrUpdate(runSessionToken, true, DateTime.UtcNow.AddMinutes(5));

            if (_runsessions.TryGetValue(runSessionToken, out var context))
            {
                context.CancelRunSession();
                _queuedCancellationRequests.TryRemoveItem(runSessionToken, out var _);
            }

            return Task.FromResult(new RunSessionInfo());
        }

        /// <summary>
        /// Turns a parameter into a name/value pair for the Started event. A null parameter gives
        /// null, and no override gives an empty value. A date with a numeric override is read with
        /// FromOADate and formatted as a date. Other date overrides are kept as text if under 1000
        /// characters: a 999-character value is kept, and a 1000-character one becomes
        /// "&lt;truncated&gt;". Other kinds of parameter use the override's text.
        /// </summary>
        private AssignedParameter Map(ParameterBase p)
        {
            if (p == null)
                return null;

            try
            {
                if (p.ResultOverride.IsSome())
                {
                    if (p is DateParameter)
                    {
                        if (p.ResultOverride.Value is Morph.FSContracts.Cell.Number num)
                            return new AssignedParameter(p.ToString(), DateParameter.FormatDateValue(System.DateTime.FromOADate((double)num.Item)));

                        var sp = p.ResultOverride.Value.ToString();

                        // Truncate if larger than 1000 chars
                        return new AssignedParameter(p.ToString(), sp.Length < 1000 ? sp : "<truncated>");
                    }

                    return new AssignedParameter(p.ToString(), p.ResultOverride.Value.ToString());
                }

                return new AssignedParameter(p.ToString(), "");
            }
            catch (Exception ex)
            {
                Loggers.Agent.Error(ex, "RunSession Agent provider mapping parameter error for parameter {parameter}", p.ToString());
                // A failure while formatting is logged and yields a placeholder value.
                return new AssignedParameter(p.ToString(), "<Unable to detect>");
            }
        }

        public void CancelAllSession()
        {
            // Complete runs first, so starts arriving after this call are rejected rather than
            // joining contexts that are being cancelled.
            Complete();
            _allRunSessionsCancellationTokenSource.Cancel();
        }

        public void Complete()
        {
            // Only blocks new starts; sessions that are already registered or queued keep going.
            _allowNewRunSessions = false;
        }
    }
}
