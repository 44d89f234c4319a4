using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A message from or about one computing agent, identified by its instance id.
    /// </summary>
    public abstract class AgentEvent : ComputationMessageBase
    {
        protected AgentEvent(Guid agentInstanceId)
        {
            AgentInstanceId = agentInstanceId;
        }

        public Guid AgentInstanceId { get; }
    }
}
