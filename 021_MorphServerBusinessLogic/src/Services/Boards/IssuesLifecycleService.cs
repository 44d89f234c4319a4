/*
 * Runs a background loop that periodically executes issue state transitions for spaces whose data
 * catalog is active. Spaces are added or removed through NotifyCatalogStateChanged, which also
 * wakes the loop through the async monitor. The loop wakes at times aligned to DelayBetweenChecks
 * and passes that time to each space's service as the limit. StartAsync launches the loop once;
 * ShutdownAsync cancels it and disposes the monitor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.Boards;

public class IssuesLifecycleService : IIssuesLifecycleService
{
    private readonly ISpaceIssuesService _spaceIssuesService;

    private readonly ISpacesManager _spacesManager;


    /// <summary>
    /// Must be positive, because MainLoop uses its ticks as a modulus. A change takes effect at the
    /// next computed wake time.
    /// </summary>
    public TimeSpan DelayBetweenChecks { get; set; } = TimeSpan.FromMinutes(15);

    public CancellationTokenSource StoppingTokenSource { get; set; } = new CancellationTokenSource();

    private readonly AsyncMonitor _monitor = new AsyncMonitor();

    /// <summary>
    /// Maps a space name to the issues service that handles it; every entry gets the same injected
    /// service.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, ISpaceIssuesService>
        _trackedSpaces = new System.Collections.Concurrent.ConcurrentDictionary<string, ISpaceIssuesService>();

    private bool _started;

    public IssuesLifecycleService(ISpaceIssuesService spaceIssuesService, ISpacesManager spacesManager)
    {
        _spaceIssuesService = spaceIssuesService;
        _spacesManager = spacesManager;
    }

    public Task StartAsync()
    {
        if (_started)
        {
            Loggers.WebConsole.Warning("IssuesLifecycleService started already, ignoring");
            return Task.CompletedTask;
        }
        _started = true;
            
        // Fire-and-forget: the loop runs on the thread pool and StartAsync returns at once. The
        // token keeps the task from starting if cancellation comes first.
        var _ = Task.Run(MainLoop, StoppingTokenSource.Token);

        return Task.CompletedTask;
    }

    private async Task MainLoop()
    {
        // Starts at the current time so the first pass runs without waiting.
        DateTime next = DateTime.UtcNow;

        while (!StoppingTokenSource.Token.IsCancellationRequested)
        {
            TimeSpan delay = next - DateTime.UtcNow;
            try
            {
                if (delay > TimeSpan.Zero)
                {
                    // The wait ends early when NotifyCatalogStateChanged pulses the monitor, so a
                    // newly tracked space is processed before the next boundary.
                    await _monitor.WaitAsync(delay, StoppingTokenSource.Token);
                }

                await ProcessSpaceLifecycleEvents(next);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during either the wait or the processing ends the loop quietly.
                return;
            }
            catch (Exception e) when (!StoppingTokenSource.Token.IsCancellationRequested)
            {
                // Other failures are logged and the loop goes on. Once stopping has been
                // requested, the exception is not caught here and ends the task.
                Loggers.WebConsole.Warning(e, "IssuesLifecycleService failed");
            }

            var now = DateTime.UtcNow;
            // Rounds up to the next multiple of DelayBetweenChecks on the absolute tick scale. For
            // example, with 15 minutes and the time at 10:07, the remainder is 7 minutes, so next
            // is 10:15. Exactly on a boundary, the outer modulus gives zero and next equals now.
            next = now.AddTicks((DelayBetweenChecks.Ticks - now.Ticks % DelayBetweenChecks.Ticks) % DelayBetweenChecks.Ticks);
        }
    }

    private async Task ProcessSpaceLifecycleEvents(DateTime till)
    {
        foreach ((string spaceName, ISpaceIssuesService service) in _trackedSpaces)
        {
            // Spaces missing from the manager, or with the data catalog disabled, are skipped but
            // stay tracked.
            var space = _spacesManager.GetSpace(spaceName);
            if (space != null && space.SpaceFeatures.DataCatalog.IsEnabled)
                await service.ExecuteStateTransitions(space, till, StoppingTokenSource.Token);
        }
    }

    public Task ShutdownAsync()
    {
        StoppingTokenSource.Cancel();
        _monitor.Dispose();

        return Task.CompletedTask;
    }

    public void NotifyCatalogStateChanged(string spaceName, bool isCatalogActive)
    {
        if (!isCatalogActive)
        {
            _trackedSpaces.TryRemove(spaceName, out _);
            return;
        }
        // Adding a space that is already tracked leaves the entry as it is, but the monitor is
        // still pulsed.
        _trackedSpaces.TryAdd(spaceName, _spaceIssuesService);
        _monitor.PulseAll();
    }
}
