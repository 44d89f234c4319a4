using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

/// <summary>
/// Sends run-session events to the reporting service, retrying until each one is delivered or
/// the client pool is disposed.
/// </summary>
internal class RemoteAgentRunSessionProgress : RunSessionProgressBase
{
    private readonly IAgentRunSessionStateReporingService agentRunSessionStateReporingService;

    public RemoteAgentRunSessionProgress(IAgentRunSessionStateReporingService agentRunSessionStateReporingService)
    {
        this.agentRunSessionStateReporingService = agentRunSessionStateReporingService;
    }

    protected override async Task ProcessHandler(RunSessionEvent @event)
    {
        // Retries with no limit and no cancellation, so an event is never dropped, but a service
        // that keeps failing blocks this handler forever; a disposed client pool
        // (ObjectDisposedException) ends it.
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
            catch(Exception)
            {
            }
            // A fixed 100 ms pause between attempts, with no backoff.
            await Task.Delay(100);
        }
    }
}
