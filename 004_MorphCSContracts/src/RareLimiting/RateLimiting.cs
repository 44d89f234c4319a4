using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.RareLimiting;

// Controlling RPS https://en.wikipedia.org/wiki/Token_bucket
public class AsyncTokenBucket : IThrottle
{
    private readonly Stopwatch _stopwatch;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    
    public AsyncTokenBucket() : this(0, 0)
    {
    }
    
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="callQuota">How many calls can be made in the given time</param>
    /// <param name="quotaPeriodMs">Time in ms</param>
    /// <param name="startFull">Jumpstart the token bucket with the complete number of tokens. Allows a quick burst in the beginning as opposed to the traditional staggered approach.</param>
    public AsyncTokenBucket(int callQuota, int quotaPeriodMs, bool startFull = false)
    {
        CallQuota = callQuota;
        QuotaPeriodMs = quotaPeriodMs;
        _stopwatch = Stopwatch.StartNew();
        _pot = startFull ? CallQuota : 0;
        _pit = _stopwatch.ElapsedMilliseconds + this.QuotaPeriodMs;
    }

    public async Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default)
    {
        // A null argument passes these checks, since lifted comparisons with null are false, and
        // leaves that setting unchanged.
        if (callQuota < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(callQuota));
        }

        if (quotaPeriodMs < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(quotaPeriodMs));
        }

        if (CallQuota == callQuota && QuotaPeriodMs == quotaPeriodMs)
            return;
        
        await _semaphore.WaitAsync(token).ConfigureAwait(false);
        try
        {
            CallQuota = callQuota ?? this.CallQuota;
            QuotaPeriodMs = quotaPeriodMs ?? this.QuotaPeriodMs;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// How many calls can the process do in a given time
    /// </summary>
    public long CallQuota { get; private set; }

    /// <summary>
    /// Length of the quota period in ms
    /// </summary>
    public long QuotaPeriodMs { get; private set; }
    
    public async Task WaitAsync(CancellationToken token = default)
    {
        await _semaphore.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // A zero quota or period, as set by the parameterless constructor, turns throttling
            // off.
            if (CallQuota == 0 || QuotaPeriodMs == 0)
            {
                return;
            }

            // A full bucket restarts the period at this call, so idle time never earns more than
            // CallQuota tokens, and the next refill comes one period after the first call of a
            // burst.
            if (_pot == CallQuota)
            {
                _pit = _stopwatch.ElapsedMilliseconds + QuotaPeriodMs;
            }

            while (_pot < 1)
            {
                IncrementQuantity(out var msToWait);
                if (_pot >= 1)
                    break;
                // The delay runs while _semaphore is held, so every other waiter queues behind it.
                await Task.Delay((int) msToWait, token).ConfigureAwait(false);
            }
            _pot--;
        }
        finally
        {
            _semaphore.Release();
        }
    }
    
    private void IncrementQuantity(out long msToWait)
    {
        long deltaT = _stopwatch.ElapsedMilliseconds - _pit; // in ms

        // too early
        if (deltaT < 0)
        {
            msToWait = -deltaT; 
            return;
        }

        msToWait = Math.Max(deltaT, 1L);
        // Once _pit is reached the bucket always refills completely, because quant is at least
        // CallQuota. With quota 10 and period 1000 ms, deltaT 250 gives 10 + 2500 / 1000 = 12,
        // clamped to 10.
        long quant = CallQuota + ((deltaT * CallQuota) / QuotaPeriodMs);
        _pot = Math.Max(0, Math.Min(_pot + quant, CallQuota));
        _pit = _stopwatch.ElapsedMilliseconds + QuotaPeriodMs;
    }

    private long _pot; // tokens in the bucket
    private long _pit; // time of next inflow in bucket
}

// Ring Buffer
public class NRateRingBuf<T>(int size, T @default) 
{
    private object _locker = new ();
    private readonly T[] _buf = Enumerable.Repeat(@default, size).ToArray();
    private readonly int _szeInM1 = size;
    private int _totCntPshd = 0;
    private int _posNxtPsh = 0;

    public void Push(T value)
    {
        lock (_locker)
        {
            PushNonThreadSafe(value);
        }
    }

    public void PushNonThreadSafe(T value)
    {
        _totCntPshd = _totCntPshd + 1;
        _buf[_posNxtPsh++] = value;
        if (_posNxtPsh >= _szeInM1)
        {
            _posNxtPsh = 0;
        }
    }

