using System;
using System.Threading;
using System.Threading.Tasks;
using Amib.Threading;

/// <summary>
/// The scheduler's start: a pool of its own with at most maxThreads threads; a long-running task
/// gets a thread of its own (TaskThreadStart).
/// </summary>
internal sealed partial class SmartThreadPoolTaskScheduler
{
    /// <summary>Milliseconds an idle pool thread waits for work before it ends.</summary>
    internal const int IdleTimeout = 60000;

    internal SmartThreadPoolTaskScheduler(int maxThreads)
    {
        Pool = new SmartThreadPool(IdleTimeout, maxThreads);
        var self = new Boxes.ValueHolder(this);
        TaskThreadStart = task => self.RunTask((Task)task);
        Volatile.Write(ref InitLevel, 1);
    }
}

internal static partial class Boxes
{
    internal sealed partial class ValueHolder
    {
        /// <summary>Runs a task the pool (or a long-running task's own thread) took.</summary>
        internal Microsoft.FSharp.Core.Unit RunTask(Task task)
        {
            Source.ExecuteTask(task);
            return null;
        }
    }
}
