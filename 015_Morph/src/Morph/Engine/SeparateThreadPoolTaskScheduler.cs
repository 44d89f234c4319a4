using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amib.Threading;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    /// A Thread-pool task scheduler.
    [global::System.Serializable]
    public partial class SeparateThreadPoolTaskScheduler : TaskScheduler, global::System.IDisposable
    {
        internal SmartThreadPool threadPool;
        /// The existing delegate that can be used to queue long running tasks onto dedicated threads.
        internal ParameterizedThreadStart s_longRunningThreadWork;
        ///
        /// Initialization flag
        ///
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int initCount;
        /// Attempts to execute a task on the current thread
        internal void ExecuteTask(Task task)
        {
            // Every entry point refuses to run until initCount reaches 1, so FailInit throws
            // instead of letting a half-constructed scheduler touch threadPool.
            if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

            base.TryExecuteTask(task);
        }

        ///
        /// Gets the number of tasks waiting for execution on the dedicated thread-pool.
        ///
        public int TaskQueueLength
        {
            get
            {
                if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                    global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

                // Counts only work items waiting in the pool; long-running tasks on their own
                // threads never appear here.
                return threadPool.WaitingCallbacks;
            }
        }

        /// Queues a task to the scheduler.
        /// The task to be queued.
        protected override void QueueTask(Task task)
        {
            if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

            TaskCreationOptions options = task.CreationOptions;

            // Only the LongRunning flag matters; other creation options still go to the pool.
            if ((options & TaskCreationOptions.LongRunning) == TaskCreationOptions.LongRunning)
            {
                // Create a new dedicated thread for the task.

                Thread dedicatedThread = new Thread(s_longRunningThreadWork);
                // Background threads do not keep the process alive after foreground threads end.
                dedicatedThread.IsBackground = true;
                dedicatedThread.Start(task);
            }
            else
            {
                // The task is not a long running (slow) task, then queue it to the scheduler.

                threadPool.QueueWorkItem(new Func<Task, Unit>(ExecuteQueuedTask), task, WorkItemPriority.Normal);
            }
        }

        /// Runs the provided task on the current thread if possible.
        /// A task to be executed.
        /// Whether the task was previously queued; a queued task,
        /// or a call from a thread-pool thread, is not run inline.
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

            // A queued task is left to the worker that already holds it rather than also run here.
            if (taskWasPreviouslyQueued)
            {
                return false;
            }
            else if (Thread.CurrentThread.IsThreadPoolThread)
            {
                // Threads from the runtime's pool never run tasks inline; the caller waits
                // instead.
                return false;
            }
            else
            {
                ExecuteTask(task);
                return true;
            }
        }

        /// Gets the tasks scheduled for this scheduler.
        /// This method always returns an empty list.
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

            // Reports no tasks even while work is queued, so debuggers see an empty list.
            return new Task[0];
        }

        void global::System.IDisposable.Dispose()
        {
            if (global::System.Threading.Volatile.Read(ref initCount) < 1)
                global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();

            Dispose(true);
        }

        internal void Dispose(bool disposing)
        {
            // Dispose(false) releases nothing; only the explicit path disposes the pool.
            if (disposing)
            {
                threadPool.Dispose();
                return;
            }
        }
    }
}