    public T[] GetAllInBackwardOrder()
    {
        lock (_locker)
        {
            int ndx;
            var lst = new List<T>(_szeInM1);
            for (int inPosFrmLatst = 0; inPosFrmLatst < _szeInM1; inPosFrmLatst++)
            {
                ndx = _posNxtPsh - 1 - inPosFrmLatst;
                // Wraps a negative index. With size 5 and next position 1, step 2 gives -2, then 5
                // - 2 = 3.
                if (ndx < 0)
                    ndx = _szeInM1 - -ndx;
                // For value types such as DateTime this check is always true, so unused default
                // slots are returned too.
                if (_buf[ndx] != null)
                    lst.Add(_buf[ndx]);
            }

            var arr = lst.ToArray();
            return arr;
        }
    }

    public T[] GetAllInForwardOrder()
    {
        lock (_locker)
        {
            int ndx;
            var lst = new List<T>(_szeInM1);
            for (int inPosFrmOlds = 0; inPosFrmOlds < _szeInM1; inPosFrmOlds++)
            {
                ndx = _posNxtPsh + inPosFrmOlds;
                // Before the buffer wraps, _posNxtPsh equals _totCntPshd, so iteration starts at
                // index 0. After that it starts at the oldest slot.
                if (_totCntPshd < _szeInM1)
                {
                    ndx -= _totCntPshd;
                }

                if (ndx >= _szeInM1)
                {
                    ndx -= _szeInM1;
                }

                if (_buf[ndx] != null)
                    lst.Add(_buf[ndx]);
            }

            var arr = lst.ToArray();
            return arr;
        }
    }

    public T Oldest
    {
        get
        {
            lock (_locker)
            {
                // The slot at the next write position is overwritten next, so it holds the oldest
                // entry. Until size values have been pushed, it still holds the default.
                return _buf[_posNxtPsh];
            }
        }
    }

    public int TotalPushCalls => _totCntPshd;

    public T Min
    {
        get
        {
            lock (_locker)
            {
                return _buf.Min(t => t);
            }
        }
    }

    public T MinOfRecent(int count)
    {
        lock (_locker)
        {
            // count must also be at least 1. With 0 the list stays empty and Min throws.
            if (count > _szeInM1)
                throw new ArgumentException(nameof(count), nameof(count));
            int ndx;
            var lst = new List<T>(count);
            for (int inPosFrmLatst = 0; inPosFrmLatst < count; inPosFrmLatst++)
            {
                ndx = _posNxtPsh - 1 - inPosFrmLatst;
                if (ndx < 0)
                    ndx = _szeInM1 - -ndx;
                lst.Add(_buf[ndx]);
            }

            var min = lst.Min(t => t);
            return min;
        }
    }
}

/// <summary>
/// Do Not Limit Op/Requests
/// </summary>
public sealed class NoLimitStrategy : IRateLimitStrategy
{
    /// <summary>
    /// Completes at once, and disposal does nothing.
    /// </summary>
    public Task<IDisposable> Handle(CancellationToken cancellationToken) => 
        Task.FromResult((IDisposable)new ActionOnDispose(FSharpOption<Action>.None));
}

/// <summary>
/// Limits a number (<code>CallsCount</code>) of completed methods (tasks) within a span of time <code>PerTime</code>
/// </summary>
public sealed class RPSCompletedLimitStrategy : IRateLimitStrategy
{
    private SemaphoreSlim _globalSemaphore;
    private SemaphoreSlim _localSemaphore = new(1, 1);
    private volatile int _available;
    private readonly NRateRingBuf<DateTime> _rgbf;
    private readonly int _callsCount;
    private readonly TimeSpan _perTime;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="callsCount">How many jobs can run in a time span PerTime</param>
    /// <param name="perTime">The time span</param>
    public RPSCompletedLimitStrategy(int callsCount, TimeSpan perTime)
    {
        if (callsCount < 1)
            throw new ArgumentException(nameof(callsCount), nameof(callsCount));
        if (perTime<=TimeSpan.Zero)    
            throw new ArgumentException(nameof(perTime), nameof(perTime));
        _callsCount = callsCount;
        _perTime = perTime;
        _rgbf = new (callsCount, DateTime.MinValue);
        _globalSemaphore = new SemaphoreSlim(callsCount, callsCount);
        _available  = callsCount;
    }

    public int CallsCount => _callsCount;

    public TimeSpan PerTime => _perTime;

