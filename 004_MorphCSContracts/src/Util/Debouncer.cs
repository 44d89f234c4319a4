using System.Diagnostics;
using Morph.CSContracts.Logging;

namespace Morph.CSContracts.Util;

/// <summary>
/// Async-safe debouncer: coalesces calls and runs the provided async delegate at most once per delay window.
/// Supports three strategies:
///   - ConstantRate (default): Executes immediately if the delay has elapsed since the last execution; otherwise
///     schedules a single execution at the end of the window, followed by a cooldown of one delay period.
///   - LeadingEdge: Executes immediately if the delay has elapsed since the last execution, otherwise the call is dropped.
///   - TrailingEdge: Waits for delay period of inactivity, then executes once.
/// Also has CancelAsync() that atomically cancels pending work and replaces cancellation states.
/// Usage:
///     var d = new Debouncer(250);
///     d.Debounce(async ct => await LogScanningUtility.StopAsync(ct));
///     await d.CancelAsync(); // cancel pending token without waiting for execution
///   Optional per-call delay (overrides constructor default):
///     d.Debounce(_ => DoWorkAsync(), delayMilliseconds: 100, Debouncer.Strategy.TrailingEdge);
/// </summary>
public class Debouncer : IDisposable
{
    /// <summary>
    /// Debouncing strategy that determines how trigger calls are handled.
    /// </summary>
    public enum Strategy
    {
        /// <summary>
        /// At most one execution per delay window. Calls within the window schedule a single execution at its end,
        /// after which a cooldown of delay milliseconds applies before another execution can be scheduled.
        /// This is the default strategy.
        /// </summary>
        ConstantRate,

        /// <summary>
        /// Executes immediately on the first call, then ignores all subsequent calls for the delay period.
        /// Subsequent calls during the delay window are dropped, not queued.
        /// </summary>
        LeadingEdge,

        /// <summary>
        /// Waits for the delay period of inactivity before executing. Each new call resets the delay timer.
        /// Only the final call after the delay period triggers an execution.
        /// </summary>
        TrailingEdge
    }

    // Separate CTS for the ConstantRate and TrailingEdge waits, plus one passed to the executed delegates
    private CancellationTokenSource constantRateCts;
    private CancellationTokenSource trailingEdgeCts;
    // Guards reads, cancellation and replacement of trailingEdgeCts
    private readonly object trailingEdgeLock = new object();
    /// <summary>
    /// This token is passed to every executed delegate, and both CancelAsync and Dispose cancel it.
    /// </summary>
    private CancellationTokenSource pendingCts;

    private readonly int delayMsDefault;
    /// <summary>
    /// The gate guards the timestamp and both schedule flags.
    /// </summary>
    private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
    private bool disposed;

    // Stopwatch timestamp of last execution
    private long lastExecutionTimestamp;

    // Track if we're in the delay window after a scheduled ConstantRate execution
    private bool inExecutionCooldown;

    // Track if a ConstantRate execution is scheduled for the end of the window
    private bool trailingEdgeScheduled;

    public Debouncer(int delayMs = 300)
    {
        if (delayMs <= 0) throw new ArgumentOutOfRangeException(BaseArchetypes.alr(14820114), BaseArchetypes.alr(14820125));
        delayMsDefault = delayMs;
        constantRateCts = new CancellationTokenSource();
        trailingEdgeCts = new CancellationTokenSource();
        pendingCts = new CancellationTokenSource();
    }

    /// <summary>
    /// Request a debounced execution using the default delay window.
    /// </summary>
    /// <param name="asyncAction">async delegate to execute (receives a cancellation token)</param>
    /// <param name="strategy">Debouncing strategy to use (default: ConstantRate)</param>
    public void Debounce(Func<CancellationToken, Task> asyncAction, Strategy strategy = Strategy.ConstantRate)
        => Debounce(asyncAction, delayMsDefault, strategy);

    /// <summary>
    /// Request a debounced execution with an explicit delay in milliseconds (per-call override).
    /// </summary>
    /// <param name="asyncAction">async delegate to execute (receives a cancellation token)</param>
    /// <param name="delayMilliseconds">explicit delay window in milliseconds for this call</param>
    /// <param name="strategy">Debouncing strategy to use (default: ConstantRate)</param>
    public void Debounce(Func<CancellationToken, Task> asyncAction, int delayMilliseconds, Strategy strategy = Strategy.ConstantRate)
    {
        if (asyncAction == null) throw new ArgumentNullException(nameof(asyncAction));
        // Zero is allowed per call, while the constructor requires a positive default. With zero,
        // LeadingEdge runs on every call, and so does ConstantRate unless a run is already
        // scheduled.
        if (delayMilliseconds < 0) throw new ArgumentOutOfRangeException(BaseArchetypes.alr(14820171), BaseArchetypes.alr(14820182));
        // Calls made after Dispose are ignored silently rather than throwing.
        if (disposed) return;

        switch (strategy)
        {
            case Strategy.LeadingEdge:
                // The task is discarded, so Debounce returns without waiting for the wait or the
                // run.
                _ = DebounceLeadingEdgeAsync(asyncAction, delayMilliseconds);
                break;
            case Strategy.TrailingEdge:
                _ = DebounceTrailingEdgeAsync(asyncAction, delayMilliseconds);
                break;
            case Strategy.ConstantRate:
                _ = DebounceConstantRateAsync(asyncAction, delayMilliseconds);
                break;
            default:
                throw new ArgumentException(BaseArchetypes.alr(14820230), nameof(strategy));
        }
    }

