using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    /// <summary>
    /// Unbounded queue of agent events with one consumer, on the shared mailbox base.
    /// </summary>
    public sealed class AgentsOrchestratorMailBox : MailboxServiceBase<AgentEvent>, IAgentsOrchestratorMailBox
    {
        public AgentsOrchestratorMailBox(IEventBusPipe<MailboxServiceBase<AgentEvent>> eventBusPipe)
            : base(eventBusPipe)
        {
        }
    }
}
