using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

/// <summary>
/// Sends provider-level run-session events to the reporting service, retrying until each one is
/// delivered or the client pool is disposed.
/// </summary>
internal class RemoteAgentRunSessionProviderProgress : RunSessionProviderProgressBase
{
    private readonly IAgentRunSessionStateReporingService agentRunSessionStateReporingService;

    public RemoteAgentRunSessionProviderProgress(IAgentRunSessionStateReporingService agentRunSessionStateReporingService)
    {
        this.agentRunSessionStateReporingService = agentRunSessionStateReporingService;
    }

    protected override async Task ProcessHandler(RunSessionProviderEvent @event)
    {
        // Retries with no limit and no cancellation; every exception but ObjectDisposedException
        // (the client pool is disposed) is swallowed and retried.
        while (true)
        {
            try
            {
                await agentRunSessionStateReporingService.Report(@event);
                break;
            }
            catch (ObjectDisposedException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            // A fixed 100 ms pause between attempts.
            await Task.Delay(100);
        }
    }
}
