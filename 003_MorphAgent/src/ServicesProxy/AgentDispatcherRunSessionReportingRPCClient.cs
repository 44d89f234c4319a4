/*
 * Client proxy for the dispatcher's IAgentDispatcherRunSessionReportingRPCController contract on
 * the named pipe at the given URI, with a CProcessAuthenticationBehavior added to the factory
 * endpoint.
 */
using System;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.Classes.Class;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Morph.Agent.ServicesProxy
{
    public class AgentDispatcherRunSessionReportingRPCClient : ProxyClientBase<IAgentDispatcherRunSessionReportingRPCController>
    {
        /// <summary>
        /// The plain NetNamedPipeBinding keeps WCF defaults: buffered transfer, a one-minute send
        /// timeout and a 65,536-byte limit on received messages.
        /// </summary>
        public AgentDispatcherRunSessionReportingRPCClient(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentDispatcherRunSessionReportingRPCController)),
                                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                new EndpointAddress(pipeAddress)))
        {
            this.ChannelFactory.Endpoint.Behaviors.Add(
                                new CProcessAuthenticationBehavior());
        }
    }
}
