/*
 * Collects messages from any number of producers through a bounded channel and handles them on one
 * background loop. That loop alone owns the pending list, the first and last message times, the
 * current settings and the timer, so none of it needs locking. A batch is flushed when the
 * interval since its first message or the timeout since its last message has passed, or when a
 * flush is requested. A one-shot timer wakes the loop by posting a tick into the same channel.
 * Each flush runs the preprocessor and then the callback, and disposal ends the loop with a final
 * flush.
 */
using System.Threading.Channels;
using System.Threading;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Helper;

/// <summary>
/// Batches incoming messages of type T over time, processes them when an interval or timeout passes,
/// and then invokes a developer-provided callback with the batch as an array.
/// </summary>
/// <typeparam name="T">The message type.</typeparam>
public class MessageBatcher<T> : IMessageBatcher<T>, IDisposable
{
    private readonly CancellationTokenSource _cancellationTokenSource = new ();
    private readonly Channel<BatcherMessage<T>> _channel;
    private readonly ChannelWriter<BatcherMessage<T>> _writer;
    private readonly Func<IEnumerable<T>, T[]> _preprocessor;
    private readonly Func<T[], ValueTask> _onBatchReady;
    private readonly Task _processingTask;

    private readonly List<T> _messages = [];
    private int _currentIntervalMs;
    private int _currentTimeoutMs;

    // Single timer handle for next wake-up
    private Timer? _timer;

    /// <summary>
    /// Initializes a new <see cref="MessageBatcher{T}"/>.
    /// </summary>
    /// <param name="intervalMs">Max time since first message before processing.</param>
    /// <param name="timeoutMs">Max time since last message before processing.</param>
    /// <param name="preprocessor">Called on complete batch to preprocess, e.g. dedupe.</param>
    /// <param name="onBatchReady">Called with preprocessed batch when ready.</param>
    public MessageBatcher(
        TimeSpan intervalMs,
        TimeSpan timeoutMs,
        Func<IEnumerable<T>, T[]> preprocessor,
        Func<T[], ValueTask> onBatchReady)
    {
        _preprocessor = preprocessor ?? throw new ArgumentNullException(nameof(preprocessor));
        _onBatchReady = onBatchReady ?? throw new ArgumentNullException(nameof(onBatchReady));

        // With capacity 1000 and DropOldest, a write to a full channel still succeeds by
        // discarding the oldest queued item, which may be an add, a setting change or a tick. So
        // AddMessage's TryWrite does not fail because the channel is full.
        var options = new BoundedChannelOptions(1000)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            SingleWriter = false
        };
        _channel = Channel.CreateBounded<BatcherMessage<T>>(options);
        _writer = _channel.Writer;

        // The cast truncates fractional milliseconds, so 1.9 ms becomes 1.
        _currentIntervalMs = (int)intervalMs.TotalMilliseconds;
        _currentTimeoutMs = (int)timeoutMs.TotalMilliseconds;

