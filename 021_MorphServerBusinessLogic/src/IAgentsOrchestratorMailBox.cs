using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic
{
    /// <summary>
    /// The queue of agent events (stage reports, run session reports) for the agents orchestrator.
    /// </summary>
    public interface IAgentsOrchestratorMailBox : IMailboxServiceBase<AgentEvent>
    {
    }
}
