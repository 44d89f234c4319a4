namespace Morph.CSContracts.Util;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.ConstrainedExecution;

/// <summary>
/// A simpler version of Stephen Cleary's Nito.AsyncEx.
/// See https://github.com/StephenCleary/AsyncEx
/// </summary>
public static class TaskUtil
{
    /// <summary>
    /// This factory uses no token and the default scheduler, so work started by RunSync never runs
    /// on the caller's synchronization context. This is what lets GetResult block the caller
    /// without deadlocking on a context that is waiting for it.
    /// </summary>
    private static TaskFactory _taskFactory = new TaskFactory(
        CancellationToken.None,
        TaskCreationOptions.None,
        TaskContinuationOptions.None,
        TaskScheduler.Default);

    /// <summary>
    /// Creates and starts a task on the default scheduler, optionally after a delay.
    /// 
    /// Adds proper cancellation handling, according to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// 
    /// The worker task is denied to attach child tasks.
    /// Hence, <see cref="TaskCreationOptions.AttachedToParent"/> creation options
    /// do not make any sense since they would make the current task to wait for the
    /// complettion of its child task.
    /// </summary>
    public static Task<TResult> Run<TResult>(Func<TResult> func,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        var delayedFunc = millisecondsDelay <= 0 ? func : () =>
        {
            // The delay blocks a thread-pool thread for its whole length. It also ignores the
            // token once func has started, so cancellation during the sleep only takes effect
            // through an AddCancellation wrapper.
            Thread.Sleep(millisecondsDelay);
            return func();
        };

        // DenyChildAttach is always forced, whatever the caller passes, so tasks started inside
        // func run detached from this task.
        creationOptions |= TaskCreationOptions.DenyChildAttach;

        var scheduler = TaskScheduler.Default;

        // Passing the token to StartNew makes a token cancelled before start yield a cancelled
        // task without ever running func. StartNew is used in place of Task.Run so that the
        // caller's creation options are honoured.
        return Task.Factory.StartNew(delayedFunc, token, creationOptions, scheduler);
    }

    /// <summary>
    /// Variant for <see cref="Run{TResult}(Func{TResult}, CancellationToken, TaskCreationOptions, int)"/>
    /// where <paramref name="func"/> is asynchronous. The only catch is that one has to unwrap
    /// two levels of tasks.
    /// 
    /// Adds proper cancellation handling, according to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// </summary>
    public static Task<TResult> Run<TResult>(Func<Task<TResult>> func,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        // The delay is handled inside the async lambda, so the synchronous Run gets no delay. The
        // outer task ends as soon as func returns its inner task, not when that inner task
        // completes.
        var worker = Run<Task<TResult>>(millisecondsDelay <= 0 ? func : async () =>
            {
                // Task.Delay gets no token here, so a cancellation during the delay only shows
                // through an outer AddCancellation wrapper.
                await Task.Delay(millisecondsDelay);
                return await func();
            },
            token,
            creationOptions);  //the result is <see cref="Task(Task(TResult))"/> where the inner task is result of the <paramref name="func"/>
        // Unwrap yields a task that follows the inner task's outcome. It is cancelled if the outer
        // task never ran.
        return worker.Unwrap();
    }

