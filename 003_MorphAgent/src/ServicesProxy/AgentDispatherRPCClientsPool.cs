/*
 * Builds and opens the RPC client proxies an agent uses to reach its dispatcher, choosing one
 * client class per contract type. CreateNewClient matches the requested contract T to a concrete
 * client. Each client's endpoint comes from a named pipe URI builder method given the dispatcher
 * id from the agent startup options. The method then opens the client and logs the resulting
 * communication state. It overrides a method of RPCServicesProxyPoolBase, which supplies the
 * disposedValue flag that is checked before any client is built.
 */
using System;
using Microsoft.Extensions.Options;
using Morph.AgentContracts.Helpers;

using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.CSContracts.Logging.Loggers;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;


namespace Morph.Agent.ServicesProxy;

public class AgentDispatherRPCClientsPool : RPCServicesProxyPoolBase, IAgentDispatherRPCClientsPool
{
    private readonly INamedPipeUriBuilder namedPipeUriBuilder ;
    /// <summary>
    /// Value is read on every client creation rather than in the constructor, so each URI uses the
    /// dispatcher id held by the options at that moment.
    /// </summary>
    private readonly IOptions<Morph.Agent.Model.AgentStartupParameters> agentStartupParameters;

    public AgentDispatherRPCClientsPool(INamedPipeUriBuilder namedPipeUriBuilder,
        IOptions<Morph.Agent.Model.AgentStartupParameters> agentStartupParameters)
    {
        this.namedPipeUriBuilder = namedPipeUriBuilder;
        this.agentStartupParameters = agentStartupParameters;
    }

    public override ProxyClientBase<T> CreateNewClient<T>()
    {
        // Once the pool is disposed, no client is created or opened; callers get
        // ObjectDisposedException instead.
        if (disposedValue)
        {
            throw new ObjectDisposedException("ServicesProxyPool");
        }

        ProxyClientBase<T> result = null;
        Wcf.Verbose("CreateNewClient for {serviceName}", typeof(T).Name);

        // Matching uses exact type equality, so an interface that merely derives from one of these
        // contracts is not matched and reaches the NotSupportedException branch. Every branch
        // pairs one contract with one client class and a URI builder method for the same
        // dispatcher id.
        if (typeof(T) == typeof(IAgentDispatcherRPCController))
        {
            result = new AgentDispatherRPCClient(namedPipeUriBuilder
                .BuidDispatherWcfHostUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(IAgentDispatcherRunSessionReportingRPCController))
        {
            result = new AgentDispatcherRunSessionReportingRPCClient(namedPipeUriBuilder
                .BuildRunSessionReportingUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(IAgentLogEventReceiverRPCController))
        {
            result = new AgentLogEventReceiverRPCControllerRPCClient(namedPipeUriBuilder
                    .BuildAgentToDispatcherLogEventReportingUri(agentStartupParameters.Value.AgentDispatcherId)) as
                ProxyClientBase<T>; 
        }
        else if (typeof(T) == typeof(ITriggersRPCController))
        {
            result = new AgentTriggerHostMessageRPCClient(namedPipeUriBuilder
                .BuildDispatcherTriggersUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(IMutableStateRPCController))
        {
            result = new MutableStateRPCClient(namedPipeUriBuilder
                .BuildDispatcherMutableStateUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(ISharedMemoryRPCController))
        {
            result = new SharedMemoryRPCClient(namedPipeUriBuilder
                .BuildDispatcherSharedMemoryUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(IAgentDispatcherStreamingRPCController))
        {
            result = new AgentDispatcherIncomingStreamingRPCControllerProxy(
                    namedPipeUriBuilder.BuildDispatcherStreamingUri(agentStartupParameters.Value.AgentDispatcherId))
                as ProxyClientBase<T>;
        }
        else if (typeof(T) == typeof(IAgentDispatcherFetchStreamRPCController))
        {
            result = new AgentDispatcherFetchStreamRPCControllerProxy(
                    namedPipeUriBuilder
                        .BuildDispatcherFetchStreamingUri(agentStartupParameters.Value.AgentDispatcherId))
                as ProxyClientBase<T>;
        }else if (typeof(T) == typeof(IAgentCatalogOperationsRPCController))
        {
            result = new CatalogOperationsRPCClientProxy(namedPipeUriBuilder.BuildDispatcherCatalogUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
        }
        else
        {
            // An unlisted contract fails here, before any client is constructed or opened.
            throw new NotSupportedException("Not supported contract for agent pooling.");
        }

        Wcf.Verbose("CreateNewClient for {serviceName}: Open()", typeof(T).Name);
        // Open runs synchronously before the client is handed out, so callers receive a client
        // whose connection attempt has already been made.
        result.Open();

        // The client is returned whatever its state; a state other than Opened only produces a
        // warning, so callers that need a live channel must check State themselves.
        if (result.State != System.ServiceModel.CommunicationState.Opened)
        {
            Wcf.Warning("CreateNewClient for {serviceName}: Open() called. State is other than Opened. Current state {state}",
                typeof(T).Name,
                result.State);
        }
        else
        {
            Wcf.Verbose("CreateNewClient for {serviceName}: Open() called. State {state}",
                typeof(T).Name, result.State);
        }

        return result;
    }
}
