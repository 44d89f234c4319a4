/*
 * Adapts SeparateThreadPoolTaskScheduler.ExecuteTask to two callback shapes: an object-state
 * callback and an F# function returning Unit.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Engine;

namespace LicensingHelpers
{
    internal static class SchedulerHelpers
    {
        internal sealed class SchedulerContinuation
        {
            /// <summary>
            /// Read through the reference at call time, so the scheduler may be stored into it
            /// after this object is built, but it must be there before ContinueTask runs.
            /// </summary>
            public FSharpRef<SeparateThreadPoolTaskScheduler> self;

            public SchedulerContinuation(FSharpRef<SeparateThreadPoolTaskScheduler> self)
            {
                this.self = self;
            }

            internal void ContinueTask(object state)
            {
                // The state must be a Task; anything else throws InvalidCastException.
                Task task = (Task)state;
                self.contents.ExecuteTask(task);
            }
        }

        internal sealed class SchedulerTaskAction
        {
            public SeparateThreadPoolTaskScheduler scheduler;

            public SchedulerTaskAction(SeparateThreadPoolTaskScheduler scheduler)
            {
                this.scheduler = scheduler;
            }

            internal Unit RunTask(Task task)
            {
                scheduler.ExecuteTask(task);
                // null is the F# Unit value as seen from C#.
                return null;
            }
        }
    }
}
