using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util;

/// <summary>
/// The state of one TaskParallel loop: at most maxDegreeOfParallelism operations run at a time; the loop itself
/// counts as one pending operation until its final OnOperationComplete. The first failure requests a break. The
/// completion task ends when nothing is pending: faulted with the collected exceptions, canceled when only
/// cancellations were collected and the token is canceled, else successfully.
/// </summary>
public sealed class TaskParallelRunContext
{
    private readonly SemaphoreSlim slots;
    private readonly CancellationToken cancellationToken;
    private readonly TaskCompletionSource<object> completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly List<Exception> exceptions = new List<Exception>();
    private int pending = 1;
    private volatile bool isBreakRequested;

    public TaskParallelRunContext(int maxDegreeOfParallelism, CancellationToken cancellationToken)
    {
        if (maxDegreeOfParallelism < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
        }

        slots = new SemaphoreSlim(maxDegreeOfParallelism);
        this.cancellationToken = cancellationToken;
    }

    public bool IsBreakRequested => isBreakRequested || cancellationToken.IsCancellationRequested;

    public Task CompletionTask => completion.Task;

    /// <summary>
    /// Waits for a free slot and counts the operation as pending.
    /// </summary>
    public async Task OnStartOperationAsync(CancellationToken token)
    {
        await slots.WaitAsync(token).ConfigureAwait(false);
        Interlocked.Increment(ref pending);
    }

    /// <summary>
    /// Ends one pending operation (failed when exception is set) and frees its slot.
    /// </summary>
    public void OnOperationComplete(Exception exception)
    {
        if (exception != null)
        {
            AddException(exception);
        }

        slots.Release();
        if (Interlocked.Decrement(ref pending) == 0)
        {
            Complete();
        }
    }

    public void AddException(Exception exception)
    {
        lock (exceptions)
        {
            exceptions.Add(exception);
        }

        isBreakRequested = true;
    }

    private void Complete()
    {
        Exception[] collected;
        lock (exceptions)
        {
            collected = exceptions.ToArray();
        }

        if (collected.Length == 0)
        {
            completion.TrySetResult(null);
        }
        else if (cancellationToken.IsCancellationRequested && collected.All(e => e is OperationCanceledException))
        {
            completion.TrySetCanceled(cancellationToken);
        }
        else
        {
            completion.TrySetException(collected);
        }
    }
}
