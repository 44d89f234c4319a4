using System;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A run session event an agent reported.
    /// </summary>
    public class AgentRunSessionReportEvent : AgentEvent
    {
        public AgentRunSessionReportEvent(Guid agentInstanceId, RunSessionEvent runSessionEvent)
            : base(agentInstanceId)
        {
            RunSessionEvent = runSessionEvent;
        }

        public RunSessionEvent RunSessionEvent { get; }
    }
}
