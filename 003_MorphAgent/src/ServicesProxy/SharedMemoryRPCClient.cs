/*
 * Client proxy for ISharedMemoryRPCController on the named pipe at the given URI. It uses
 * LargeBufferedNetNamedPipeBinding and attaches a CProcessAuthenticationBehavior to the factory
 * endpoint when the proxy is constructed.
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
    public class SharedMemoryRPCClient : ProxyClientBase<ISharedMemoryRPCController>
    {
        public SharedMemoryRPCClient(Uri pipeAddress) :
            base(new ServiceEndpoint(ContractDescription.GetContract(typeof(ISharedMemoryRPCController)),
                                new LargeBufferedNetNamedPipeBinding(),
                                new EndpointAddress(pipeAddress)))
        {
            this.ChannelFactory.Endpoint.Behaviors.Add(
                                new CProcessAuthenticationBehavior());
        }
    }
}