    public async Task<IDisposable> Handle(CancellationToken cancellationToken)
    {
        await _globalSemaphore.WaitAsync(cancellationToken); // waits until one of callsCount slots is free
        bool taken = false;
        try
        {
            int itemsInRGBF;
            DateTime now;
            DateTime timeLimit;
            await _localSemaphore.WaitAsync(cancellationToken);
            try
            {
                itemsInRGBF = Interlocked.Decrement(ref _available);
                taken = true;
                now = DateTime.UtcNow;
                // itemsInRGBF is the number of slots still free after this call, so this takes the
                // oldest of the last itemsInRGBF + 1 completion times. The global semaphore keeps
                // that count between 1 and callsCount. Slots that have never completed hold
                // DateTime.MinValue and cause no wait.
                timeLimit = _rgbf.MinOfRecent(itemsInRGBF + 1);
            }
            finally
            {
                _localSemaphore.Release();
            }

            if (timeLimit > now - PerTime)
            {
                var timeLeft = timeLimit.Add(PerTime) - DateTime.UtcNow;
                if (timeLeft > TimeSpan.Zero)
                {
                    await Task.Delay(timeLeft, cancellationToken);
                }
            }

            IDisposable ret = new ActionOnDispose(FSharpOption<Action>.Some(ReleaseSlot));
            return ret;
        }
        catch
        {
            // Any failure, including cancellation of a wait or of the delay, gives the slot back
            // without recording a completed call, and is passed on to the caller.
            if (taken)
                Interlocked.Increment(ref _available);
            _globalSemaphore.Release();
            throw;
        }
    }

    private void ReleaseSlot()
    {
        // Runs on the thread pool so that Dispose returns without waiting on the semaphores.
        // Errors there are ignored.
        _ = Task.Run(CompleteAsync);
    }

    private async Task CompleteAsync()
    {
        try
        {
            await _localSemaphore.WaitAsync(CancellationToken.None);
            try
            {
                // The completion time and the free count change under the same semaphore that
                // guards MinOfRecent, which is why the unlocked push is used. Both change before
                // the global release, so the next caller sees them.
                _rgbf.PushNonThreadSafe(DateTime.UtcNow);
                Interlocked.Increment(ref _available);
            }
            finally
            {
                _localSemaphore.Release();
            }

            _globalSemaphore.Release(1);
        }
        catch (Exception)
        {
            // ignored
        }
    }
}

/// <summary>
/// This tries to limit the RPS by flagging - we store when the calls were made.
/// When the time span passes we release it. Not very good approach but works with rare calls so seems
/// like an easy solution
/// </summary>
public sealed class RPSFlaggedStrategy : IRateLimitStrategy
{
    private readonly NRateRingBuf<DateTime> _rgbf;
    private readonly int _calls;
    private readonly TimeSpan _perTimeItem;
    private SemaphoreSlim _semaphore = new(1, 1);
  
    /// <summary>
    /// Construtor
    /// </summary>
    /// <param name="calls">How many calls can be done in <code>perTimeItem</code></param>
    /// <param name="perTimeItem">Time span of <code>calls</code></param>
    public RPSFlaggedStrategy(int calls, TimeSpan perTimeItem)
    {
        _calls = calls;
        _perTimeItem = perTimeItem;
        _rgbf = new (calls, DateTime.MinValue);
    }

    public int Calls => _calls;

    public TimeSpan PerTimeItem => _perTimeItem;

    public async Task<IDisposable> Handle(CancellationToken cancellationToken)
    {
        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            var now = DateTime.UtcNow;
            // Oldest is the start time recorded calls pushes ago. If it is still inside the
            // window, this call waits for it to age out. With calls 2 and 1 s, starts at 0 s and
            // 0.1 s make a third caller wait until 1 s.
            var timeLimit = _rgbf.Oldest;
            
            if (timeLimit > now - _perTimeItem)
            {
                await Task.Delay(timeLimit.Add(_perTimeItem) - now, cancellationToken);
                // The recorded time is when the call is let through, after the delay, not when it
                // asked.
                _rgbf.PushNonThreadSafe(DateTime.UtcNow);                
            }
            else
            {
                _rgbf.PushNonThreadSafe(now);
            }

            // Disposal does nothing, because only start times count here.
            IDisposable ret = new ActionOnDispose(FSharpOption<Action>.None);
            return ret;
        }
        finally
        {
            _semaphore.Release();   
        }
    }
}
