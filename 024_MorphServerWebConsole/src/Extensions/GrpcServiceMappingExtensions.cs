/*
 * Maps ten gRPC service classes onto the endpoint route builder in one call, so startup exposes
 * all of the agent-facing RPC controllers together.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

namespace Morph.Server.WebConsole.Extensions;

public static class GrpcServiceMappingExtensions
{
    /// <summary>
    /// MapGrpcService needs the gRPC services registered with AddGrpc beforehand, or mapping throws
    /// at startup.
    /// </summary>
    public static void MapGrpcDispatcherServices( this IEndpointRouteBuilder endpoints )
    {
        endpoints.MapGrpcService<AgentDispatcherGrpcService>();
        endpoints.MapGrpcService<AgentDispatcherRunSessionReporting>();
        endpoints.MapGrpcService<MutableStateRPCController>();
        endpoints.MapGrpcService<SharedMemoryRPCController>();
        endpoints.MapGrpcService<TriggersRPCController>();
        endpoints.MapGrpcService<AgentLoggingRPCController>();
        endpoints.MapGrpcService<AgentCatalogOperationsRpcController>();
        endpoints.MapGrpcService<AgentDispatcherStreamingRpcController>();
        endpoints.MapGrpcService<AgentDispatcherFetchStreamRPCController>();
        endpoints.MapGrpcService<AgentAuthRpcController>();
    }
}