    /// Auxiliary task that completes when either <paramref name="a"/> completes or
    /// the token <paramref name="b"/> is cancelled; in the latter case it throws
    /// <see cref="OperationCanceledException"/> without waiting for <paramref name="a"/>.
    /// It adds proper cancellation handling: https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics    
    private static async Task WaitWithCancellation(Task a, CancellationToken b)
    {
        b.ThrowIfCancellationRequested();
        var cancellationSource = new TaskCompletionSource<bool>();
        // The registration is disposed whichever way the wait ends, so a long-lived token does not
        // keep a callback alive for every completed wait. Passing the source as state avoids
        // capturing it in a closure.
        using (b.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), cancellationSource))
        {
            // WhenAny never throws, so a faulted worker leaves this method normally. Its fault is
            // rethrown by the caller's own await of the worker.
            if (await Task.WhenAny(a, cancellationSource.Task) == cancellationSource.Task)
            {
                throw new OperationCanceledException(b);
            }
        }
    }

    /// <summary>
    /// Wraps the <paramref name="workerTask"/> to add cancellation behaviour.
    /// Adds proper cancellation handling, according to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// </summary>
    public static async Task<TResult> AddCancellation<TResult>(Task<TResult> workerTask, CancellationToken token)
    {
        // The worker is awaited through the non-generic wait. When cancellation wins, the worker
        // keeps running and is left unobserved.
        await (WaitWithCancellation(workerTask, token));

        // After a completed wait this await only unwraps the result or rethrows. The check that
        // follows reports a cancellation that raced with completion.
        var result = await workerTask;
        token.ThrowIfCancellationRequested();
        return result;
    }

    /// <summary>
    /// Wraps the <paramref name="workerTask"/> to add cancellation behaviour.
    /// Adds proper cancellation handling, according to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// </summary>
    public static async Task AddCancellation(Task workerTask, CancellationToken token)
    {
        await (WaitWithCancellation(workerTask, token));
        await workerTask;
        token.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Combination of <see cref="Task.Run{T0}(Func{T0}, CancellationToken)"/> and <see cref="AddCancellation"/>.
    /// Convenient for sync tasks.
    /// </summary>
    public static Task<TResult> AddCancellationAndRun<TResult>(Func<TResult> func,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        return AddCancellation(Run(func, token, creationOptions, millisecondsDelay), token);
    }

    /// <summary>
    /// Combination of <see cref="Task.Run{T0}(Func{T0}, CancellationToken)"/> and <see cref="AddCancellation"/>.
    /// Convenient for sync tasks.
    /// </summary>
    public static Task AddCancellationAndRun(Action action,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        return AddCancellation(Run(() =>
        {
            action();
            // The result is discarded. It exists only so that the Func overload of Run is chosen.
            return false;  // without that, an internal error arises within the Run method since func has to return a value
        },
        token,
        creationOptions,
        millisecondsDelay), token);
    }

    /// <summary>
    /// Combination of <see cref="Task.Run{T0}(Func{T0}, CancellationToken)"/> and <see cref="AddCancellation"/>.
    /// Convenient for async tasks.
    /// 
    /// According to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// one should add first cancellations to a worker task.
    /// </summary>
    public static Task<TResult> AddCancellationAndRun<TResult>(Func<Task<TResult>> func,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        return AddCancellation(Run(func, token, creationOptions, millisecondsDelay), token);
    }

    /// <summary>
    /// Combination of <see cref="Task.Run{T0}(Func{T0}, CancellationToken)"/> and <see cref="AddCancellation"/>.
    /// Convenient for async tasks without result.
    /// 
    /// According to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics
    /// one should add first cancellations to a worker task.
    /// </summary>
    public static Task AddCancellationAndRun(Func<Task> func,
        CancellationToken token,
        TaskCreationOptions creationOptions = TaskCreationOptions.None,
        int millisecondsDelay = 0)
    {
        return AddCancellationAndRun(async () =>
        {
            await func();
            // The value is discarded. It exists only so that the Task<TResult> overload is chosen.
            return true;  // without that, an internal error arises within the Run method since func has to return a value
        },
        token,
        creationOptions,
        millisecondsDelay);
    }

    /// <summary>
    /// Starts the worker task created by <paramref name="workerTaskFactory"/> and waits for it
    /// at most <paramref name="millisecondsTimeout"/> milliseconds (a zero timeout means no limit).
    /// 
    /// Returns the worker task when it has completed in time. When <paramref name="cancellationToken"/>
    /// is cancelled, throws <see cref="OperationCanceledException"/>. When the time has expired,
    /// cancels the token passed to the worker and throws <paramref name="timeoutException"/>
    /// (or <see cref="TimeoutException"/> when it is null).
    /// <paramref name="waitForTaskCancellation"/> indicates whether the worker task is awaited before throwing.
    /// </summary>
    private static async Task<Task> AddTimeoutCore(Func<CancellationToken, Task> workerTaskFactory, int millisecondsTimeout, Exception timeoutException, bool waitForTaskCancellation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Zero maps to Timeout.Infinite, which is -1, because Task.Delay(0) would complete at once
        // and report a timeout before the worker could finish. Other negative values besides -1
        // make Task.Delay throw.
        if (millisecondsTimeout == 0)
        {
            millisecondsTimeout = Timeout.Infinite;
        }

        // The linked source lets the timeout path cancel the worker without cancelling the
        // caller's token. The caller's cancellation still flows to the worker through the link.
        using var workerCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var workerTask = workerTaskFactory(workerCancellation.Token);
        var delayTask = Task.Delay(millisecondsTimeout, cancellationToken);

        // Only the worker or the delay can win here. A cancelled caller token completes the delay
        // task as cancelled, so cancellation also reaches the branch below. With an infinite
        // delay, only the worker or cancellation can end the wait.
        if (await Task.WhenAny(workerTask, delayTask) == workerTask)
        {
            // The worker has already finished, so this await only rethrows its fault or
            // cancellation. The token is checked after it so that a cancellation racing with
            // completion is still reported as cancellation.
            await workerTask;
            cancellationToken.ThrowIfCancellationRequested();
            return workerTask;
        }

        // The delay lost to cancellation, not to the timeout. This must be tested before the
        // worker is cancelled so that caller cancellation is never reported as a timeout.
        if (cancellationToken.IsCancellationRequested)
        {
            // The link to the caller's token may not have fired yet, and the linked source is
            // disposed on return, which would drop the link; so the worker is cancelled here.
            workerCancellation.Cancel();
            if (waitForTaskCancellation)
            {
                // The linked worker token is already cancelled through the caller's token. If the
                // worker faults here, that exception surfaces in place of the
                // OperationCanceledException below.
                await workerTask;
            }
            throw new OperationCanceledException(cancellationToken);
        }

        // The worker is told to stop only on timeout. Without waitForTaskCancellation it may keep
        // running after the timeout exception is thrown, and any later fault stays unobserved.
        workerCancellation.Cancel();
        if (waitForTaskCancellation)
        {
            try
            {
                // Only cancellation is swallowed, so that the timeout error wins. Any other
                // exception from the worker escapes in place of the timeout exception.
                await workerTask;
            }
            catch (OperationCanceledException)
            {
            }
        }

        if (timeoutException != null)
        {
            // The same exception instance is thrown on every timeout. A caller who reuses one
            // instance across calls will see its stack trace overwritten.
            throw timeoutException;
        }
        throw new TimeoutException();
    }

    /// <summary>
    /// Wraps the <paramref name="workerTaskFactory"/> into a wrapper task that adds 
    /// a timeout with a possibility for cancellation. It does *not* guarantee that the 
    /// <paramref name="workerTaskFactory"/> itself returns a result in time.
    /// The workerfunction must perform its own checks for the passed cancellation token if necessary.
    /// 
    /// Adds proper cancellation handling, according to 
    /// https://devblogs.microsoft.com/pfxteam/a-tour-of-taskrun-taskcompletionsource-and-their-cancellation-semantics.  
    /// 
    /// Parameters:
    /// <paramref name="workerTaskFactory"/> is a task (delegate) that should respect <see cref="CancellationToken"/>, usually by calling
    /// <see cref="CancellationToken.ThrowIfCancellationRequested"/>.
    /// <paramref name="timeoutException "/> is the exception that this method throws after timeout has expired.
    /// <paramref name="waitForTaskCancellation "/> indicates whether the worker task has to be awaited after cancellation or timeout.
    /// </summary>
    public static async Task AddTimeout(Func<CancellationToken, Task> workerTaskFactory, int millisecondsTimeout, Exception timeoutException, bool waitForTaskCancellation, CancellationToken cancellationToken)
    {
        var worker = await AddTimeoutCore(workerTaskFactory, millisecondsTimeout, timeoutException, waitForTaskCancellation, cancellationToken);
        // Awaiting the returned task again rethrows the worker's own fault. AddTimeoutCore has
        // already awaited it on success.
        await worker;
    }

    /// <summary>
    /// Generic version of <see cref="AddTimeout(Func{CancellationToken, Task}, int, Exception, bool, CancellationToken)"/> for
    /// tasks that should return a result in specified time (and can throw <see cref="OperationCanceledException"/>,
    /// when cancellation was externally requested.
    /// 
    /// Returns the result of the <paramref name="workerTaskFactory"/>.
    /// </summary>
    public static async Task<TResult> AddTimeout<TResult>(Func<CancellationToken, Task<TResult>> workerTaskFactory, int millisecondsTimeout, Exception timeoutException, bool waitForTaskCancellation, CancellationToken cancellationToken)
    {
        var result = await AddTimeoutCore(workerTaskFactory, millisecondsTimeout, timeoutException, waitForTaskCancellation, cancellationToken);
        // The cast holds because the factory only produces Task<TResult>.
        return await (Task<TResult>)result;
    }

    /// <summary>
    /// <para>Wraps the <paramref name="worker"/> action into a wrapper task that adds 
    /// a timeout with a possibility for cancellation.
    /// The task factory imitates the exact behaviour of the standard <c>Task.Run</c> method
    /// with respect to handling cancellation tokens.</para>
    /// 
    /// <para>Internally, the method runs the <paramref name="worker"/> wrapped in a <code>Task</code>
    /// with the same timeout logic as <see cref="AddTimeout(Func{CancellationToken, Task}, int, Exception, bool, CancellationToken)"/>
    /// (specifically, with the <paramref name="waitForWorkerCancellation"/> flag).</para>
    /// </summary>
    public static async Task RunWithTimeout(Action<CancellationToken> worker, int millisecondsTimeout, Exception timeoutException, bool waitForWorkerCancellation, CancellationToken cancellationToken)
    {
        Task Work(CancellationToken t)
        {
            // Passing t to Task.Run makes a token that is cancelled before start skip the worker
            // entirely, which is the standard Task.Run behaviour.
            return Task.Run(() => worker(t), t);
        }

        await AddTimeoutCore(Work, millisecondsTimeout, timeoutException, waitForWorkerCancellation, cancellationToken);
    }

    /// <summary>
    /// <para>Wraps the <paramref name="worker"/> result-returning function into a wrapper task that adds 
    /// a timeout with a possibility for cancellation.
    /// The task adapter imitates the exact behaviour of the standard <c>Task.Run</c> method
    /// with respect to handling cancellation tokens.</para>
    /// 
    /// <para>Internally, the method runs the <paramref name="worker"/> function wrapped in a <code>Task</code>
    /// with the same timeout logic as <see cref="AddTimeout{TResult}(Func{CancellationToken, Task{TResult}}, int, Exception, bool, CancellationToken)"/>
    /// (specifically, with the <paramref name="waitForWorkerCancellation"/> flag).</para>
    /// </summary>
    public static async Task<TResult> RunWithTimeout<TResult>(Func<CancellationToken, TResult> worker, int millisecondsTimeout, Exception timeoutException, bool waitForWorkerCancellation, CancellationToken cancellationToken)
    {
        Task Work(CancellationToken t)
        {
            return Task.Run(() => worker(t), t);
        }

        var result = await AddTimeoutCore(Work, millisecondsTimeout, timeoutException, waitForWorkerCancellation, cancellationToken);
        // Work's Task.Run resolves to the Func overload, so the task it returns is a Task<TResult>
        // and the cast holds.
        return await (Task<TResult>)result;
    }

    /// <summary>
    /// Runs the async method synchronously by trickling down the exceptions to the caller thread.
    /// </summary>
    public static TResult RunSync<TResult>(Func<Task<TResult>> func) => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

    /// <summary>
    /// Runs the async method synchronously by trickling down the exceptions to the caller thread.
    /// </summary>
    public static void RunSync(Func<Task> func) => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
}
