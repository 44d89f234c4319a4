namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// The stage an agent reports of itself, one case per stage message the agent sends.
    /// </summary>
    public abstract class AgentReportedStage
    {
        public sealed class ReadyToInitialize : AgentReportedStage
        {
        }

        public sealed class ShuttingDown : AgentReportedStage
        {
        }

        public sealed class WaitingToComplection : AgentReportedStage
        {
        }
    }
}
