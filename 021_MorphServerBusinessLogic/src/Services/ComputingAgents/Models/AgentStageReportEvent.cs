using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// An agent reported its stage; the stage is null for a stage message of no known kind.
    /// </summary>
    public class AgentStageReportEvent : AgentEvent
    {
        public AgentStageReportEvent(Guid agentInstanceId, AgentReportedStage reportedStage)
            : base(agentInstanceId)
        {
            ReportedStage = reportedStage;
        }

        public AgentReportedStage ReportedStage { get; }
    }
}
