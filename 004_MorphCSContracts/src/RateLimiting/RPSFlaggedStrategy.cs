using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// Rate-limit strategy that enforces calls per time by spacing starts instead of bounding concurrency;
/// callers are queued through an internal semaphore only while the interval check runs.
/// </summary>
public sealed class RPSFlaggedStrategy : IRateLimitStrategy
{
    readonly NRateRingBuf<DateTime> _lastCallTimes;
    readonly TimeProvider _timeProvider;
    readonly int _calls;
    readonly TimeSpan _perTimeItem;


    public RPSFlaggedStrategy(int calls, TimeSpan perTimeItem)
        : this(TimeProvider.System, calls, perTimeItem)
    {
    }


    /// <summary>
    /// Initializes a new <see cref="RPSFlaggedStrategy"/>.
    /// </summary>
    public RPSFlaggedStrategy(TimeProvider timeProvider, int calls, TimeSpan perTimeItem)
    {
        // No range checks are made here, unlike the completed-call strategy.
        _calls = calls;
        _perTimeItem = perTimeItem;
        // Holds the last `calls` start times; MinValue seeds let the first `calls` acquisitions
        // pass without delay.
        _lastCallTimes = new NRateRingBuf<DateTime>(calls, DateTime.MinValue);
        _timeProvider = timeProvider;
    }


    readonly SemaphoreSlim _lock = new(1, 1);

    /// <summary>
    /// Gets the maximum number of calls allowed within the configured time window.
    /// </summary>
    public int Calls => _calls;


    /// <summary>
    /// Gets the duration of the rolling time window.
    /// </summary>
    public TimeSpan PerTimeItem => _perTimeItem;



    /// <summary>
    /// Asynchronously acquires a permit, waiting until the window since the oldest recorded acquisition has elapsed.
    /// </summary>
    /// <remarks>
    /// The permit is released immediately after the start time is recorded, so concurrency is not enforced — only
    /// spacing between calls.
    /// </remarks>
    /// <param name="cancellationToken">Token to cancel the wait.</param>
    /// <returns>A disposable that does nothing when disposed.</returns>
    public async Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken);

        try
        {
            // Spacing is measured from the oldest of the last `calls` starts, so at most `calls`
            // starts fall in any window of PerTimeItem.
            var lastCallTime = _lastCallTimes.Oldest;
            var pauseResult = _timeProvider.PauseCheck(lastCallTime, PerTimeItem);
            // The delay happens while holding _lock, so later callers queue behind it and starts
            // stay in order.
            if (pauseResult != null) await Task.Delay(pauseResult.Value, _timeProvider, cancellationToken);

            // The start time is stamped after any delay, so the recorded time reflects the actual
            // admission.
            _lastCallTimes.PushNonThreadSafe(_timeProvider.UtcDateTime());
        }
        finally
        {
            _lock.Release();
        }

        // Nothing is released on dispose, so holding or not disposing the lease never affects
        // throttling.
        return EmptyDispose.Instance;
    }


    /// <summary>
    /// Attempts to acquire a permit without blocking.
    /// </summary>
    /// <param name="lease">
    /// When successful, receives <see cref="EmptyDispose.Instance"/>; otherwise receives <c>null</c>.
    /// </param>
    /// <returns>True if a permit was acquired; false otherwise.</returns>
    public bool TryAcquire(out IDisposable? lease)
    {
        lease = null;
        // Returns false while an async caller holds the lock, including one sleeping through a
        // pause.
        if (!_lock.Wait(0))
            return false;

        try
        {
            var lastCallTime = _lastCallTimes.Oldest;
            var pauseResult = _timeProvider.PauseCheck(lastCallTime, PerTimeItem);
            if (pauseResult != null)
                return false;

            _lastCallTimes.PushNonThreadSafe(_timeProvider.UtcDateTime());
            lease = EmptyDispose.Instance;
        }
        finally
        {
            _lock.Release();
        }

        return true;
    }



    /// <summary>
    /// Releases the internal <see cref="SemaphoreSlim"/> used to serialize acquisitions.
    /// </summary>
    public void Dispose()
    {
        _lock?.Dispose();
    }
}
