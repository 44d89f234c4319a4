using System.Diagnostics;



namespace Morph.CSContracts.RateLimiting;



/// <summary>
/// Implements a essentially a thread-safe token bucket that queues up callers wishing to remove any token.
/// It will refill tokens each time interval based on the quota (number of tokens to add per interval), etc
/// Only WaitAsync and RefreshQuotas hold the lock, since the fields they modify are only relevant to them (and not the others).
/// TryAcquireAndGetWaitTimeNonLocking does not take a lock, since it's meant to be called "under WaitAsync's lock".
/// </summary>
public class AsyncTokenBucket: IThrottle
{
  
    readonly Stopwatch _timer;
    long           _tokens;
    long           _lastRefillMs;
    long           _callQuota;
    long           _quotaPeriodMs;
    readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);



    public AsyncTokenBucket()
        : this(0, 0)
    { }

    /// <summary>
    /// Create the rate limiter with a default quota.
    /// It starts empty unless startFull is set.
    /// 
    /// Consider, for example, a rate limit of 100 tokens in 1 Sec:
    ///     AsyncTokenBucket throttle = new AsyncTokenBucket( 100, 1000 )
    /// Alternatively:
    ///     AsyncTokenBucket throttle = new AsyncTokenBucket( 1000, 10000 )
    /// Where we have 1,000 tokens per 10 sec, hence the rate is 100 tokens in 1 sec, but with the
    /// ability of doing bursts of 1000 tokens every 10 seconds.
    /// </summary>
    /// <param name="callQuota">
    /// </param>
    /// <param name="quotaPeriodMs"> Editible as needed at a later time (see RefreshQuotas).
    /// Number (eg 60, 300) representing the desired interval length (in milliseconds) in which to allow tokens.  See example above.
    /// </param>
    /// <param name="startFull"> 
    /// </param>
    /// <seealso cref="QuotaPeriodMs" />
    public AsyncTokenBucket( int callQuota, int quotaPeriodMs, bool startFull = false)
    {
        _callQuota = callQuota;         //But no validation is done, because if 0 here, WaitAsync doesn't throttle
        _quotaPeriodMs = quotaPeriodMs;  //But no validation is done, because if 0 here, WaitAsync doesn't throttle
        _timer = Stopwatch.StartNew();
        // When startFull is false the bucket holds no tokens, so the first caller waits one full
        // period for the first refill.
        _tokens = startFull ? CallQuota : 0;
        // The first refill deadline is one period from now, not now.
        _lastRefillMs = _timer.ElapsedMilliseconds + QuotaPeriodMs;
    }


    /// <summary>
    /// Changes the quota and/or the quota period.  A null argument keeps the current value.
    /// </summary>
    /// <param name="callQuota"> Number to represents the allowed quota or counts of calls that may be allowed for, in the quota period. 
    /// </param>
    /// <seealso cref="QuotaPeriodMs" />
    public async Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = default, CancellationToken token = default(CancellationToken))
    {
        // A null argument compares as false against 1, so it passes both checks and later keeps
        // the current value.
        if (callQuota < 1) { throw new ArgumentOutOfRangeException(nameof(callQuota) + $" must > 0.  Value = {callQuota}"); }
        if (quotaPeriodMs < 1) { throw new ArgumentOutOfRangeException(nameof(quotaPeriodMs) + $" must > 0.  Value = {quotaPeriodMs}"); }

        // Comparing a value with null is false, so this early return happens only when both
        // arguments are given and equal the current values.
        if ((CallQuota == callQuota && QuotaPeriodMs == quotaPeriodMs))
        { return; }

        //Critical Section.
        //Just like WaitAsync, but not nearly as complex - just set two variables.
        await _lock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // Both fields are written under the same lock WaitAsync holds, so a waiter never sees
            // one new value and one old one.
            _callQuota = callQuota ?? CallQuota;
            _quotaPeriodMs = quotaPeriodMs ?? QuotaPeriodMs;
        }
        finally
        {
            _lock.Release();
        }
    }



    /// <summary>
    /// Waits until a token is available and takes it.
    /// </summary>
    /// <param name="token"></param>
    /// <exception cref="OperationCanceledException"></exception>
    /// <returns></returns>
    /// <seealso cref="QuotaPeriodMs"/>
    public async Task WaitAsync(CancellationToken token = default(CancellationToken))
    {
        // The lock is held across the whole wait, including Task.Delay, so callers queue on the
        // semaphore and are served one at a time in arrival order.
        await _lock.WaitAsync(token).ConfigureAwait(false);

        // If the token is cancelled during the delay, OperationCanceledException propagates and
        // the finally block still releases the lock.
        try
        {
            // Caller  asked to not throttle. 
            if (CallQuota == 0 || QuotaPeriodMs == 0) 
            { return; }

            //See if necessary to setup a NEW interval.
            if (_tokens == CallQuota)   //Full?
            { _lastRefillMs = _timer.ElapsedMilliseconds + QuotaPeriodMs; } //This assign allows a setup of a new refill cycle with next call.


            //Wait for tokens to be available, everyhting is done one token at a time
            while (_tokens < 1)
            {
                // The refill always brings the count up to at least CallQuota when the quota is
                // positive, so the loop ends after one refill.
                TryAcquireAndGetWaitTimeNonLocking(out var delayInterval);
                if(_tokens < 1)
                {await Task.Delay((int)delayInterval, token).ConfigureAwait(false);}
            }

            // The loop above guarantees at least one token here.
            _tokens = _tokens  - 1;        //ok here only if _tokens is >=1


        }
        finally
        {
            _lock.Release();
        }
    }


    private void TryAcquireAndGetWaitTimeNonLocking(out long timeInMilliSecToNextIntv)
    {
        // _lastRefillMs holds the next refill deadline, not the time of the last refill; a
        // negative result means the deadline is still ahead.
        long elapsedSinceLastRefill = _timer.ElapsedMilliseconds - _lastRefillMs;

        if (elapsedSinceLastRefill < 0)
        { //Still new, with maybe a little left over for next round

            // Waits exactly until the deadline.
            timeInMilliSecToNextIntv = -elapsedSinceLastRefill;
            return;
        }

        //Minimum of 1ms
        timeInMilliSecToNextIntv = Math.Max(elapsedSinceLastRefill, 1);

        //Refill
        var timeInMilliSecToRefill = CallQuota + (elapsedSinceLastRefill * CallQuota / QuotaPeriodMs);  //Simple interpolation for amount of ms since last (to get approx call increment, if any)
        // Example: quota 100, period 1000 ms, 500 ms past the deadline gives 100 + 500*100/1000 =
        // 150, clamped to 100.
        _tokens = Math.Max(0, Math.Min(_tokens + timeInMilliSecToRefill, CallQuota));
        // Every refill pushes the deadline one full period ahead of now.
        _lastRefillMs = _timer.ElapsedMilliseconds + QuotaPeriodMs;

    }


    public long CallQuota
    { get { return _callQuota;} private set{ _callQuota = value; } }

    public long QuotaPeriodMs
    { get { return _quotaPeriodMs; } private set { _quotaPeriodMs = value; } }


}



