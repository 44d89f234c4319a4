/*
 * Rejects every incoming gRPC call, in any of the four call shapes, whose x-agent-session header
 * does not hold an accepted session token. Each override validates first and only then calls the
 * continuation, so the service method never runs for a rejected call.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.Agent.Authentication;
using Morph.AgentContracts.Authentication;


namespace Morph.Agent.Grpc.Interceptors;

/// <summary>
/// gRPC interceptor that validates all incoming RPC requests from the dispatcher
/// using a session token sent in the <c>x-agent-session</c> metadata header.
/// Every request must carry a valid token;
/// otherwise the request is rejected with <see cref="StatusCode.Unauthenticated"/>.
/// </summary>
public class AgentSessionValidationInterceptor : Interceptor
{
    private readonly IAgentSessionValidator _sessionValidator;

    public AgentSessionValidationInterceptor(IAgentSessionValidator sessionValidator)
    {
        _sessionValidator = sessionValidator;
    }

    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request,
        ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        ValidateSession(context);
        return await continuation(request, context);
    }

    public override async Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        ServerCallContext context,
        ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        // For streaming calls validation happens once, before any message is read from or written
        // to the streams.
        ValidateSession(context);
        return await continuation(requestStream, context);
    }

    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(
        TRequest request,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ValidateSession(context);
        await continuation(request, responseStream, context);
    }

    public override async Task DuplexStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ValidateSession(context);
        await continuation(requestStream, responseStream, context);
    }

    private void ValidateSession(ServerCallContext context)
    {
        var token = default(SessionToken);
        // The validator is consulted only when the header value parses, and the short-circuit
        // skips it otherwise. A parse failure and a rejected token both produce the same
        // Unauthenticated status and message, so the client cannot tell them apart.
        if (!SessionToken.TryFromHexString(context.RequestHeaders.GetValue("x-agent-session"), out token) ||
            !_sessionValidator.ValidateSession(token))
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "Invalid or missing session token"));
        }
    }
}
