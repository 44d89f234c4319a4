/*
 * Client proxy for ITriggersRPCController on the named pipe at the given URI. It uses a default
 * NetNamedPipeBinding without transport security and adds a CProcessAuthenticationBehavior to the
 * factory endpoint.
 */
using System;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Morph.Agent.ServicesProxy
{
    public class AgentTriggerHostMessageRPCClient : ProxyClientBase<ITriggersRPCController>
    {
        public AgentTriggerHostMessageRPCClient(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(ITriggersRPCController)),
                                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                new EndpointAddress(pipeAddress)))
        {
            this.ChannelFactory.Endpoint.Behaviors.Add(
                                new CProcessAuthenticationBehavior());
        }
    }
}
