using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// What the mailbox of a BatchedQueue takes: an item, or a flush of what is gathered.
    /// </summary>
    [Serializable]
    public abstract class BatchedQueueMessageCommand<TEntity>
    {
        public sealed class Message : BatchedQueueMessageCommand<TEntity>
        {
            public Message(TEntity item) => Item = item;
            public TEntity Item { get; }
        }

        public sealed class Flush : BatchedQueueMessageCommand<TEntity>
        {
        }
    }

    /// <summary>
    /// The queue's members: Initialize starts the mailbox once (and, given an interval, a timer that flushes it);
    /// items are posted to the mailbox, which never blocks the caller.
    /// </summary>
    public partial class BatchedQueue<TEntity>
    {
        public void Initialize(ICanConsumeBatchAsync<TEntity> consumer, int batchSize, FSharpOption<TimeSpan> interval)
        {
            lock (_initializationLock)
            {
                if (_initialized)
                    return;
                _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
                _batchSize = Math.Max(1, batchSize);
                _agent = FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>>.Start(
                    FSharpFunc<FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>>, FSharpAsync<Unit>>.FromConverter(agentActionBlock<Unit>), FSharpOption<CancellationToken>.None);
                _timer = interval == null
                    ? FSharpOption<Timer>.None
                    : FSharpOption<Timer>.Some(new Timer(_ => _agent.Post(new BatchedQueueMessageCommand<TEntity>.Flush()), null, interval.Value, interval.Value));
                _initialized = true;
            }
        }

        public void Enqueue(TEntity evnt)
        {
            if (!_initialized)
                throw new InvalidOperationException("The batched queue is not initialized");
            _agent.Post(new BatchedQueueMessageCommand<TEntity>.Message(evnt));
        }

        public Task EnqueueAsync(TEntity evnt)
        {
            Enqueue(evnt);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The queue's members: it holds at most maxMessages items waiting; Enqueue drops none (the mailbox takes it),
    /// EnqueueAsync waits while the queue is full.
    /// </summary>
    public partial class BatchedQueue2<TEntity>
    {
        public BatchedQueue2(int maxMessages)
        {
            this.maxMessages = maxMessages;
        }

        public void Initialize(ICanConsumeBatchAsync<TEntity> consumer, int batchSize, TimeSpan interval)
        {
            lock (_initializationLock)
            {
                if (_initialized)
                    return;
                _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
                _batchSize = Math.Max(1, batchSize);
                _interval = interval;
                _cancellationTokenSource = new CancellationTokenSource();
                _agent = FSharpMailboxProcessor<TEntity>.Start(
                    FSharpFunc<FSharpMailboxProcessor<TEntity>, FSharpAsync<Unit>>.FromConverter(agentActionBlock<Unit>), FSharpOption<CancellationToken>.Some(_cancellationTokenSource.Token));
                _initialized = true;
            }
        }

        public void Enqueue(TEntity evnt)
        {
            if (!_initialized)
                throw new InvalidOperationException("The batched queue is not initialized");
            _agent.Post(evnt);
        }

        public async Task EnqueueAsync(TEntity evnt)
        {
            if (!_initialized)
                throw new InvalidOperationException("The batched queue is not initialized");
            while (_agent.CurrentQueueLength >= maxMessages)
                await Task.Delay(10).ConfigureAwait(false);
            _agent.Post(evnt);
        }
    }
}
