/*
 * Holds the agent's lifecycle state and drives every way the agent shuts down.
 * ReadyToInitialization leaves Starting, starts a watcher on a named system mutex, and runs the
 * bootstrap exchange followed by a retrying ready report to the dispatcher; Run then moves the
 * agent to Running. CompletedAndShutdown switches to WaitingToComplection, and the queue-empty
 * events from the run-session provider and the memory-mapped file manager complete the shutdown
 * once both queues are empty. All transitions hold _lock, and each shutdown path ends the process.
 */
using Microsoft.Extensions.Options;
using Morph;
using Morph.Agent.Authentication;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

internal class AgentInternalStateManagementService : IAgentInternalStateManagementService
{
  private readonly AgentStartupParameters                _agentStartupParameters;
  private readonly IAgentStateReportingService           _agentStateReportringService;
  private readonly IRunSessionsAgentProvider             _runSessionsAgentProvider;
  private readonly IMemoryMappedFilesManager             _memoryMappedFilesManager;
  private readonly IAgentBootstrapService                _bootstrapService;
  /// <summary>
  /// It is volatile so reads see the latest state; every transition writes it while holding _lock.
  /// </summary>
  private          volatile AgentInternalState           _agentInternalState = new AgentInternalState.Starting();
  /// <summary>
  /// It is cancelled only when the mutex watcher fails, which ends the bootstrap and ready-report
  /// task.
  /// </summary>
  private readonly CancellationTokenSource               _cancellationTokenSource = new();
  /// <summary>
  /// Monitor locks are reentrant, so SetAgentInternalState can lock again while a caller already
  /// holds this lock.
  /// </summary>
  private          object                                _lock = new ();



  public AgentInternalStateManagementService(IOptions<AgentStartupParameters> options, 
                                             IAgentStateReportingService     agentStateReporterService,
                                             IRunSessionsAgentProvider       runSessionsAgentProvider,
                                             IMemoryMappedFilesManager       memoryMappedFilesManager,
                                             IAgentBootstrapService          bootstrapService)
  {
    _agentStartupParameters      = options.Value;
    _agentStateReportringService = agentStateReporterService;
    _runSessionsAgentProvider    = runSessionsAgentProvider;
    _memoryMappedFilesManager    = memoryMappedFilesManager;
    _bootstrapService            = bootstrapService;

    // These handlers may run on other threads, which is why each one takes _lock before checking
    // the state.
    _runSessionsAgentProvider.RunSessionsQueueEmpty += _runSessionsAgentProvider_RunSessionsQueueEmpty;
    _memoryMappedFilesManager.FilesQueueEmpty += _memoryMappedFilesManager_FilesQueueEmpty;
  }


  private bool CanSafelyShutdown()
  {
    // Shutdown waits for both queues; for example, an empty run-session queue with files still
    // open keeps the agent alive until the files queue empties too.
    return _runSessionsAgentProvider.IsRunSessionsQueueEmpty && _memoryMappedFilesManager.IsQueueEmpty;
  }


  private void _memoryMappedFilesManager_FilesQueueEmpty(object sender, EventArgs e)
  {
    // This takes _lock, so the check and the shutdown do not race with other
    // transitions. _ShutdownImpl tolerates a repeat call by returning early once ShuttingDown is
    // set.
    lock (_lock)
      if (_agentInternalState is AgentInternalState.WaitingToComplection &&
          CanSafelyShutdown())
        _ShutdownImpl("WaitingToComplection and memory mapped files queue is empty");
  }


  private void _runSessionsAgentProvider_RunSessionsQueueEmpty(object sender, EventArgs e)
  {
    // This mirrors the files handler, so whichever queue empties last triggers the shutdown.
    lock (_lock)
      if (_agentInternalState is AgentInternalState.WaitingToComplection &&
          CanSafelyShutdown())
        _ShutdownImpl("WaitingToComplection and runsession queue is empty");
  }


