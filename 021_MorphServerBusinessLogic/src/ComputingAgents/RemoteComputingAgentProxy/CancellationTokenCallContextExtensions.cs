/*
 * Wraps a CancellationToken in a protobuf-net.Grpc CallContext, so an RPC call made with that
 * context is tied to the token and can be cancelled through it.
 */
using System.Threading;
using Grpc.Core;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    public static class CancellationTokenCallContextExtensions
    {
        public static CallContext AsCallContext(this CancellationToken cancellationToken)
        {
            // Only the cancellation token is set on the call options; deadline and headers keep
            // their defaults.
            var callOptions = new CallOptions(cancellationToken: cancellationToken);
            return new CallContext(callOptions);
        }
    }
}
