/*
 * Client proxy for the dispatcher's IAgentDispatcherFetchStreamRPCController contract on a named
 * pipe at the given URI. Its streamed binding matches the agent's own streaming host in
 * AgentServiceHost: one-hour send and receive timeouts, a 65,536-byte buffer, up to 1000
 * connections and messages up to 200,000,000,000 bytes. It adds an explicit 60-second open
 * timeout.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.ServiceModel;
using System.ServiceModel.Description;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.Classes.Class;
using Morph.AgentContracts.RPCContracts.AgentMessages;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;

namespace Morph.Agent.ServicesProxy
{
    public class AgentDispatcherFetchStreamRPCControllerProxy : ProxyClientBase<IAgentDispatcherFetchStreamRPCController>
    {
        public AgentDispatcherFetchStreamRPCControllerProxy(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentDispatcherFetchStreamRPCController)),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = TimeSpan.FromHours(1),
                    ReceiveTimeout = TimeSpan.FromHours(1),
                    MaxBufferSize = 65536,
                    MaxReceivedMessageSize = 200000000000,
                    MaxConnections = 1000,
                    OpenTimeout = TimeSpan.FromSeconds(60)
                },
                new EndpointAddress(pipeAddress))
            )
        {
            // The behavior is attached to the channel factory's endpoint inside the constructor,
            // so it is present from the proxy's first use. Security mode None leaves the pipe
            // binding without transport security of its own.
            this.ChannelFactory.Endpoint.Behaviors.Add(
                new CProcessAuthenticationBehavior());
        }
    }
}
