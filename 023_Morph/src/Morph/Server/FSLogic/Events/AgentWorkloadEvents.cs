using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // What the worker memory workload watcher raises when a memory rule of a worker is triggered or
    // released; the workload management hub acts on the rule and its context.

    /// <summary>A change of the memory workload rules of the workers.</summary>
    [Serializable]
    public abstract class AgentWorkloadEventBase : EventBaseWithInitiator
    {
        protected AgentWorkloadEventBase()
        {
        }

        protected AgentWorkloadEventBase(InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
        }
    }

    public partial class AgentWorkloadRuleTriggeredEvent
    {
        public AgentWorkloadRuleTriggeredEvent(InitiatorContext initiatorContext, AgentWorkloadTriggeredRule triggered)
            : base(initiatorContext)
        {
            this.triggered = triggered;
        }

        public AgentWorkloadTriggeredRule Triggered => this.triggered;
    }

    public partial class AgentWorkloadRuleReleasedEvent
    {
        public AgentWorkloadRuleReleasedEvent(InitiatorContext initiatorContext, AgentWorkloadTriggeredRule released)
            : base(initiatorContext)
        {
            this.released = released;
        }

        public AgentWorkloadTriggeredRule Released => this.released;
    }
}
