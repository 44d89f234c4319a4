/*
 * Adapts F# functions that take unit and return a task into objects whose Invoke accepts a
 * preceding Task, ignores it, and returns the task the stored function makes, in generic and
 * non-generic forms.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace AsyncInterop
{
    internal static class TaskGenerators
    {
        [Serializable]
        internal sealed class TaskGeneratorWrapper<T>
        {
            public FSharpFunc<Unit, Task<T>> taskGenerator;

            public TaskGeneratorWrapper(FSharpFunc<Unit, Task<T>> taskGenerator)
            {
                this.taskGenerator = taskGenerator;
            }

            internal Task<T> Invoke(Task antecedent)
            {
                // F# represents the unit value as null, so this calls the function with its unit
                // argument; the antecedent's result or fault is never read.
                return taskGenerator.Invoke(null);
            }
        }

        [Serializable]
        internal sealed class UnitTaskGeneratorWrapper
        {
            public FSharpFunc<Unit, Task> taskGenerator;

            public UnitTaskGeneratorWrapper(FSharpFunc<Unit, Task> taskGenerator)
            {
                this.taskGenerator = taskGenerator;
            }

            internal Task Invoke(Task antecedent)
            {
                return taskGenerator.Invoke(null);
            }
        }
    }
}
