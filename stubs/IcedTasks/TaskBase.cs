// Stand-in for the IcedTasks library (F# computation expressions for tasks), which NuGet does not
// serve here. The server's compiled task state machines only name the namespace and keep their
// state in TaskBase.TaskBaseStateMachineData (the result and the method builder); that is all this
// file gives.
namespace IcedTasks
{
    public static class TaskBase
    {
        /// <summary>
        /// The data of a resumable task state machine: the result it produces and the builder of the
        /// task (or value task) it completes.
        /// </summary>
        public struct TaskBaseStateMachineData<T, TBuilder>
        {
            public T Result;

            public TBuilder MethodBuilder;
        }
    }
}
