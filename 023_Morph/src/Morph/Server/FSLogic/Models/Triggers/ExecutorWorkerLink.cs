using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Which worker runs a trigger's executor (an F# record): the
    /// leased worker the commands for the executor go to, and the executor's key.
    /// </summary>
    [Serializable]
    public sealed class ExecutorWorkerLink
    {
        internal readonly ILeasedTriggerWorker worker;

        internal readonly TriggerExecutorInstanceKey executorInstanceKey;

        public ExecutorWorkerLink(ILeasedTriggerWorker worker, TriggerExecutorInstanceKey executorInstanceKey)
        {
            this.worker = worker;
            this.executorInstanceKey = executorInstanceKey;
        }
    }
}
