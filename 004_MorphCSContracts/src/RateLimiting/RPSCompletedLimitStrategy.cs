using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.RareLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.RateLimiting;


/// <summary>
/// Rate-limit strategy that bounds concurrency and counts completed permit acquisitions.
/// </summary>
public sealed class RPSCompletedLimitStrategy : IRateLimitStrategy
{
    readonly SemaphoreSlim _semaphore;
    readonly TimeProvider _timeProvider;
    volatile int _remainingPermits;
    readonly NRateRingBuf<DateTime> _lastCallTimes;

    public RPSCompletedLimitStrategy(int callsCount, TimeSpan perTime)
        : this(TimeProvider.System, callsCount, perTime)
    {
    }


    private readonly SemaphoreSlim _lock = new(1, 1);



    /// <summary>
    /// Initializes a new <see cref="RPSCompletedLimitStrategy"/>.
    /// </summary>
    /// <param name="timeProvider">Clock used to stamp admissions and apply TimeSpan backoff to.</param>
    /// <param name="callsCount">Maximum concurrent permits, which must be at least 1.</param>
    /// <param name="perTime">Duration of the completed-call window.</param>
    /// <exception cref="ArgumentException">Thrown when parameters are invalid.</exception>
    public RPSCompletedLimitStrategy(TimeProvider timeProvider, int callsCount, TimeSpan perTime)
    {
        if (callsCount < 1)
            throw new ArgumentException("Concurrency limit must be at least 1.", nameof(callsCount));
        if (perTime <= TimeSpan.Zero)
            throw new ArgumentException("Per time must be greater than zero.", nameof(perTime));

        CallsCount = callsCount;
        PerTime = perTime;

        // One slot per permit, seeded with DateTime.MinValue so unused slots never force a pause
        // on the first calls.
        _lastCallTimes = new NRateRingBuf<DateTime>(callsCount, DateTime.MinValue);
        _semaphore = new SemaphoreSlim(callsCount, callsCount);
        _timeProvider = timeProvider;
        // Mirrors the semaphore count; it is decremented on admission and incremented when a lease
        // is released, and is read under _lock to pick how many recent completions to inspect.
        _remainingPermits = callsCount;


    }


    /// <summary>
    /// Gets the maximum number of concurrent permits.
    /// </summary>
    public int CallsCount { get; }


    /// <summary>
    /// Gets the duration of the completed-call window.
    /// </summary>
    public TimeSpan PerTime { get; }


    /// <summary>
    /// Asynchronously acquires a permit under the rolling completed-call limit.
    /// </summary>
    /// <param name="cancellationToken">Token that cancels the wait.</param>
    /// <returns>
    /// A task whose result is a disposable that must be disposed to return the
    /// concurrency permit and record the completed call.
    /// </returns>
    public async Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
    {
        // The concurrency slot is taken first and must be returned on every failure path below.
        await _semaphore.WaitAsync(cancellationToken);

        bool needsRollback = false;
        try
        {
            await _lock.WaitAsync(cancellationToken);
            DateTime lastCallTime;
            try
            {
                var remainingPrev = Interlocked.Decrement(ref _remainingPermits);
                // Set only after the decrement, so a cancellation while waiting for _lock does not
                // restore a count that was never taken.
                needsRollback = true;
                // With callsCount 3 and two other holders, remainingPrev is 0 and the earliest of
                // the latest 1 completion is used; with none held it looks across all 3.
                lastCallTime = _lastCallTimes.MinOfRecent(remainingPrev + 1);
            }
            finally
            {
                _lock.Release();
            }

            // The pause runs outside _lock so other callers can still release leases and record
            // completions while this one waits.
            var pauseResult = _timeProvider.PauseCheck(lastCallTime, PerTime);
            if (pauseResult.HasValue)
            {
                await Task.Delay(pauseResult.Value, _timeProvider, cancellationToken);
            }

            return new ActionOnDispose(FSharpOption<Action>.Some(ReleaseDelegate));
        }
        catch
        {
            if (needsRollback)
            {
                Interlocked.Increment(ref _remainingPermits);
            }
            // Returns the slot taken before the try, keeping semaphore and counter in step when
            // cancellation or a delay failure ends the call.
            _semaphore.Release();
            throw;
        }
    }


    /// <summary>
    /// Attempts to acquire a permit without blocking on the concurrency semaphore.
    /// </summary>
    /// <param name="lease">
    /// When successful, receives a disposable that must be disposed to release the permit and record
    /// the completed call; otherwise receives <c>null</c>.
    /// </param>
    /// <returns>True if a permit was acquired; false otherwise.</returns>
    public bool TryAcquire(out IDisposable? lease)
    {
        lease = null;

        // Check concurrency first (non-blocking)
        if (!_semaphore.Wait(0))
        {
            return false;
        }

        try
        {
            // Failing fast here keeps TryAcquire non-blocking even while a releaser or another
            // acquirer holds the lock.
            if (!_lock.Wait(0))
            {
                _semaphore.Release();
                return false;
            }

            try
            {
                var remainingPrev = Interlocked.Decrement(ref _remainingPermits);
                var lastCallTime = _lastCallTimes.MinOfRecent(remainingPrev + 1);
                var pauseResult = _timeProvider.PauseCheck(lastCallTime, PerTime);
                if (pauseResult.HasValue)
                {
                    // Wait required - abort to keep TryAcquire non-blocking
                    Interlocked.Increment(ref _remainingPermits);
                    _semaphore.Release();
                    return false;
                }


                lease = new ActionOnDispose(FSharpOption<Action>.Some(ReleaseDelegate));
                return true;
            }
            finally
            {
                _lock.Release();
            }
        }
        catch
        {
            _semaphore.Release();
            return false;
        }
    }




    void ReleaseDelegate()
    {
        // Timestamps are recorded at completion, not start, so the window is measured from when
        // calls finished.
        _lock.Wait();
        try
        {
            // PushNonThreadSafe relies on _lock for exclusion with MinOfRecent readers.
            _lastCallTimes.PushNonThreadSafe(_timeProvider.UtcDateTime());
            Interlocked.Increment(ref _remainingPermits);
        }
        finally
        {
            _lock.Release();
        }
        // The slot is released only after the completion is recorded, so the next admitted caller
        // sees this timestamp.
        _semaphore.Release();
    }

    /// <summary>
    /// Releases the <see cref="SemaphoreSlim"/> resources held by this instance.
    /// </summary>
    public void Dispose()
    {
        _semaphore?.Dispose();
        _lock?.Dispose();
    }


}
