using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A sliding window: at most callQuota calls start within any span of quotaPeriodMs milliseconds. A caller
/// waits until the oldest of the last callQuota calls has left the window. A quota of 0 or less does not limit.
/// </summary>
public class SlidingWindowThrottle : IThrottle
{
    readonly Stopwatch _timer = Stopwatch.StartNew();
    readonly Queue<long> _callTimesMs = new Queue<long>();
    readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    long _callQuota;
    long _quotaPeriodMs;

    public SlidingWindowThrottle(int quotaPeriodMs, int callQuota)
    {
        _quotaPeriodMs = quotaPeriodMs;
        _callQuota = callQuota;
    }

    public long CallQuota => Interlocked.Read(ref _callQuota);

    public long QuotaPeriodMs => Interlocked.Read(ref _quotaPeriodMs);

    public async Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default)
    {
        await _lock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            if (callQuota.HasValue) Interlocked.Exchange(ref _callQuota, callQuota.Value);
            if (quotaPeriodMs.HasValue) Interlocked.Exchange(ref _quotaPeriodMs, quotaPeriodMs.Value);
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task WaitAsync(CancellationToken token = default)
    {
        // The lock is held while waiting, so callers pass in the order they came.
        await _lock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            long quota = CallQuota;
            long period = QuotaPeriodMs;
            if (quota <= 0 || period <= 0)
            {
                return;
            }
            while (true)
            {
                long now = _timer.ElapsedMilliseconds;
                while (_callTimesMs.Count > 0 && now - _callTimesMs.Peek() >= period)
                {
                    _callTimesMs.Dequeue();
                }
                if (_callTimesMs.Count < quota)
                {
                    _callTimesMs.Enqueue(now);
                    return;
                }
                long waitMs = _callTimesMs.Peek() + period - now;
                await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, waitMs)), token).ConfigureAwait(false);
            }
        }
        finally
        {
            _lock.Release();
        }
    }
}

/// <summary>
/// <see cref="SlidingWindowThrottle"/> given as the number of calls and the window's length.
/// </summary>
public class SlidingThrottle : SlidingWindowThrottle
{
    public SlidingThrottle(int callQuota, TimeSpan window)
        : base((int)window.TotalMilliseconds, callQuota)
    { }
}
