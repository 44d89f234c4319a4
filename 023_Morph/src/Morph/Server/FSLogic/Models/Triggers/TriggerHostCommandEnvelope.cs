using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// A command for the trigger host with the leased worker (computing agent) whose trigger host
    /// is to run it (an F# record).
    /// </summary>
    [Serializable]
    public sealed class TriggerHostCommandEnvelope
    {
        public TriggerHostCommandEnvelope(ILeasedTriggerWorker worker, TriggerHostCommandData commandData)
        {
            this.Worker = worker;
            this.CommandData = commandData;
        }

        public ILeasedTriggerWorker Worker { get; }

        public TriggerHostCommandData CommandData { get; }
    }
}
