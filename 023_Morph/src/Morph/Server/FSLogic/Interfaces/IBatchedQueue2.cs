/*
 * Queue that passes events to an ICanConsumeBatchAsync consumer in batches. Initialize sets the
 * consumer, the batch size and the interval, and events go in through Enqueue or EnqueueAsync.
 */
using Microsoft.FSharp.Core;
using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// TPL channel based async batched queue.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IBatchedQueue2<TEvent>
    {
        void Enqueue(TEvent evnt);

        Task EnqueueAsync(TEvent evnt);

        void Initialize(ICanConsumeBatchAsync<TEvent> consumer, int batchSize, TimeSpan interval);
    }
}
