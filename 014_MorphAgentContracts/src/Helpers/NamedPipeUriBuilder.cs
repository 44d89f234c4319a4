/*
 * Builds the local net.pipe addresses that agents and the dispatcher listen on. Agent addresses
 * sit under one fixed root segment followed by the instance Guid. Dispatcher addresses sit under a
 * different root, followed by the dispatcher Guid and a D segment. Each method then appends its
 * own endpoint name, so both ends must call the same method with the same Guid to reach each
 * other.
 */
using System;

namespace Morph.AgentContracts.Helpers
{
    public class NamedPipeUriBuilder : INamedPipeUriBuilder
    {
        public Uri BuidAgentStreamingUri(Guid instanceId)
        {
            // The D format writes 32 lowercase hex digits in hyphen-separated groups without
            // braces, so a given Guid always yields the same path segment.
            return new Uri($"net.pipe://localhost/FCE1E121-46DB-430D-AEFC-17824A07D808/{instanceId:D}/Streaming");
        }

        /// <summary>
        /// A null section gives the bare Host address; any other value is added as one more
        /// segment, e.g. section "Jobs" gives .../{instanceId}/Host/Jobs.
        /// </summary>
        public Uri BuidAgentWcfHostUri(Guid instanceId, string section = null)
        {
            return section != null
                ? new Uri($"net.pipe://localhost/FCE1E121-46DB-430D-AEFC-17824A07D808/{instanceId:D}/Host/{section}")
                : new Uri($"net.pipe://localhost/FCE1E121-46DB-430D-AEFC-17824A07D808/{instanceId:D}/Host");
        }

        public Uri BuidDispatherWcfHostUri(Guid dispatcherId)
        {
            // Uses the dispatcher root and the extra D segment, so this Host address never
            // collides with an agent's Host address even for equal Guids.
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/Host");
        }

        public Uri BuildRunSessionReportingUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/RunSessionsReporting");
        }

        public Uri BuildAgentToDispatcherLogEventReportingUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/LogEventReporting");
        }

        public Uri BuildDispatcherMutableStateUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/MutableState");
        }

        public Uri BuildDispatcherSharedMemoryUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/SharedMemory");
        }

        public Uri BuildDispatcherTriggersUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/Triggers");
        }

        public Uri BuildDispatcherCatalogUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/Catalog");
        }

        public Uri BuildDispatcherStreamingUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/Streaming");
        }

        public Uri BuildDispatcherFetchStreamingUri(Guid dispatcherId)
        {
            return new Uri($"net.pipe://localhost/2C4FE6E7-C3B6-428C-A8AD-CB04B986AB75/{dispatcherId:D}/D/FetchStreaming");
        }
    }
}