    /// <summary>
    /// ConstantRate: At most one execution per delay window.
    /// Timeline: [Execute] --- delay window --- [Execute] --- delay window --- [Execute]
    /// </summary>
    private async Task DebounceConstantRateAsync(Func<CancellationToken, Task> asyncAction, int delayMilliseconds)
    {
        bool executeNow = false;
        bool scheduleExecution = false;
        int remainingMs = 0;

        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            long now = Stopwatch.GetTimestamp();
            // A zero timestamp means nothing has run yet, so elapsed time counts as unbounded and
            // the first call always runs at once. Ticks are converted with Frequency: at
            // 10,000,000 ticks per second, 2,500,000 ticks give 250 ms.
            double elapsedMs = lastExecutionTimestamp == 0
                ? double.MaxValue
                : (now - lastExecutionTimestamp) * 1000.0 / Stopwatch.Frequency;

            // An immediate run is allowed only when no end-of-window run is pending, so the two
            // never overlap for this strategy.
            if (elapsedMs >= delayMilliseconds && !trailingEdgeScheduled)
            {
                // Execute immediately
                lastExecutionTimestamp = now;
                executeNow = true;
                trailingEdgeScheduled = false;
                inExecutionCooldown = false;
            }
            else if (!trailingEdgeScheduled && !inExecutionCooldown)
            {
                // Schedule one execution at the end of the current window
                trailingEdgeScheduled = true;
                scheduleExecution = true;
                // This branch is reached only when elapsed is below the delay, so the result is at
                // least 1. With a delay of 250 and 100.7 ms elapsed, the cast truncates to 100 and
                // the wait is 150 ms.
                remainingMs = delayMilliseconds - (int)elapsedMs;
            }
        }
        finally
        {
            gate.Release();
        }

        if (executeNow)
        {
            // This runs after the gate is released, so other calls can be evaluated while the
            // delegate is still running.
            await ExecuteDelegateAsync(asyncAction, pendingCts.Token).ConfigureAwait(false);
        }
        else if (scheduleExecution)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(remainingMs, constantRateCts.Token).ConfigureAwait(false);
                    if (constantRateCts.Token.IsCancellationRequested) return;

