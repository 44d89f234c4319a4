using System;
using System.Collections.Concurrent;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Grpc.Net.Client.Configuration;
using ProtoBuf.Grpc.Client;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.Grpc;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.AgentContracts.Grpc.Channels;
using Morph.Server.BusinessLogic.AgentSdk.Model;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy
{
    /// <summary>
    /// Provides a pool of gRPC service proxies for a single agent instance.
    /// Uses CallInvoker-level interceptor to inject x-agent-session header without per-call metadata passing.
    /// Implements lazy channel initialization.
    /// Channel is created lazily on first use to ensure the agent has time to start listening on the named pipe.
    /// </summary>
    public class AgentsGrpcServicesProxyPool : IAgentsRPCServicesProxyPool, IDisposable
    {
        /// <summary>
        /// Set by Init, not by the constructor. Until Init runs it is Guid.Empty, and both the pipe
        /// name and the session lookup would use that value.
        /// </summary>
        private Guid _agentInstanceId;

        private GrpcChannel? _channel;
        private readonly NamedPipeGrpcChannelFactory _channelFactory;
        private readonly GrpcFaultUnmappingInterceptor _interceptor;
        private readonly IRemoteAgentsSessions _sessions;
        private readonly object _channelLock = new();

        // keyed by client interface type (T)
        private readonly ConcurrentDictionary<Type, object> _serviceClients = new();

        private SessionInjectionInterceptor _sessionInterceptor;
        private bool _disposed;

        public AgentsGrpcServicesProxyPool(
            NamedPipeGrpcChannelFactory channelFactory,
            GrpcFaultUnmappingInterceptor interceptor,
            IRemoteAgentsSessions sessions)
        {
            _channelFactory = channelFactory ?? throw new ArgumentNullException(nameof(channelFactory));
            _interceptor = interceptor ?? throw new ArgumentNullException(nameof(interceptor));
            _sessions = sessions ?? throw new ArgumentNullException(nameof(sessions));
        }

        public void Init(Guid instanceGuid)
        {
            _agentInstanceId = instanceGuid;
            _sessionInterceptor = new SessionInjectionInterceptor(instanceGuid, _sessions);
        }

        public Guid AgentInstanceId => _agentInstanceId;

        /// <summary>
        /// Gets the session token as hex string for diagnostics/logging.
        /// Throws InvalidOperationException if no session token is available.
        /// </summary>
        public string SessionTokenHex
        {
            get
            {
                // Session lookup happens on every read, so a token registered or replaced after
                // the pool was built is still picked up.
                if (!_sessions.TryGetSessionTokenByWorkerId(_agentInstanceId, out var token))
                {
                    throw new InvalidOperationException(
                        $"No session token available for agent {_agentInstanceId}: session not found in registry");
                }

                if (token.IsEmpty)
                {
                    throw new InvalidOperationException(
                        $"No session token available for agent {_agentInstanceId}: session exists but token is empty");
                }

                return token.ToHexString();
            }
        }

        /// <summary>
        /// Returns one cached client per interface type. The first call opens the channel, by which
        /// point the worker should be listening on its pipe.
        /// </summary>
        public T Get<T>() where T : class
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(AgentsGrpcServicesProxyPool));
            }

            // Double-checked locking creates only one channel when threads race. The lock is
            // skipped on the fast path once the channel exists.
            if (_channel == null)
            {
                lock (_channelLock)
                {
                    if (_channel == null)
                    {
                        _channel = CreateChannel();
                    }
                }
            }

            // GetOrAdd may run the factory more than once under contention, but only one client is
            // kept and all of them share the channel.
            return (T)_serviceClients.GetOrAdd(typeof(T), CreateServiceClient<T>);
        }

        private object CreateServiceClient<TService>(Type _) where TService : class
        {
            // ensure channel present (Get<T> earlier may already have ensured this)
            var channel = _channel ?? throw new InvalidOperationException();

            var interceptor = _sessionInterceptor ?? throw new InvalidOperationException("Pool not initialized");
            
            // Interceptors are chained in this order: session header, fault unmapping, then
            // logging.
            var callInvoker = channel.Intercept(interceptor)
                .Intercept(_interceptor)
                .Intercept(new GrpcClientLoggingInterceptor());

            return GrpcClientFactory.CreateGrpcService<TService>(callInvoker);
        }

        /// <summary>
        /// Creates a new gRPC channel using the named pipe transport.
        /// The agent instance ID is used to construct the pipe name.
        /// </summary>
        private GrpcChannel CreateChannel()
        {
            // The pipe name depends only on the instance id. For example, "TordaNix.Worker."
            // followed by the hyphenated 36-character GUID, so each worker process has its own
            // pipe.
            var agentNamespace = $"TordaNix.Worker.{_agentInstanceId:D}";

            const int MaxGrpcMessageBytes = 32 * 1024 * 1024; // 32 MB

            var configuration = new GrpcChannelOptions
            {
                MaxReceiveMessageSize = MaxGrpcMessageBytes,
                MaxSendMessageSize = MaxGrpcMessageBytes,
                MaxRetryAttempts = 5,
                MaxRetryBufferSize = 16 * 1024 * 1024,
                MaxRetryBufferPerCallSize = 1 * 1024 * 1024,
                ServiceConfig = new ServiceConfig
                {
                    MethodConfigs =
                    {
                        new MethodConfig
                        {
                            // The default name applies this retry policy to every method. Retrying
                            // means a non-idempotent call, such as an append, may be delivered
                            // more than once.
                            Names = { MethodName.Default },
                            RetryPolicy = new RetryPolicy
                            {
                                MaxAttempts = 5,
                                InitialBackoff = TimeSpan.FromMilliseconds(200),
                                MaxBackoff = TimeSpan.FromSeconds(3),
                                BackoffMultiplier = 2,
                                RetryableStatusCodes =
                                {
                                    Grpc.Core.StatusCode.Unavailable,
                                    Grpc.Core.StatusCode.DeadlineExceeded
                                }
                            }
                        }
                    }
                }
            };

            return _channelFactory.CreateChannel(agentNamespace, configuration);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Dispose sets the flag first, so a Get called afterwards throws instead of recreating
            // the channel.
            _disposed = true;

            // Clear service clients first
            _serviceClients.Clear();

            // gRPC channel disposal closes the underlying named pipe connection.
            if (_channel != null)
            {
                _channel.Dispose();
                _channel = null;
            }
        }
    }
}
