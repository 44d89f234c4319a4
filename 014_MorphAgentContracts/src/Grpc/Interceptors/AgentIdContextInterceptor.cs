/*
 * Server-side gRPC interceptor that covers all four call shapes the same way. Before the service
 * method runs, it checks the x-agent-id and x-agent-session request headers and stores the
 * validated agent id in AgentContextAccessor.CurrentAgentId. It resets that value to null once the
 * method finishes.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.Grpc.Context;

namespace Morph.AgentContracts.Grpc.Interceptors;

/// <summary>
/// gRPC interceptor that extracts x-agent-id from incoming request headers
/// and populates AgentContextAccessor.CurrentAgentId for service method access.
/// </summary>
public class AgentIdContextInterceptor : Interceptor
{
    /// <summary>
    /// Session store that maps a session token to the agent id the session belongs to.
    /// </summary>
    private readonly IRemoteAgentsSessions remoteAgentsSessions;

    public AgentIdContextInterceptor(IRemoteAgentsSessions remoteAgentsSessions)
    {
        this.remoteAgentsSessions = remoteAgentsSessions;
    }

    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request,
        ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        ExtractAndSetAgentId(context);
        try
        {
            return await continuation(request, context);
        }
        finally
        {
            // Runs even when the handler throws, so a validated id never outlives the call that
            // set it.
            AgentContextAccessor.CurrentAgentId = null;
        }
    }

    public override async Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        ServerCallContext context,
        ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ExtractAndSetAgentId(context);
        try
        {
            return await continuation(requestStream, context);
        }
        finally
        {
            AgentContextAccessor.CurrentAgentId = null;
        }
    }

    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(
        TRequest request,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        // For streaming calls the id stays set while the continuation runs, which covers every
        // read and write on the streams.
        ExtractAndSetAgentId(context);
        try
        {
            await continuation(request, responseStream, context);
        }
        finally
        {
            AgentContextAccessor.CurrentAgentId = null;
        }
    }

    public override async Task DuplexStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ExtractAndSetAgentId(context);
        try
        {
            await continuation(requestStream, responseStream, context);
        }
        finally
        {
            AgentContextAccessor.CurrentAgentId = null;
        }
    }

    private void ExtractAndSetAgentId(ServerCallContext context)
    {
        string? sessionTokenString = context.RequestHeaders.GetValue("x-agent-session");
        string? agentIdString = context.RequestHeaders.GetValue("x-agent-id");
        // The checks short-circuit, so the session is validated only when the id header is a Guid
        // and the token parses. A missing header fails its parse. Example: header id A with a
        // valid token for agent B fails the final equality, so the id is null rather than B.
        if (Guid.TryParse(agentIdString, out var agentId) &&
            SessionToken.TryFromHexString( sessionTokenString, out var sessionToken) &&
            remoteAgentsSessions.TryValidateSession(sessionToken, out var remoteAgentId) &&
            agentId == remoteAgentId)
        {
            AgentContextAccessor.CurrentAgentId = remoteAgentId;
        }
        else
        {
            // A failed check does not reject the call; the handler still runs, seeing only a null
            // id.
            AgentContextAccessor.CurrentAgentId = null;
        }
    }
}
