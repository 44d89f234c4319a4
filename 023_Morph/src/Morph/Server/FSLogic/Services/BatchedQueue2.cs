/*
 * Second batching queue whose F# mailbox processor carries entities directly, with a message
 * limit, a batch interval and a cancellation source instead of a timer.
 */
using System;
using System.Threading;

using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using App.Connectors;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public partial class BatchedQueue2<TEntity> : IBatchedQueue2<TEntity>
    {
        internal bool _initialized;
        internal object _initializationLock = new object();
        internal int maxMessages;
        internal FSharpMailboxProcessor<TEntity> _agent;
        internal int _batchSize;
        internal ICanConsumeBatchAsync<TEntity> _consumer;
        internal TimeSpan _interval;
        internal CancellationTokenSource _cancellationTokenSource;

        internal FSharpAsync<TResult> agentActionBlock<TResult>(FSharpMailboxProcessor<TEntity> inbox)
        {
            // Fresh mutable cells on each call, so every receive loop starts with a zero count and
            // the current UTC time as its last batch time, and the helper can update both between
            // iterations.
            var lastBatchProcessTimeRef = new FSharpRef<DateTime>(DateTime.UtcNow);
            var messagesCountRef = new FSharpRef<int>(0);
            return BatchedQueueAsyncHelpers.ReceiveMessages2Async<TEntity, TResult>(this, inbox, lastBatchProcessTimeRef, messagesCountRef, null);
        }
    }
}
