/*
 * Debounces calls: each Raise cancels the pending delay of the previous one, so only the last call
 * within the debounce time runs the action, and a one-slot semaphore keeps actions from
 * overlapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util;

public class EventLatch<TArg> {
    private readonly Func<TArg, CancellationToken, Task> m_Action;
    private readonly TimeSpan m_DebounceTime;
    private readonly SemaphoreSlim m_Lock = new(1, 1);

    private CancellationTokenSource m_DebounceTimer = new();

    public EventLatch(Func<TArg, CancellationToken, Task> action, TimeSpan debounceTime) {
        m_DebounceTime = debounceTime;
        m_Action = action;
    }

    public void Raise(TArg argument, CancellationToken token) {
        // Cancelling the old source aborts its delay, its wait on the lock, and the token handed
        // to its running action.
        m_DebounceTimer.Cancel();
        m_DebounceTimer.Dispose();
        m_DebounceTimer = new CancellationTokenSource();
        // The linked source is disposed by the trailing continuation once the action ends or is
        // cancelled.
        var LinkedSource = CancellationTokenSource.CreateLinkedTokenSource(token, m_DebounceTimer.Token);
        var LinkedToken = LinkedSource.Token;
        var Debounce = Task.Delay(m_DebounceTime, LinkedToken);
        // The continuation runs on the caller's synchronization context, so Raise needs one to be
        // current; a cancelled delay returns before taking the lock.
        Debounce.ContinueWith(async (task) => {
            if (task.IsCanceled)
                return;

            await m_Lock.WaitAsync(LinkedToken);
            try {
                await m_Action(argument, LinkedToken);
            } finally {
                m_Lock.Release();
            }
        }, LinkedToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext())
            .Unwrap().ContinueWith(_ => LinkedSource.Dispose(), TaskScheduler.Default);
    }
}

public class EventLatch : EventLatch<object?> {
    public EventLatch(Func<CancellationToken, Task> action, TimeSpan debounceTime)
        : base((_, token) => action(token), debounceTime) {
    }

    public void Raise(CancellationToken token) {
        Raise(null, token);
    }
}
