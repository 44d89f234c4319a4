/*
 * Adapts a SmartThreadPool into a TaskScheduler. Ordinary tasks are queued as pool work items at
 * normal priority, long-running tasks get their own background thread, and inline execution is
 * allowed only for tasks not yet queued and called off thread-pool threads. Every member first
 * checks InitLevel and calls FailInit while it is below 1, so Pool and TaskThreadStart must be set
 * and InitLevel raised before the scheduler is used.
 */
using Amib.Threading;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

[Serializable]
internal sealed partial class SmartThreadPoolTaskScheduler : System.Threading.Tasks.TaskScheduler, System.IDisposable
{
    internal SmartThreadPool Pool;
    internal ParameterizedThreadStart TaskThreadStart;
    /// <summary>
    /// Must reach 1 before any member is used; it is read with Volatile.Read so other threads see
    /// the published value.
    /// </summary>
    internal int InitLevel;

    internal void ExecuteTask(Task v)
    {
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        base.TryExecuteTask(v);
    }

    internal int QueuedCount()
    {
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        return Pool.WaitingCallbacks;
    }

    #region  Task Scheduler Inheritage

    protected override void QueueTask(Task v)
    {
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

        TaskCreationOptions ad = v.CreationOptions;
        if ((ad & TaskCreationOptions.LongRunning) == TaskCreationOptions.LongRunning) // long-running tasks get a dedicated background thread
        {
            Thread @as = new Thread(TaskThreadStart);
            @as.IsBackground = true;
            @as.Start(v);
            return;
        }

        // The task is passed to the pool as the work item's state argument.
        Pool.QueueWorkItem(new Func<Task, Microsoft.FSharp.Core.Unit>(new Boxes.ValueHolder(this).RunTask), v, WorkItemPriority.Normal);
    }

    protected override bool TryExecuteTaskInline(Task v, bool ad)
    {
        SmartThreadPoolTaskScheduler @as = this;
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        // ad is the previously-queued flag; the scheduler declines when it is set or when called
        // on a thread-pool thread.
        if (ad || Thread.CurrentThread.IsThreadPoolThread) return false;
        @as.ExecuteTask(v);
        return true;
    }

    protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks()
    {
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        // Reports no scheduled tasks, whatever the pool holds.
        return new Task[] { };
    }

    void System.IDisposable.Dispose()
    {
        if (Volatile.Read(ref InitLevel) < 1) Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        DisposePool(true);
    }


    #endregion


    #region  Dispose Pattern

    internal void DisposePool(bool v)
    {
        // Only a true argument disposes the pool; false does nothing.
        if (v)
        {
            Pool.Dispose();
        }
        return;
    }
    #endregion

}
