/*
 * WCF client for the main dispatcher contract over a named pipe at the given URI, using
 * LargeBufferedNetNamedPipeBinding.
 */
using System;
using Morph.AgentContracts.Behaviours;
using System.ServiceModel;
using System.ServiceModel.Description;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;

namespace Morph.Agent.ServicesProxy
{
    public class AgentDispatherRPCClient : ProxyClientBase<IAgentDispatcherRPCController>
    {
        public AgentDispatherRPCClient(Uri pipeAddress)
            : base(new ServiceEndpoint(
                ContractDescription.GetContract(typeof(IAgentDispatcherRPCController)),
                new LargeBufferedNetNamedPipeBinding(), new EndpointAddress(pipeAddress)))
        {
            // As with the run-session reporting client, the authentication behavior goes on the
            // endpoint before any Open.
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }
}
