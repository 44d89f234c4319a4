/*
 * Reports run session progress for the in-process agent by forwarding each event to the
 * orchestrator's mailbox. Each event is tagged with the agent's fixed InstanceId, so handlers can
 * attribute it without any per-session id.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy
{
    /// <summary>
    /// For the In Proc agent, no need to for multiple sessions
    /// </summary>
    public class InProcAgentRunSessionProgress : RunSessionProgressBase
    {
        private readonly IAgentsOrchestratorMailBox agentsOrchestratorMailBox;

        public InProcAgentRunSessionProgress(IAgentsOrchestratorMailBox agentsOrchestratorMailBox)
        {
            this.agentsOrchestratorMailBox = agentsOrchestratorMailBox;
        }

        protected override async Task ProcessHandler(RunSessionEvent @event)
        {
            // The handler completes only when the mailbox's EnqueueAsync for the wrapped event
            // completes.
            await agentsOrchestratorMailBox.EnqueueAsync(new AgentRunSessionReportEvent(InProcComputingAgentBridge.InstanceId, @event));
        }
    }
}
