/*
 * Declares the code-first gRPC service for controlling an agent: initialization, soft and full
 * shutdown, running requests, cancelling a distributed job and configuring outgoing SSL. Every
 * call returns a plain Task, so callers learn only whether it completed or failed, with no result
 * value.
 */
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/agent")]
[ServiceContract]
public interface IAgentManagementRPCController
{
    [OperationContract]
    Task Initialize(AgentInitializationDto dto, CallContext context = default);

    [OperationContract]
    Task SoftShutdown(SoftShutdownRequestDto request, CallContext context = default);

    [OperationContract]
    Task Shutdown(ShutdownRequestDto request, CallContext context = default);

    [OperationContract]
    Task Run(RunRequestDto request, CallContext context = default);

    [OperationContract]
    Task CancelDistributedJob(DistributedJobIdentifierDto dto, CallContext context = default);
    
    [OperationContract]
    Task ConfigureOutgoingSsl(OutgoingSslSettingsDto outgoingSslSettingsDto, CallContext context = default);
}
