/*
 * Client proxy for the dispatcher's IAgentDispatcherStreamingRPCController contract on a named
 * pipe at the given URI. It uses a streamed binding with one-hour timeouts, a 65,536-byte buffer
 * and a 200,000,000,000-byte message limit. Unlike the fetch-stream proxy, it leaves OpenTimeout
 * at the WCF default of one minute.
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
    public class AgentDispatcherIncomingStreamingRPCControllerProxy : ProxyClientBase<IAgentDispatcherStreamingRPCController>
    {
        public AgentDispatcherIncomingStreamingRPCControllerProxy(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentDispatcherStreamingRPCController)),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = TimeSpan.FromHours(1),
                    ReceiveTimeout = TimeSpan.FromHours(1),
                    MaxBufferSize = 65536,
                    MaxReceivedMessageSize = 200000000000,
                    MaxConnections = 1000
                },
                new EndpointAddress(pipeAddress))
            )
        {
            // The endpoint behavior is attached in the constructor, so every channel created from
            // this factory carries it.
            this.ChannelFactory.Endpoint.Behaviors.Add(
                new CProcessAuthenticationBehavior());
        }
    }
}
