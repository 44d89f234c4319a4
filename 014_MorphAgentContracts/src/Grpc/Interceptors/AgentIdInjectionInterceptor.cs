using Grpc.Core;
using Grpc.Core.Interceptors;

namespace Morph.AgentContracts.Grpc.Interceptors;

/// <summary>
/// A gRPC client interceptor that adds the agent ID to the metadata of each outgoing call.
/// </summary>
public class AgentIdInjectionInterceptor : Interceptor
{
    private readonly Guid _agentInstanceId;
    private readonly Func<string?>? _sessionTokenProvider;
    private readonly HashSet<string> _anonymousMethods;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentIdInjectionInterceptor"/> class.
    /// </summary>
    /// <param name="agentInstanceId">The agent ID added to each call.</param>
    /// <param name="sessionTokenProvider">Provides the session token added to non-anonymous calls.</param>
    /// <param name="anonymousMethods">Full method names that are called without a session token.</param>
    public AgentIdInjectionInterceptor(
        Guid agentInstanceId,
        Func<string?>? sessionTokenProvider,
        IEnumerable<string>? anonymousMethods)
    {
        _agentInstanceId = agentInstanceId;
        _sessionTokenProvider = sessionTokenProvider;
        // Ordinal matching means method names must match case and spelling exactly; null means no
        // anonymous methods.
        _anonymousMethods = anonymousMethods != null
            ? new HashSet<string>(anonymousMethods, StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);
    }

    /// <inheritdoc />
    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        // Every call kind goes through the same header logic so unary and streaming calls carry
        // the same identity.
        var newContext = AddAgentIdHeader(context);
        return continuation(request, newContext);
    }

    /// <inheritdoc />
    public override TResponse BlockingUnaryCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        BlockingUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        var newContext = AddAgentIdHeader(context);
        return continuation(request, newContext);
    }

    /// <inheritdoc />
    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var newContext = AddAgentIdHeader(context);
        return continuation(newContext);
    }

    /// <inheritdoc />
    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var newContext = AddAgentIdHeader(context);
        return continuation(request, newContext);
    }

    /// <inheritdoc />
    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var newContext = AddAgentIdHeader(context);
        return continuation(newContext);
    }

    /// <summary>
    /// Adds the agent ID to the request headers.
    /// </summary>
    /// <typeparam name="TRequest">The type of the request.</typeparam>
    /// <typeparam name="TResponse">The type of the response.</typeparam>
    /// <param name="context">The client interceptor context.</param>
    /// <returns>A new client interceptor context with the added header.</returns>
    private ClientInterceptorContext<TRequest, TResponse> AddAgentIdHeader<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context)
        where TRequest : class
        where TResponse : class
    {
        // When the caller supplied headers, that same collection gets the entries added, so
        // reusing one CallOptions across calls adds repeated headers.
        var headers = context.Options.Headers ?? [];
        headers.Add("x-agent-id", _agentInstanceId.ToString());
        // With no provider, only x-agent-id is sent, and that happens for every method.
        if (_sessionTokenProvider != null)
        {
            // A missing method or empty name is never treated as anonymous, so a session token is
            // still attached.
            var methodName = context.Method?.FullName;
            if (IsAnonymous(methodName) == false)
            {
                var sessionToken = _sessionTokenProvider();
                 // The provider is read on each call so the latest token is used; a null result
                 // adds no session header.
                 if (sessionToken != null)
                 {
                     headers.Add("x-agent-session", sessionToken);
                 }
            }
        }

        // WithHeaders gives new options, so the caller's other settings such as deadline and
        // cancellation are kept.
        var newOptions = context.Options.WithHeaders(headers);
        var newContext = new ClientInterceptorContext<TRequest, TResponse>(
            context.Method,
            context.Host,
            newOptions);
        return newContext;
    }

    private bool IsAnonymous(string? methodFullName)
    {
        if (string.IsNullOrEmpty(methodFullName) == true)
        { return false; }
        
        return _anonymousMethods.Contains(methodFullName);
    }
}
