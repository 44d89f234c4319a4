using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Represents a queue of events that are processed/consumed in chunks
/// </summary>
/// <typeparam name="TEvent"></typeparam>
public interface IBatchedQueue<TEvent>
{
    /// <summary>
    /// Puts event into queue
    /// </summary>
    /// <param name="evnt"></param>
    void Enqueue(TEvent evnt);
    /// <summary>
    /// Puts event into queue without blocking the current context
    /// </summary>
    /// <param name="evnt"></param>
    Task EnqueueAsync(TEvent evnt);
    /// <summary>
    /// Subscribes consumer to accumulate events in batch as configured
    /// </summary>
    /// <param name="consumer"></param>
    /// <param name="batchSize"></param>
    /// <param name="interval"></param>
    void Initialize(
        ICanConsumeBatchAsync<TEvent> consumer,
        int batchSize,
        FSharpOption<TimeSpan> interval);
}
