/*
 * Declares a gRPC service with a single call that sends a trigger-host command and returns no
 * result value.
 */
using Morph.AgentContracts.RPCModels.Triggers;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/triggers-host")]
[ServiceContract]
public interface ITriggersHostRPCController
{
    [OperationContract]
    Task SendCommand(TriggerHostCommandDataDto triggerHostCommandDataDto, CallContext context = default);
}
