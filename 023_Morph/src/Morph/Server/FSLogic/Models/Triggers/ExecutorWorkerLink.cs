using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Which worker runs a trigger's executor (an F# record, read by its compiled field names): the
    /// leased worker the commands for the executor go to, and the executor's key.
    /// </summary>
    [Serializable]
    public sealed class ExecutorWorkerLink
    {
        internal readonly ILeasedTriggerWorker etd;

        internal readonly TriggerExecutorInstanceKey ete;

        public ExecutorWorkerLink(ILeasedTriggerWorker worker, TriggerExecutorInstanceKey executorInstanceKey)
        {
            this.etd = worker;
            this.ete = executorInstanceKey;
        }
    }
}
