using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// A message of a trigger's executor with the key of the executor that sent it (an F# record).
    /// </summary>
    [Serializable]
    public sealed class HostedExecutorMessageEnvelope
    {
        public HostedExecutorMessageEnvelope(TriggerExecutorInstanceKey hostedExecutorId, HostedExecutorMessage payload)
        {
            this.HostedExecutorId = hostedExecutorId;
            this.Payload = payload;
        }

        public TriggerExecutorInstanceKey HostedExecutorId { get; }

        public HostedExecutorMessage Payload { get; }
    }
}
