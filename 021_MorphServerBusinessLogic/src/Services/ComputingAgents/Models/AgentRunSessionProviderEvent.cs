using System;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// An event of an agent's run session provider, as the agent reported it.
    /// </summary>
    public class AgentRunSessionProviderEvent : AgentEvent
    {
        public AgentRunSessionProviderEvent(Guid agentInstanceId, RunSessionProviderEvent runSessionProviderEvent)
            : base(agentInstanceId)
        {
            RunSessionProviderEvent = runSessionProviderEvent;
        }

        public RunSessionProviderEvent RunSessionProviderEvent { get; }
    }
}
