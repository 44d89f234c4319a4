/*
 * WCF client for the dispatcher's run-session reporting contract. It connects over a named pipe at
 * the given URI with pipe security turned off.
 */
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.Behaviours;

namespace Morph.Agent.ServicesProxy
{
    public class AgentDispatcherRunSessionReportingRPCClient : ProxyClientBase<IAgentDispatcherRunSessionReportingRPCController>
    {
        public AgentDispatcherRunSessionReportingRPCClient(Uri pipeAddress)
            : base(new ServiceEndpoint(
                ContractDescription.GetContract(typeof(IAgentDispatcherRunSessionReportingRPCController)),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(pipeAddress)))
        {
            // Added right after construction because endpoint behaviors must be in place before
            // the client is opened, which the pool does next.
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }
}
