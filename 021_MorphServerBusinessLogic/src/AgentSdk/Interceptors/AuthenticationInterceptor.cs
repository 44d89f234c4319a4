/*
 * Guards gRPC server calls so that only agents known to the orchestrator reach the service
 * methods. Each of the four server handler kinds runs ValidateAgent before its continuation, so a
 * rejected call throws an RpcException and the service method never runs. Methods listed as
 * anonymous skip the check. All other methods need an agent id from AgentContextAccessor that
 * IAgentsOrchestrator.TryFindAgent recognizes. Blocking client calls routed through this
 * interceptor are refused outright.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.AgentContracts.Grpc.Context;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.Interceptors
{
    public class AuthenticationInterceptor: Interceptor
    {
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        private readonly HashSet<string> _anonymousMethods;

        public AuthenticationInterceptor(IAgentsOrchestrator agentsOrchestrator, IEnumerable<string>? anonymousMethods = null)
        {
            _agentsOrchestrator = agentsOrchestrator ?? throw new ArgumentNullException(nameof(agentsOrchestrator));
            // Matching is ordinal, so a name must equal context.Method exactly, case included.
            // Duplicate names collapse into one entry, and a null list leaves every method
            // checked.
            _anonymousMethods = anonymousMethods != null
                ? new HashSet<string>(anonymousMethods, StringComparer.Ordinal)
                : new HashSet<string>(StringComparer.Ordinal);
        }
        private bool IsAnonymous(ServerCallContext context)
        {
            return _anonymousMethods.Contains(context.Method);
        }
        // === UNARY ===
        public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
            TRequest request,
            ServerCallContext context,
            UnaryServerMethod<TRequest, TResponse> continuation)
        {
            ValidateAgent(context);
            return await continuation(request, context);
        }
        // === CLIENT STREAMING (Client → Server, нет ответного потока) ===
        public override async Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
            IAsyncStreamReader<TRequest> requestStream,
            ServerCallContext context,
            ClientStreamingServerMethod<TRequest, TResponse> continuation)
        {
            ValidateAgent(context);
            return await continuation(requestStream, context);
        }
        // === SERVER STREAMING (Client → Server, Server → Stream) ===
        public override async Task ServerStreamingServerHandler<TRequest, TResponse>(
            TRequest request,
            IServerStreamWriter<TResponse> responseStream,
            ServerCallContext context,
            ServerStreamingServerMethod<TRequest, TResponse> continuation)
        {
            ValidateAgent(context);
            await continuation(request, responseStream, context);
        }
        // === DUPLEX STREAMING (Double Stream) ===
        public override async Task DuplexStreamingServerHandler<TRequest, TResponse>(
            IAsyncStreamReader<TRequest> requestStream,
            IServerStreamWriter<TResponse> responseStream,
            ServerCallContext context,
            DuplexStreamingServerMethod<TRequest, TResponse> continuation)
        {
            ValidateAgent(context);
            await continuation(requestStream, responseStream, context);
        }
        /// <summary>
        /// Every blocking unary call through this interceptor fails with PermissionDenied before
        /// its continuation is invoked.
        /// </summary>
        public override TResponse BlockingUnaryCall<TRequest, TResponse>(
       TRequest request, ClientInterceptorContext<TRequest, TResponse> context,
       BlockingUnaryCallContinuation<TRequest, TResponse> continuation)
        {
            throw new RpcException(new Status(StatusCode.PermissionDenied, "Blocking gRPC calls are not permitted"));
        }
        private void ValidateAgent(ServerCallContext context)
        {
            if (IsAnonymous(context)) return;

            // The id is read from AgentContextAccessor, not from the ServerCallContext; when it
            // has no value the call fails as Unauthenticated.
            var agentId = AgentContextAccessor.CurrentAgentId;
            if (!agentId.HasValue)
            {
                throw new RpcException(new Status(StatusCode.Unauthenticated, "Missing agent ID or unauthenticated request"));
            }

            // An id the orchestrator does not know yields PermissionDenied instead, which
            // separates an unknown agent from a missing id.
            if (!_agentsOrchestrator.TryFindAgent(agentId.Value, out var _))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, $"Unknown or unauthorized agent: {agentId.Value}"));
            }
        }
    }
}
