/*
 * Client proxy for IMutableStateRPCController on the named pipe at the given URI. It uses
 * LargeBufferedNetNamedPipeBinding and attaches a CProcessAuthenticationBehavior to the factory
 * endpoint in the constructor.
 */
using System;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Morph.Agent.ServicesProxy
{
    public class MutableStateRPCClient : ProxyClientBase<IMutableStateRPCController>
    {
        public MutableStateRPCClient(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IMutableStateRPCController)),
                                new LargeBufferedNetNamedPipeBinding(),
                                new EndpointAddress(pipeAddress)))
        {
            this.ChannelFactory.Endpoint.Behaviors.Add(
                                new CProcessAuthenticationBehavior());
        }
    }
}
