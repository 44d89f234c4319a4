/*
 * Declares a factory for disposable message batchers. Each batcher collects messages, turns them
 * into an array through a preprocessor, and passes every ready batch to an async callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces;

public interface IMessageBatcherFactory<T>
{
    /// <summary>
    /// intervalMs is a TimeSpan, not a number, so pass a duration.
    /// </summary>
    IMessageBatcher<T> Create(TimeSpan intervalMs, Func<IEnumerable<T>, T[]> preprocessor, Func<T[], ValueTask> onBatchReady);
}

public interface IMessageBatcher<T> : IDisposable
{
    void AddMessage(T message);
    Task AddMessageAsync(T message);
    Task UpdateIntervalAsync(TimeSpan newIntervalMs);
    Task UpdateTimeoutAsync(TimeSpan newTimeoutMs);
    Task FlushNowAsync();
}
