using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    public partial class SeparateThreadPoolTaskScheduler
    {
        /// Runs a task handed over by the pool or by a dedicated long-running thread
        /// (the name the scheduler's continuations call).
        internal void RunTask(Task task)
        {
            ExecuteTask(task);
        }

        /// The work item queued on the pool: runs the task and gives F#'s unit.
        internal Unit ExecuteQueuedTask(Task task)
        {
            RunTask(task);
            return null;
        }
    }
}
