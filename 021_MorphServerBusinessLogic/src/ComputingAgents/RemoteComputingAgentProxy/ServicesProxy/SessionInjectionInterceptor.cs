/*
 * A gRPC client interceptor that adds the agent's session token as an x-agent-session header to
 * every outgoing call, whether unary or streaming, blocking or async. Each override passes its
 * context through AddSessionHeader and continues with the rebuilt context. The token is looked up
 * on every call in the sessions registry, using the agent instance id given at construction.
 */
using System;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.AgentContracts.Authentication;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy
{
    public class SessionInjectionInterceptor : Interceptor
    {
        private readonly IRemoteAgentsSessions _sessions;
        private readonly Guid agentInstanceId;

        /// <summary>
        /// A null sessions registry is rejected here, so AddSessionHeader never has to check it.
        /// </summary>
        public SessionInjectionInterceptor( Guid agentInstanceId, IRemoteAgentsSessions sessions)
        {
            this.agentInstanceId = agentInstanceId;
            _sessions = sessions ?? throw new ArgumentNullException(nameof(sessions));
        }
        
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
            TRequest request,
            ClientInterceptorContext<TRequest, TResponse> context,
            AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
        {
            var modifiedContext = AddSessionHeader(context);
            return continuation(request, modifiedContext);
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(
            TRequest request,
            ClientInterceptorContext<TRequest, TResponse> context,
            BlockingUnaryCallContinuation<TRequest, TResponse> continuation)
        {
            var modifiedContext = AddSessionHeader(context);
            return continuation(request, modifiedContext);
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(
            ClientInterceptorContext<TRequest, TResponse> context,
            AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
        {
            var modifiedContext = AddSessionHeader(context);
            return continuation(modifiedContext);
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
            TRequest request,
            ClientInterceptorContext<TRequest, TResponse> context,
            AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
        {
            var modifiedContext = AddSessionHeader(context);
            return continuation(request, modifiedContext);
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(
            ClientInterceptorContext<TRequest, TResponse> context,
            AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
        {
            var modifiedContext = AddSessionHeader(context);
            return continuation(modifiedContext);
        }

        /// <summary>
        /// Reuses the caller's headers when there are any and otherwise starts a new Metadata. The
        /// options are then replaced with those headers, and a new context is built from the
        /// original method and host.
        /// </summary>
        private ClientInterceptorContext<TRequest, TResponse> AddSessionHeader<TRequest, TResponse>(
            ClientInterceptorContext<TRequest, TResponse> context)
            where TRequest : class
            where TResponse : class
        {
            var headers = context.Options.Headers ?? new Metadata();

            // Inject session header
            if (_sessions.TryGetSessionTokenByWorkerId(agentInstanceId, out var token))
            {
                // The token is sent as its hex string, the same form the proxy pool exposes
                // through SessionTokenHex.
                headers.Add("x-agent-session", token.ToHexString());
            }

            var options = context.Options.WithHeaders(headers);
            
            return new ClientInterceptorContext<TRequest, TResponse>(
                context.Method,
                context.Host,
                options);
        }
    }
}
