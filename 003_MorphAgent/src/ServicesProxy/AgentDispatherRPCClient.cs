/*
 * Client proxy for the dispatcher's IAgentDispatcherRPCController contract on the named pipe at
 * the given URI, with a CProcessAuthenticationBehavior on its factory endpoint.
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
    public class AgentDispatherRPCClient : ProxyClientBase<IAgentDispatcherRPCController>
    {
        public AgentDispatherRPCClient(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentDispatcherRPCController)),
                                new LargeBufferedNetNamedPipeBinding(),
                                new EndpointAddress(pipeAddress)))
        {
            this.ChannelFactory.Endpoint.Behaviors.Add(
                                new CProcessAuthenticationBehavior());
        }
    }
}
