namespace Morph.Agent;

/// <summary>
/// Custom SynchronizationContext that forces async continuations to stay on thread pool threads.
/// </summary>
public class WorkerThreadPoolSynchronizer : SynchronizationContext
{
    /// <summary>
    /// Queues a work item to the thread pool instead of the caller's SynchronizationContext.
    /// This ensures async continuations remain on thread pool threads.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state)
    {
        // Continuations are always queued to the pool and never run inline on the posting thread.
        // Separate posts have no ordering guarantee relative to each other.
        ThreadPool.QueueUserWorkItem(d.Invoke, state);
    }

    /// <summary>
    /// For synchronous posts, we execute immediately on the current thread.
    /// </summary>
    public override void Send(SendOrPostCallback d, object? state)
    {
        // The callback runs synchronously on the calling thread, which blocks until it returns.
        // Exceptions propagate to the caller.
        d(state);
    }
}
