/*
 * Reports run session provider events for the in-process agent by wrapping each one with the
 * agent's fixed InstanceId. The wrapped event is enqueued on the orchestrator's mailbox, just as
 * the session-level progress class does.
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
    public class InProcAgentRunSessionProviderProgress : RunSessionProviderProgressBase
    {
        private readonly IAgentsOrchestratorMailBox agentsOrchestratorMailBox;

        public InProcAgentRunSessionProviderProgress(IAgentsOrchestratorMailBox agentsOrchestratorMailBox)
        {
            this.agentsOrchestratorMailBox = agentsOrchestratorMailBox;
        }

        protected override async Task ProcessHandler(RunSessionProviderEvent @event)
        {
            // The handler completes only when the mailbox's EnqueueAsync for the wrapped provider
            // event completes.
            await agentsOrchestratorMailBox.EnqueueAsync(new AgentRunSessionProviderEvent(InProcComputingAgentBridge.InstanceId, @event));
        }
    }
}
