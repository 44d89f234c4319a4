using System;

namespace Morph.Server.FSLogic.Models.Triggers.HostedExecution
{
    /// <summary>
    /// What the trigger host needs to build a poller's executor (an F# record): the executor's key and the poller's
    /// configuration.
    /// </summary>
    [Serializable]
    public sealed class PollerSpecification
    {
        public PollerSpecification(TriggerExecutorInstanceKey pollerName, PollerConfiguration pollerType)
        {
            this.PollerName = pollerName;
            this.PollerType = pollerType;
        }

        public TriggerExecutorInstanceKey PollerName { get; }

        public PollerConfiguration PollerType { get; }
    }

    /// <summary>
    /// What the trigger host needs to build a listener's executor (an F# record): the executor's key and the
    /// listener's configuration.
    /// </summary>
    [Serializable]
    public sealed class ListenerSpecification
    {
        public ListenerSpecification(TriggerExecutorInstanceKey listenerName, ListenerConfiguration listenerType)
        {
            this.ListenerName = listenerName;
            this.ListenerType = listenerType;
        }

        public TriggerExecutorInstanceKey ListenerName { get; }

        public ListenerConfiguration ListenerType { get; }
    }
}