/// <summary>
/// Implements a thread safe ring buffer
/// </summary>
/// <typeparam name="T"></typeparam>
public class NRateRingBuf<T>
{
    private readonly T[] _buffer;
    private readonly int _size;
    private int _totalPushCalls;
    /// <summary>
    /// Index of the next slot to write; once the buffer has wrapped, this slot holds the oldest
    /// value.
    /// </summary>
    private int _bufferIndex;
    private object _threadSafe = new object();
    
    /// <summary>
    /// </summary>
    /// <param name="size">
    /// number of elements to store
    /// </param>
    /// <param name="default">
    /// Default Fill Value
    /// </param>
    public NRateRingBuf(int size, T @default)
    {
        // Every slot starts with the default value, and reads return it until a push overwrites
        // it.
        this._buffer = Enumerable.Repeat(@default, size).ToArray();
        this._size = size;
    }

    /// <summary>
    /// Thread safe
    /// </summary>
    /// <param name="value"></param>
    public void Push(T value)
    {
        lock (_threadSafe)
        {
            PushNonThreadSafe(value);
        }
    }

    /// <summary>
    /// NON Thread safe
    /// </summary>
    /// <param name="value"></param>
    public void PushNonThreadSafe(T value)
    {
        _totalPushCalls++;

        //put value at end and advance pointer
        _buffer[_bufferIndex++] = value;

        //if at end of buffer, move pointer to beginning
        if (_bufferIndex >= _size)
        {
            _bufferIndex = 0;
        }
    }

    /// <summary>
    /// Get All TimeStamps, from most to oldest.
    /// </summary>
    public T[] GetAllInBackwardOrder()
    {
        lock (_threadSafe)
        {
            int x;
            List<T> ls = new List<T>(_size);
            for (int i = 0; i < _size; i++)
            {
                x = _bufferIndex - 1 - i;
                if (x < 0)
                {
                    // Same as _size + x: wraps a negative index to the end, e.g. size 5, x = -2
                    // gives 3.
                    x = _size - -x;
                }

                // Null slots are skipped, so the result can be shorter than _size.
                if (_buffer[x] != null)
                {
                    ls.Add(this._buffer[x]);
                }
            }
            return ls.ToArray();
        }
    }

    /// <summary>
    /// Get All TimeStamps, from oldest to most recent.
    /// </summary>
    public T[] GetAllInForwardOrder()
    {
        lock (_threadSafe)
        {
            int x;
            List<T> ls = new List<T>(_size);
            for (int i = 0; i < _size; i++)
            {
                x = _bufferIndex + i;
                // Before the buffer has wrapped, this shifts the start back to slot 0.
                if(_totalPushCalls < _size) { x -= _totalPushCalls;}

                if (x >= _size)
                {
                    x -= _size;
                }
                if (_buffer[x] != null) { ls.Add(this._buffer[x]);}
            }
            return ls.ToArray();
        }
    }
    
    /// <summary>
    /// Before the buffer wraps, this returns the default fill value rather than the first value
    /// pushed.
    /// </summary>
    public T Oldest { get { lock (_threadSafe) { return _buffer[_bufferIndex]; } } }

    /// <summary>
    /// Read without the lock.
    /// </summary>
    public int TotalPushCalls { get { return _totalPushCalls; } }

    /// <summary>
    /// Includes slots still holding the default fill value.
    /// </summary>
    public T Min { get { lock (_threadSafe) { return this._buffer.Min(); } } }

    public T MinOfRecent(int count)
    {
        lock (_threadSafe)
        {
            // count may equal _size; larger counts would revisit slots.
            if (count > _size) { throw new ArgumentException("Max of Recent", "must be less than or = to size of the buffer"); }
            
            List<T> recent = new List<T>(count);
            
            int x;
            for (int i = 0; i < count; i++)
            {
                x = _bufferIndex - 1 - i;
                if (x < 0)
                {
                    x = _size - -x;
                }

                // Unlike the ordered getters, null and default fill values are kept here.
                recent.Add(this._buffer[x]);
            }
            
            return recent.Min();
        }
    }
}