        // Starts the consumer loop at once, and it runs until the writer completes or the token is
        // cancelled.
        _processingTask = ProcessMessages(_cancellationTokenSource.Token);
    }

    /// <inheritdoc/>
    public void AddMessage(T message) =>
        _writer.TryWrite(new BatcherMessage<T>.AddMessage(message));

    /// <inheritdoc/>
    public async Task AddMessageAsync(T message) =>
        await _writer.WriteAsync(new BatcherMessage<T>.AddMessage(message), _cancellationTokenSource.Token);

    /// <inheritdoc/>
    public async Task UpdateIntervalAsync(TimeSpan newIntervalMs) =>
        await _writer.WriteAsync(new BatcherMessage<T>.UpdateInterval(newIntervalMs), _cancellationTokenSource.Token);

    /// <inheritdoc/>
    public async Task UpdateTimeoutAsync(TimeSpan newTimeoutMs) =>
        await _writer.WriteAsync(new BatcherMessage<T>.UpdateTimeout(newTimeoutMs), _cancellationTokenSource.Token);

    /// <inheritdoc/>
    public async Task FlushNowAsync() =>
        await _writer.WriteAsync(new BatcherMessage<T>.FlushNow(), _cancellationTokenSource.Token);

    /// <summary>
    /// Every state change reaches this loop as a channel message, so changes from all producers are
    /// applied one at a time in channel order.
    /// </summary>
    private async Task ProcessMessages(CancellationToken cancellationToken)
    {
        DateTime firstMessageTime = DateTime.MinValue;
        DateTime lastMessageTime  = DateTime.MinValue;

        try
        {
            var reader = _channel.Reader;

            while (await reader.WaitToReadAsync(cancellationToken))
            {
                while (reader.TryRead(out var incoming))
                {
                    switch (incoming)
                    {
                        case BatcherMessage<T>.AddMessage add:
                        {
                            // Uses the time the producer wrote the message, not the time it was
                            // read, so time spent queued counts toward the interval and the
                            // timeout.
                            var now = add.TimeStamp;
                            bool wasEmpty = _messages.Count == 0;
                            _messages.Add(add.Message);
                            lastMessageTime = now;
                            if (wasEmpty) 
                                firstMessageTime = now;

                            // An interval of zero turns batching off, so each added message is
                            // flushed alone.
                            if (_currentIntervalMs == 0)
                                await ProcessAndReset();
                            else
                                UpdateTimer();
                            break;
                        }

                        case BatcherMessage<T>.UpdateInterval ui:
                        {
                            var newInterval = (int)ui.NewIntervalMs.TotalMilliseconds;
                            var prevInterval = _currentIntervalMs;
                            _currentIntervalMs = newInterval;

                            if (_messages.Count > 0)
                            {
                                var elapsed = ui.TimeStamp - firstMessageTime;
                                // Only a shorter interval can make the pending batch overdue at
                                // once. For example, if the first message came 300 ms ago and the
                                // interval drops from 1000 to 200, the batch flushes now;
                                // otherwise the timer is rescheduled.
                                if (newInterval < prevInterval && elapsed.TotalMilliseconds >= newInterval)
                                    await ProcessAndReset();
                                else
                                    UpdateTimer();
                            }
                            break;
                        }

                        case BatcherMessage<T>.UpdateTimeout ut:
                        {
                            var newTimeout = (int)ut.NewTimeoutMs.TotalMilliseconds;
                            _currentTimeoutMs = newTimeout;
                            // This message carries no timestamp, so UpdateTimer measures from the
                            // current time. With nothing pending, it only clears the timer.
                            UpdateTimer();
                            break;
                        }

                        case BatcherMessage<T>.FlushNow:
                        {
                            await ProcessAndReset();
                            break;
                        }

                        case BatcherMessage<T>.TimerTick tick:
                        {
                            // A tick can arrive after its batch was already flushed, and the empty
                            // check ignores it. Both limits are checked again because the settings
                            // may have changed since the timer was armed.
                            if (_messages.Count > 0)
                            {
                                var now       = tick.TimeStamp;
                                var sinceFirst = (now - firstMessageTime).TotalMilliseconds;
                                var sinceLast  = (now - lastMessageTime).TotalMilliseconds;
                                if (sinceFirst >= _currentIntervalMs || sinceLast  >= _currentTimeoutMs)
                                    await ProcessAndReset();
                                else
                                    UpdateTimer();
                            }
                            break;
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs on completion and on cancellation alike. Only messages already read into the
            // list are flushed; items still queued in the channel are not.
            _timer?.Dispose();
            await ProcessAndReset();
        }

        // The finally block clears the list even when the preprocessor or callback throws, so a
        // failing batch is dropped, not retried.
        async Task ProcessAndReset()
        {
            if (_messages.Count == 0)
                return;

            try
            {
                var unique = _preprocessor(_messages);
                await _onBatchReady(unique);
            }
            catch (Exception)
            {
            }
            finally
            {
                _messages.Clear();
                firstMessageTime = DateTime.MinValue;
                lastMessageTime  = DateTime.MinValue;
                _timer?.Dispose();
                _timer = null;
            }
        }

        // Arms the timer for the nearer of the two deadlines. With interval 1000, timeout 200,
        // first message 700 ms ago and last message 50 ms ago, 300 ms and 150 ms remain, so it
        // fires in 150 ms. An overdue batch gets the 1 ms minimum.
        void UpdateTimer()
        {
            _timer?.Dispose();
            _timer = null;

            if (_messages.Count == 0)
                return;

            var now         = DateTime.UtcNow;
            double sinceFirst = (now - firstMessageTime).TotalMilliseconds;
            double sinceLast  = (now - lastMessageTime).TotalMilliseconds;

            double remainingToInterval = Math.Max(0, _currentIntervalMs - sinceFirst);
            double remainingToTimeout  = Math.Max(0, _currentTimeoutMs - sinceLast);
            double nextDueMs           = Math.Min(remainingToInterval, remainingToTimeout);
            int    dueTimeMs           = Math.Max(1, (int)nextDueMs);

            // The callback runs on a thread-pool thread and only posts a tick, so all batch work
            // stays on the loop. The Infinite period makes the timer fire once.
            _timer = new Timer(
                _ => _writer.TryWrite(new BatcherMessage<T>.TimerTick()), null, dueTimeMs, Timeout.Infinite
            );
        }
    }

    /// <summary>
    /// Completing the writer rejects further adds. The cancellation makes WaitToReadAsync throw,
    /// and the finally block then flushes what was already read. Wait gives up after 5 seconds, and
    /// a cancelled task surfaces here as an AggregateException.
    /// </summary>
    public void Dispose()
    {
        _writer.TryComplete();
        _cancellationTokenSource.Cancel();
        try
        {
            _processingTask.Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException) { /* swallow */ }
        _cancellationTokenSource.Dispose();
    }

    // define as a base type so we can pattern-match
    private abstract record BatcherMessage<TMsg>
    {
        public record AddMessage(TMsg Message) : BatcherMessage<TMsg>
        {
            /// <summary>
            /// Set when the record is created, which is when the producer enqueues it.
            /// </summary>
            public DateTime TimeStamp { get; } = DateTime.UtcNow;
        }
        public record UpdateInterval(TimeSpan NewIntervalMs) : BatcherMessage<TMsg>
        {
            public DateTime TimeStamp { get; } = DateTime.UtcNow;
        }
        public record UpdateTimeout(TimeSpan NewTimeoutMs) : BatcherMessage<TMsg>;
        public record FlushNow : BatcherMessage<TMsg>;
        public record TimerTick : BatcherMessage<TMsg>
        {
            public DateTime TimeStamp { get; } = DateTime.UtcNow;
        }
    }
}