  /// <inheritdoc />
  public void ReadyToInitialization()
  {
    lock (_lock)
    {
      // The transition happens only from Starting, so repeated calls do nothing.
      if (_agentInternalState is AgentInternalState.Starting)
      {
        SetAgentInternalState(new AgentInternalState.ReadyToInitialize());
        // MutexListening blocks indefinitely in WaitOne, so this task holds a thread-pool thread
        // for the life of the process.
        Task.Factory.StartNew(MutexListening);
        // StartNew with an async lambda returns a nested task that nobody awaits, so failures
        // surface only through the logging in the catch blocks below.
        Task.Factory.StartNew(async () =>
        {
          try
          {
            var bootstrapped = await _bootstrapService.ExchangeBootstrapAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
            // A failed bootstrap is not retried; the throw lands in the outer catch and is only
            // logged.
            if (!bootstrapped)
              throw new Exception("Boostrap exchange failed");

            // The ready report is retried every second until it succeeds or cancellation is
            // requested; for example, a dispatcher that is unreachable for about three seconds
            // produces about three warnings before the report succeeds.
            do
            {
              try
              {
                await _agentStateReportringService.ReportReadyToInitialize().ConfigureAwait(false);
                return;
              }
              catch (OperationCanceledException)
              {
                // Cancellation propagates to the outer catch, which ends the task quietly.
                throw;
              }
              catch (Exception ex)
              {
                Loggers.Agent.Warning(ex, "ReadyToInitialization failed, retrying...");
                await Task.Delay(1000, _cancellationTokenSource.Token).ConfigureAwait(false);
              }
            } while (!_cancellationTokenSource.IsCancellationRequested);
          }
          catch (OperationCanceledException)
          {
          }
          catch (Exception ex)
          {
            Loggers.Agent.Error(ex, "ReadyToInitialization loop failed unexpectedly");
          }
        });
      }
    }
  }


  private void MutexListening()
  {
    try
    {
      // OpenExisting throws if no mutex with this name exists, and the outer catch turns that into
      // an immediate shutdown.
      var webConsoleMutex = Mutex.OpenExisting("Global\\799F3CAE");

      // Blokujeme se, dokud mutex nespadne
      // Pokud je "abandoned", WaitOne vyhodí AbandonedMutexException, ale mutex je stejně získán
      bool lockTaken = false;
      try
      {
        lockTaken = webConsoleMutex.WaitOne(Timeout.Infinite);
      }
      catch (AbandonedMutexException)
      {
        // Máme mutex i v případě AbandonedMutexException
        lockTaken = true;
      }

      if (lockTaken)
      {
        // Acquiring the mutex is only a signal that the holder has gone, so it is released at once
        // before shutting down.
        webConsoleMutex.ReleaseMutex();
        ShutdownNow("WebConsoleMutex disappeared");
      }
    }
    catch (Exception ex)
    {
      // Cancelling first stops the bootstrap and retry task before the shutdown begins.
      _cancellationTokenSource.Cancel();
      ShutdownNow($"WebConsoleMutex open failed: {ex.Message}");
    }
  }


  public void ShutdownNow(string reason)
  {
    lock (_lock)
      _ShutdownImpl(reason);
  }


  private void _ShutdownImpl(string reason)
  {
    // The log entry is written even for repeated calls that return early below.
    Loggers.Agent.Debug("shutdown... due to {reason}", reason);
    if (_agentInternalState is AgentInternalState.ShuttingDown)
      return;

    try
    {
      // The state is set first, so concurrent events or calls see ShuttingDown and make no further
      // changes.
      SetAgentInternalState(new AgentInternalState.ShuttingDown(reason));
      _runSessionsAgentProvider.CancelAllSession();
      _memoryMappedFilesManager.CloseAll();
    }
    finally
    {
      // Because this is in a finally block, the process exit is scheduled even if cancelling
      // sessions or closing files throws. The report gets up to five seconds before
      // Environment.Exit(0), and the exit code is 0 in every case.
      Task.Factory.StartNew(async () =>
      {
        try
        {
          await _agentStateReportringService.ReportShuttingDown().ConfigureAwait(false);
          await Task.Delay(5000).ConfigureAwait(false);
        }
        finally
        {
          Environment.Exit(0);
        }
      });
    }
  }


  /// <inheritdoc />
  public void CompletedAndShutdown()
  {
    lock (_lock)
    {
      // Repeated requests, or a request made after shutdown has begun, are ignored.
      if (_agentInternalState is AgentInternalState.WaitingToComplection or AgentInternalState.ShuttingDown)
        return;

      SetAgentInternalState(new AgentInternalState.WaitingToComplection());
      _runSessionsAgentProvider.Complete();
      // If both queues are already empty, shutdown happens now; otherwise the queue-empty handlers
      // finish it later.
      if (CanSafelyShutdown())
        _ShutdownImpl("CompletedAndShutdown received");
    }
  }


  /// <inheritdoc />
  public void Run()
  {
    lock (_lock)
    {
      // A call from ReadyToInitialize moves the agent to Running, and a call while already Running
      // returns; any other state throws. For example, a call while still Starting fails with that
      // state's readable text.
      if (_agentInternalState is AgentInternalState.ReadyToInitialize)
      {
        SetAgentInternalState(new AgentInternalState.Running());
        Loggers.Agent.Information("The worker is now running.");
      }


      if (_agentInternalState is AgentInternalState.Running)
        return;

      throw new Exception("Unable to change state to running, due to agent is in " + _agentInternalState.AsReadableText());
    }
  }


  private void SetAgentInternalState(AgentInternalState value)
  {
    lock (_lock)
    {
      _agentInternalState = value;
    }
  }
}
