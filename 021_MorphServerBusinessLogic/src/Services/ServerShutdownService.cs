/*
 * Stops the server's background services in a fixed order under a 30-second time budget, then
 * flushes the logs. StopServer runs StopServerAsync on the thread pool and waits for either that
 * task or a delay of the same length to finish. Each service is stopped through Stage or
 * StageAsync, which log and swallow that service's errors so the later services still get stopped.
 * A single cancellation token, created in StopServer, is shared by every stage. Init only replaces
 * the start and end log texts, and it must run before StopServer to take effect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class ServerShutdownService : IServerShutdownService
    {
        private readonly IServerLogger _serverLogger;
        private readonly IWindowsEventLogger _windowsEventLogger;
        private readonly SchedulerManager _schedulerManager;
        private readonly IGlobalServerStatusService _globalServerStatusService;
        private readonly ITordaNixServiceRecoveryReporter _tordaNixServiceRecoveryReporter;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly IGatewaySignalListener _gatewaySignalListener;
        private readonly IIssuesLifecycleService _issuesLifecycleService;
        private readonly IUploadOrchestrator _uploadOrchestrator;
        private readonly IApiServerCredentialsService _apiServerCredentialsService;
        private readonly IApiServerModuleRequestMetricsManager _apiServerModuleRequestMetricsManager;

        /// <summary>
        /// The budget covers all stages. The fixed 7-second event-bus wait leaves about 23 seconds
        /// for the other stages.
        /// </summary>
        private readonly TimeSpan _maxShutdownDuration = TimeSpan.FromSeconds(30);

        /// <summary>
        /// These defaults are used if Init is never called.
        /// </summary>
        private string _serverStoppingText = "Server stopping...";
        private string _serverStoppedText = "Server stopped.";

        public ServerShutdownService(
            IServerLogger serverLogger,
            IWindowsEventLogger windowsEventLogger,
            SchedulerManager schedulerManager,
            IGlobalServerStatusService globalServerStatusService,
            ITordaNixServiceRecoveryReporter tordaNixServiceRecoveryReporter,
            IRunAsAccountsManager runAsAccountsManager,
            IGatewaySignalListener gatewaySignalListener,
            IIssuesLifecycleService issuesLifecycleService,
            IUploadOrchestrator uploadOrchestrator,
            IApiServerCredentialsService apiServerCredentialsService,
            IApiServerModuleRequestMetricsManager apiServerModuleRequestMetricsManager)
        {
            _serverLogger = serverLogger;
            _windowsEventLogger = windowsEventLogger;
            _schedulerManager = schedulerManager;
            _globalServerStatusService = globalServerStatusService;
            _tordaNixServiceRecoveryReporter = tordaNixServiceRecoveryReporter;
            _runAsAccountsManager = runAsAccountsManager;
            _gatewaySignalListener = gatewaySignalListener;
            _issuesLifecycleService = issuesLifecycleService;
            _uploadOrchestrator = uploadOrchestrator;
            _apiServerCredentialsService = apiServerCredentialsService;
            _apiServerModuleRequestMetricsManager = apiServerModuleRequestMetricsManager;
        }

        public void Init()
        {
            _serverStoppingText = "TordaNix Hub version 6.1.0.3 (4d4eab, 'Release') stopping...";
            _serverStoppedText = "TordaNix Hub version 6.1.0.3 (4d4eab, 'Release') stopped";
        }

        /// <summary>
        /// Cancellation is checked before the action runs and outside the try. A timeout therefore
        /// leaves Stage as OperationCanceledException and skips every later stage. Any exception
        /// thrown by the action itself is only logged.
        /// </summary>
        private void Stage(string serviceName, Action a, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                _serverLogger.LogDebug($"Shutting down '{serviceName}'...");
                a();
                _serverLogger.LogDebug($"Shutdown of '{serviceName}' completed. ");
            }
            catch (Exception exc)
            {
                _serverLogger.LogException(exc, $"Error occurred during shutdown of {serviceName}.");
            }
        }

        /// <summary>
        /// Behaves like Stage, with one difference: an OperationCanceledException thrown inside the
        /// awaited action is caught by the general catch and logged as an error. The next stage's
        /// token check then ends the sequence.
        /// </summary>
        private async Task StageAsync(string serviceName, Func<Task> a, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                _serverLogger.LogDebug($"Shutting down '{serviceName}'...");
                await a();
                _serverLogger.LogDebug($"Shutdown of '{serviceName}' completed. ");
            }
            catch (Exception exc)
            {
                _serverLogger.LogException(exc, $"Error occurred during shutdown of {serviceName}.");
            }
        }

        public void StopServer()
        {
            // The token source's timer starts here, so time spent before Task.Run also counts
            // against the budget.
            var cts = new CancellationTokenSource(_maxShutdownDuration);
            try
            {
                var ct = cts.Token;
                // Task.Run lets the synchronous caller block below without waiting directly on the
                // async chain.
                var shutdownTask = Task.Run(async () => await StopServerAsync(ct));
                // At the deadline, both the token source and this delay fire. The delay may
                // therefore end cancelled rather than completed, but WhenAny still returns it as
                // the winner.
                var delayTask = Task.Delay(_maxShutdownDuration, ct);

                // WhenAny does not throw if the winning task faulted or was cancelled. It only
                // reports which task finished first.
                var winner = Task.WhenAny(new Task[] { shutdownTask, delayTask }).GetAwaiter().GetResult();
                // On timeout, StopServer returns while the shutdown task may still be running in
                // the background.
                if (winner == delayTask)
                {
                    _serverLogger.LogWarn("Server shutdown timeout reached.");
                }
            }
            catch (Exception exc)
            {
                _serverLogger.LogException(exc, "An error occurred during server shutdown.");
            }
            finally
            {
                // When shutdown wins the race, cancelling here ends the pending delay. If the
                // token source has already timed out, this call does nothing more.
                cts.Cancel();
                cts.Dispose();
                // Blocks until queued log entries are processed, so the final shutdown messages
                // are written before the caller continues.
                _serverLogger.LogManager.WaitAllProcessed();
            }
        }

        private async Task StopServerAsync(CancellationToken ct)
        {
            IServerLogger logger = _serverLogger;
            try
            {
                logger.LogInfo(_serverStoppingText);

                // The global status service is told first, before any other service is stopped.
                Stage("GlobalServerStatusService", () => _globalServerStatusService.BeginShutdown(), ct);
                Stage("ServiceRecoveryReporter", () => _tordaNixServiceRecoveryReporter.ServiceStopped("6.1.0.3"), ct);
                // The stopping text is also written to the Windows event log. This call is outside
                // any stage, so an exception here jumps straight to the general catch and skips
                // all remaining stages.
                _windowsEventLogger.Write(LogLevel.NewRegular(LogDomainType.Info), _serverStoppingText);

                await StageAsync("GatewaySignalListener", async () => await _gatewaySignalListener.ShutdownAsync(), ct);
                await StageAsync("IssuesLifecycleService", async () => await _issuesLifecycleService.ShutdownAsync(), ct);
                await StageAsync("UploadOrchestrator", async () => await _uploadOrchestrator.ShutdownAsync(ct), ct);
                // The scheduler is stopped only if it was initialized. Otherwise the stage does
                // nothing and still logs completion.
                Stage("SchedulerManager", () => { if (_schedulerManager.IsInitialized) { _schedulerManager.Stop(); } }, ct);
                await StageAsync("ApiServerCredentialsService", async () => await _apiServerCredentialsService.ServiceShutdownAsync(ct), ct);
                Stage("ApiServerModuleRequestMetricsManager", () => _apiServerModuleRequestMetricsManager.Shutdown(), ct);
                await StageAsync("RunAsAccountsManager", async () => await _runAsAccountsManager.StopAll().ConfigureAwait(false), ct);

                // The drain step is a fixed wait, not a check that the event-bus handlers have
                // finished. Cancelling the token ends the wait early.
                await StageAsync("EventBusDrain", async () =>
                {
                    _serverLogger.LogDebug("Waiting for event bus handlers to drain...");
                    await Task.Delay(TimeSpan.FromSeconds(7.0), ct);
                }, ct);

                // The script path is relative, so it is resolved against the process's current
                // directory.
                Stage("onstop", () => { ProcessHelper.ExecuteStartupCmdFile(_windowsEventLogger, logger, @".\systemscripts\onstop.cmd"); }, ct);
                logger.LogInfo(_serverStoppedText);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // This branch applies only when the shared token was cancelled. Other
                // OperationCanceledExceptions fall through to the general catch below.
                logger.LogWarn("Remaining shutdown operations cancelled due to timeout.");
            }
            catch (Exception exc)
            {
                logger.LogException(exc, "App stopping error.");
            }
            finally
            {
                // Runs on every exit path, including timeout, so the loggers are closed even when
                // stages were skipped.
                Loggers.CloseAndFlush();
                logger.LogManager.WaitAllProcessed();
            }
        }
    }
}
