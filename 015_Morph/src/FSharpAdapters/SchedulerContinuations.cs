/*
 * Holds two closures that pass a Task to SeparateThreadPoolTaskScheduler.RunTask. TaskPostAction
 * takes the task as an untyped object and reads the scheduler from a shared reference cell on each
 * call. TaskContinuation holds the scheduler directly and returns unit.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Engine;

#nullable disable
namespace FSharpAdapters
{
  internal static class SchedulerContinuations
  {
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [Serializable]
    internal sealed class TaskPostAction
    {
      public FSharpRef<SeparateThreadPoolTaskScheduler> self;

      public TaskPostAction(FSharpRef<SeparateThreadPoolTaskScheduler> self)
      {
        this.self = self;
      }

      /// <summary>
      /// The cell must already hold the scheduler when a task arrives, because CheckThis raises an
      /// error while it is still null. An argument that is not a Task fails at the cast.
      /// </summary>
      internal void QueueTask(object arg)
      {
        Task task = (Task) arg;
        LanguagePrimitives.IntrinsicFunctions.CheckThis<SeparateThreadPoolTaskScheduler>(this.self.contents).RunTask(task);
      }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [Serializable]
    internal sealed class TaskContinuation
    {
      public SeparateThreadPoolTaskScheduler @this;

      public TaskContinuation(SeparateThreadPoolTaskScheduler @this)
      {
        this.@this = @this;
      }

      internal Unit QueueTaskAndReturnUnit(Task node)
      {
        this.@this.RunTask(node);
        // null is the runtime value of F# unit.
        return null;
      }
    }
  }
}
