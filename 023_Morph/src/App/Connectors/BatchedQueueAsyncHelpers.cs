using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Logging;
using Morph.Server.FSLogic.Services;

namespace App.Connectors
{
    /// <summary>
    /// The receive loops of the batched queues: they gather the items the queue's mailbox takes and hand them to the
    /// consumer a batch at a time. A failing consumer loses its batch (the failure is logged), not the loop.
    /// </summary>
    internal static class BatchedQueueAsyncHelpers
    {
        /// <summary>
        /// BatchedQueue: a batch goes out once it holds the batch size, or on a flush (the queue's timer).
        /// </summary>
        internal static FSharpAsync<TResult> ReceiveMessagesAsync<TEntity, TResult>(BatchedQueue<TEntity> @this, FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>> inbox, Unit unitVar0) =>
            FSharpAsync.AwaitTask(LoopAsync<TEntity, TResult>(@this, inbox));

        private static async Task<TResult> LoopAsync<TEntity, TResult>(BatchedQueue<TEntity> @this, FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>> inbox)
        {
            var batch = new List<TEntity>();
            while (true)
            {
                var command = await FSharpAsync.StartAsTask(inbox.Receive(FSharpOption<int>.None), null, null).ConfigureAwait(false);
                if (command is BatchedQueueMessageCommand<TEntity>.Message message)
                {
                    batch.Add(message.Item);
                    @this._messagesCount = batch.Count;
                    if (batch.Count < @this._batchSize)
                        continue;
                }

                if (batch.Count > 0)
                {
                    var items = batch.ToArray();
                    batch.Clear();
                    @this._messagesCount = 0;
                    await ConsumeAsync(@this._consumer, items).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// BatchedQueue2: a batch goes out once it holds the batch size, or once the interval has passed since the last
        /// batch (the wait for the next item ends there).
        /// </summary>
        internal static FSharpAsync<TResult> ReceiveMessages2Async<TEntity, TResult>(BatchedQueue2<TEntity> @this, FSharpMailboxProcessor<TEntity> inbox,
            FSharpRef<DateTime> lastBatchProcessTimeRef, FSharpRef<int> messagesCountRef, Unit unitVar0) =>
            FSharpAsync.AwaitTask(Loop2Async<TEntity, TResult>(@this, inbox, lastBatchProcessTimeRef, messagesCountRef));

        private static async Task<TResult> Loop2Async<TEntity, TResult>(BatchedQueue2<TEntity> @this, FSharpMailboxProcessor<TEntity> inbox,
            FSharpRef<DateTime> lastBatchProcessTimeRef, FSharpRef<int> messagesCountRef)
        {
            var batch = new List<TEntity>();
            while (!@this._cancellationTokenSource.IsCancellationRequested)
            {
                var left = @this._interval - (DateTime.UtcNow - lastBatchProcessTimeRef.contents);
                var timeout = (int)Math.Max(1, Math.Min(int.MaxValue, left.TotalMilliseconds));
                var item = await FSharpAsync.StartAsTask(inbox.TryReceive(FSharpOption<int>.Some(timeout)), null, null).ConfigureAwait(false);
                if (item != null)
                {
                    batch.Add(item.Value);
                    messagesCountRef.contents = batch.Count;
                }

                if (batch.Count >= @this._batchSize || (batch.Count > 0 && DateTime.UtcNow - lastBatchProcessTimeRef.contents >= @this._interval))
                {
                    var items = batch.ToArray();
                    batch.Clear();
                    messagesCountRef.contents = 0;
                    await ConsumeAsync(@this._consumer, items).ConfigureAwait(false);
                }

                if (batch.Count == 0 && DateTime.UtcNow - lastBatchProcessTimeRef.contents >= @this._interval)
                    lastBatchProcessTimeRef.contents = DateTime.UtcNow;
            }

            return default;
        }

        private static async Task ConsumeAsync<TEntity>(Morph.Server.FSLogic.Interfaces.ICanConsumeBatchAsync<TEntity> consumer, TEntity[] items)
        {
            try
            {
                await consumer.HandleAsync(items).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "Failed to consume a batch of {count} items", items.Length);
            }
        }
    }
}
