/*
 * Keeps the state of a batching queue run by an F# mailbox processor: an optional timer, an
 * initialization flag with its lock object, a message count, the batch size and the batch
 * consumer.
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
    public partial class BatchedQueue<TEntity> : IBatchedQueue<TEntity>
    {
        internal FSharpOption<Timer> _timer;
        internal bool _initialized;
        internal object _initializationLock = new object();
        internal FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>> _agent;
        internal int _messagesCount;
        internal int _batchSize;
        internal ICanConsumeBatchAsync<TEntity> _consumer;

        /// <summary>
        /// Agent body: forwards this instance and the inbox to the shared receive loop.
        /// </summary>
        internal FSharpAsync<TResult> agentActionBlock<TResult>(FSharpMailboxProcessor<BatchedQueueMessageCommand<TEntity>> inbox)
        {
            return BatchedQueueAsyncHelpers.ReceiveMessagesAsync<TEntity, TResult>(this, inbox, null);
        }
    }
}