                    await gate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        // The window is measured from the start of the run, not its end, so a long
                        // delegate uses up part of the next window.
                        lastExecutionTimestamp = Stopwatch.GetTimestamp();
                    }
                    finally
                    {
                        gate.Release();
                    }

                    await ExecuteDelegateAsync(asyncAction, pendingCts.Token).ConfigureAwait(false);

                    await gate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        trailingEdgeScheduled = false;
                        // In cooldown, a call that comes less than a delay after the last run is
                        // dropped instead of scheduled. A call that comes after a full delay, for
                        // example when the delegate ran long, still runs at once and clears the
                        // flag.
                        inExecutionCooldown = true;
                    }
                    finally
                    {
                        gate.Release();
                    }

                    // Cooldown: no new execution is scheduled during this window
                    await Task.Delay(delayMilliseconds, constantRateCts.Token).ConfigureAwait(false);
                    if (constantRateCts.Token.IsCancellationRequested) return;

                    await gate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        inExecutionCooldown = false;
                    }
                    finally
                    {
                        gate.Release();
                    }
                }
                catch (TaskCanceledException)
                {
                    await gate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        trailingEdgeScheduled = false;
                    }
                    finally
                    {
                        gate.Release();
                    }
                }
            });
        }
    }

    /// <summary>
    /// LeadingEdge: Executes immediately on first call, then ignores all subsequent calls for the delay period.
    /// Timeline: [Execute] --- ignore all calls --- [can execute again]
    /// </summary>
    private async Task DebounceLeadingEdgeAsync(Func<CancellationToken, Task> asyncAction, int delayMilliseconds)
    {
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            long now = Stopwatch.GetTimestamp();
            double elapsedMs = lastExecutionTimestamp == 0
                ? double.MaxValue
                : (now - lastExecutionTimestamp) * 1000.0 / Stopwatch.Frequency;

            if (elapsedMs >= delayMilliseconds)
            {
                // Execute immediately
                lastExecutionTimestamp = now;
                // The gate stays held while the delegate runs, so every other call on any strategy
                // waits on the gate until this run finishes.
                await ExecuteDelegateAsync(asyncAction, pendingCts.Token).ConfigureAwait(false);
            }
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// TrailingEdge: Waits for delay period of inactivity before executing once.
    /// Timeline: calls... bunch... [Execute after delay of inactivity]
    /// Each new call resets the delay timer. Only final call executes.
    /// </summary>
    private async Task DebounceTrailingEdgeAsync(Func<CancellationToken, Task> asyncAction, int delayMilliseconds)
    {
        // Replace the trailing edge cancellation token to cancel any previous pending wait
        CancellationToken waitToken;
        lock (trailingEdgeLock)
        {
            var oldCts = trailingEdgeCts;
            // Each call cancels the previous wait before it installs its own source, and this is what
            // restarts the quiet period. The cancelled wait ends in the TaskCanceledException handler.
            oldCts.Cancel();
            trailingEdgeCts = new CancellationTokenSource();
            waitToken = trailingEdgeCts.Token;
            // The old source is disposed only after the new token has been captured, so this call
            // never waits on a disposed source.
            oldCts.Dispose();
        }

        try
        {
            await Task.Delay(delayMilliseconds, waitToken);

            // Only execute if not cancelled
            if (!waitToken.IsCancellationRequested)
            {
                await gate.WaitAsync().ConfigureAwait(false);
                try
                {
                    lastExecutionTimestamp = Stopwatch.GetTimestamp();
                    // As with LeadingEdge, the delegate runs under the gate, which serialises it
                    // with every other gate user.
                    await ExecuteDelegateAsync(asyncAction, pendingCts.Token).ConfigureAwait(false);
                }
                finally
                {
                    gate.Release();
                }
            }
        }
        catch (TaskCanceledException)
        {
            // Cancelled by new trigger, no action needed
        }
    }

    /// <summary>
    /// Cancel any pending debounced action and atomically replace cancellation tokens.
    /// After this, the debouncer is ready to accept new Debounce() calls immediately.
    /// </summary>
    public async Task CancelAsync()
    {
        if (disposed) return;

        CancellationTokenSource oldConstantRateCts, oldTrailingEdgeCts, oldPendingCts;
        CancellationTokenSource newConstantRateCts, newTrailingEdgeCts, newPendingCts;

        // Capture the old tokens and cancel them
        oldConstantRateCts = constantRateCts;
        oldPendingCts = pendingCts;

        // All three are cancelled before the replacement so that pending waits and running
        // delegates see cancellation on the tokens they already hold.
        oldConstantRateCts.Cancel();
        lock (trailingEdgeLock) trailingEdgeCts.Cancel();
        oldPendingCts.Cancel();

        // Give any in-flight async continuations a chance to observe the cancellation (single quick yield)
        await Task.Yield();

        // Now acquire the gate and perform the atomic replacement under it
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Create new sources under the gate
            newConstantRateCts = new CancellationTokenSource();
            newTrailingEdgeCts = new CancellationTokenSource();
            newPendingCts = new CancellationTokenSource();

            // Any field read that takes place after this point gets the new sources. Because of
            // that, the flags are reset under the same gate hold.
            constantRateCts = newConstantRateCts;
            lock (trailingEdgeLock)
            {
                oldTrailingEdgeCts = trailingEdgeCts;
                oldTrailingEdgeCts.Cancel();
                trailingEdgeCts = newTrailingEdgeCts;
            }
            pendingCts = newPendingCts;

            // Reset internal schedule state so subsequent Debounce calls begin with a fresh delay window.
            trailingEdgeScheduled = false;
            inExecutionCooldown = false;
        }
        finally
        {
            gate.Release();
        }

        // Dispose old sources after the new ones are installed; late readers that captured the old instances
        // will observe cancellation and stop as expected.
        oldConstantRateCts.Dispose();
        oldTrailingEdgeCts.Dispose();
        oldPendingCts.Dispose();
    }

    /// <summary>
    /// Shared execution logic. Executes the async action with cancellation token monitoring.
    /// </summary>
    private async Task ExecuteDelegateAsync(Func<CancellationToken, Task> asyncAction, CancellationToken ct)
    {
        try
        {
            // OperationCanceledException also covers TaskCanceledException, so a delegate that
            // honours the token ends quietly. Any other exception is logged, which keeps the
            // discarded tasks from faulting.
            await asyncAction(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Expected when cancellation requested
        }
        catch (Exception ex)
        {
            // Swallow but log
            Loggers.Drivers.Verbose(ex, BaseArchetypes.alr(14820142));
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls are no-ops.
        if (disposed) return;
        if (disposing)
        {
            constantRateCts.Cancel();
            constantRateCts.Dispose();
            trailingEdgeCts.Cancel();
            trailingEdgeCts.Dispose();
            pendingCts.Cancel();
            pendingCts.Dispose();
        }
        // This flag is set after the sources are cancelled, and Debounce and CancelAsync check it
        // before they touch those sources.
        disposed = true;
    }
}
