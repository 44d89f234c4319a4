/*
 * Gates callers with a counter of available calls that RefillCalls tops up from stopwatch time,
 * capped at CallQuota. One semaphore serializes WaitAsync and RefreshQuotas, so waiters pass one
 * at a time, and the holder keeps it while sleeping for the next refill. A zero quota or period
 * lets every call straight through.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common.Throttle
{
    /// <summary>
    /// Thread-safe scalable rate limiter
    /// </summary>
    public class AsyncTokenBucket : IThrottle
    {
        private readonly Stopwatch timer;
        private readonly SemaphoreSlim _semaphoreLock = new SemaphoreSlim(1, 1);
        
        private long callsPerSec;
        private long _callQuota;
        private long _quotaPeriodMs;
        
        public AsyncTokenBucket() : this(0, 0) { }

        public AsyncTokenBucket(int callQuota, int quotaPeriodMs)
        {
            CallQuota = callQuota;
            QuotaPeriodMs = quotaPeriodMs;

            timer = Stopwatch.StartNew();
            callsPerSec = 0;
            // The first refill mark is one full period after construction, so with a nonzero
            // period the first WaitAsync waits that long.
            next = timer.ElapsedMilliseconds + QuotaPeriodMs;
        }
        public long CallQuota { get => _callQuota; private set => _callQuota = value; }
        public long QuotaPeriodMs { get => _quotaPeriodMs; private set => _quotaPeriodMs = value; }
        public async Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default)
        {
            // A null argument compares as false here, so it passes and keeps the current value
            // below; zero or negative values throw.
            if (callQuota < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(callQuota));
            }
            if (quotaPeriodMs < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(quotaPeriodMs));
            }

            if (CallQuota != callQuota || QuotaPeriodMs != quotaPeriodMs)
            {
                await _semaphoreLock.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    CallQuota = callQuota ?? (CallQuota);
                    QuotaPeriodMs = quotaPeriodMs ?? (QuotaPeriodMs);
                }
                finally
                {
                    _semaphoreLock.Release();
                }
            }
        }

        
        long next;

        public async Task WaitAsync(CancellationToken token = default)
        {
            await _semaphoreLock.WaitAsync(token).ConfigureAwait(false);
            
            try
            {
                if (CallQuota == 0 || QuotaPeriodMs == 0)
                {
                    return;
                }

                while (callsPerSec < 1)
                {
                    RefillCalls(out var timeToNextCallMs);

                    if (callsPerSec >= 1)
                    {
                        break;
                    }

                    await Task.Delay((int)timeToNextCallMs, token).ConfigureAwait(false);
                }

                callsPerSec -= 1;
            }
            finally
            {
                _semaphoreLock.Release();
            }
        }

        private void RefillCalls(out long timeToNextCallMs)
        {
            var currentMs = timer.ElapsedMilliseconds;
            var elapsedMs = currentMs - next;

            // Next quota time has not come yet
            if (elapsedMs < 0)
            {
                // Refill mark not reached: report the remaining milliseconds as the delay and
                // leave the counter unchanged.
                timeToNextCallMs = -elapsedMs;
                return;
            }

            timeToNextCallMs = Math.Max(elapsedMs, 1);

            // Add next quota time for next call
            next = currentMs + QuotaPeriodMs / CallQuota;

            // Calls earned since the mark, at least one: with quota 10, period 1000 ms and 250 ms
            // past the mark, 10*250/1000 = 2.
            var calls = Math.Max(1, CallQuota * elapsedMs / QuotaPeriodMs);
            // The counter never exceeds CallQuota, so idle time banks at most one full quota of
            // calls.
            callsPerSec = Math.Max(0, Math.Min(callsPerSec + calls, CallQuota));
        }
    }
}
