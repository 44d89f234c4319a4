using System;

namespace Morph.AgentContracts.Helpers
{
    /// <summary>
    /// Builds the named-pipe addresses by which agents and the dispatcher reach each other's services.
    /// </summary>
    public interface INamedPipeUriBuilder
    {
        Uri BuidAgentStreamingUri(Guid instanceId);
        Uri BuidAgentWcfHostUri(Guid instanceId, string section = null);
        Uri BuidDispatherWcfHostUri(Guid dispatcherId);
        Uri BuildRunSessionReportingUri(Guid dispatcherId);
        Uri BuildAgentToDispatcherLogEventReportingUri(Guid dispatcherId);
        Uri BuildDispatcherMutableStateUri(Guid dispatcherId);
        Uri BuildDispatcherSharedMemoryUri(Guid dispatcherId);
        Uri BuildDispatcherTriggersUri(Guid dispatcherId);
        Uri BuildDispatcherCatalogUri(Guid dispatcherId);
        Uri BuildDispatcherStreamingUri(Guid dispatcherId);
        Uri BuildDispatcherFetchStreamingUri(Guid dispatcherId);
    }
}
