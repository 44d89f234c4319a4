/*
 * Forwards each provider-level run session event to the reporting service, retrying the same event
 * until the report goes through.
 */
using System;
using System.Threading.Tasks;
using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Agent.Services
{
    internal class RemoteAgentRunSessionProviderProgress : RunSessionProviderProgressBase
    {
        private readonly IAgentRunSessionStateReporingService agentRunSessionStateReporingService;

        public RemoteAgentRunSessionProviderProgress(IAgentRunSessionStateReporingService agentRunSessionStateReporingService)
        {
            this.agentRunSessionStateReporingService = agentRunSessionStateReporingService;
        }

        protected override async Task ProcessHandler(RunSessionProviderEvent @event)
        {
            while (true)
            {
                try
                {
                    await agentRunSessionStateReporingService.Report(@event);
                    // Only a Report call that completes without throwing leaves the loop.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // ObjectDisposedException stops the retries and propagates. Every other
                    // exception is swallowed and followed by a 100 ms pause, with no cap on
                    // attempts.
                    throw;
                }
                catch (Exception)
                {
                    await Task.Delay(100);
                }
            }
        }
    }
}
