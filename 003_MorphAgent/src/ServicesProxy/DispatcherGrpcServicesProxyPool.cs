#nullable disable
namespace Morph.Agent.ServicesProxy;

using System.Collections.Concurrent;
using global::Grpc.Core;
using global::Grpc.Core.Interceptors;
using global::Grpc.Net.Client;
using global::Grpc.Net.Client.Configuration;
using Microsoft.Extensions.Options;
using Morph.AgentContracts.Grpc.Channels;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.Agent.Authentication;
using ProtoBuf.Grpc.Client;

/// <summary>
/// Caches one gRPC client per service interface and one channel per pipe name, so services that map
/// to the same pipe share a channel.
/// </summary>
public class DispatcherGrpcServicesProxyPool: IDispatcherRPCServicesProxyPool, IDisposable
{
	private readonly Guid _dispatcherId;
	private readonly Dictionary<string, GrpcChannel> _channels = [];
	private readonly ConcurrentDictionary<Type, object> _serviceClients = new ConcurrentDictionary<Type, object>();
	private readonly NamedPipeGrpcChannelFactory _channelFactory;
	private readonly AgentIdInjectionInterceptor _agentIdInjectionInterceptor;
	private readonly GrpcFaultUnmappingInterceptor _faultUnmappingInterceptor;
	private readonly object _lock = new object();
	private bool _disposed;

	public DispatcherGrpcServicesProxyPool(
		IOptions<Morph.Agent.Model.AgentStartupParameters> startupParams,
		NamedPipeGrpcChannelFactory channelFactory,
		GrpcFaultUnmappingInterceptor faultUnmappingInterceptor,
		IAgentSessionProvider sessionProvider)
	{
		var agentId = startupParams.Value.AgentInstanceId;
		_dispatcherId = startupParams.Value.AgentDispatcherId;
		_channelFactory = channelFactory ?? throw new ArgumentNullException(nameof(channelFactory));
		_faultUnmappingInterceptor = faultUnmappingInterceptor
			?? throw new ArgumentNullException(nameof(faultUnmappingInterceptor));

		// Create shared interceptor for all services.
		// Session token is read lazily at each RPC call via the provider, ensuring post-auth re-reads.
		// AnonymousMethods lists fully-qualified gRPC paths that are allowed to run pre-authentication
		// without a valid session token (e.g. the OTP bootstrap call).
		_agentIdInjectionInterceptor = new AgentIdInjectionInterceptor(
			agentId,
			() => sessionProvider.SessionTokenHex,
			AnonymousMethods);
	}

	// Explicit list of gRPC service paths that the dispatcher may call before a session is established.
	private static readonly string[] AnonymousMethods = [
		"/grpc.agent-auth/ExchangeOtpForSession"
	];

	public T Get<T>() where T: class
	{
		if (this._disposed)
		{
			throw new ObjectDisposedException(nameof(DispatcherGrpcServicesProxyPool));
		}

		// GetOrAdd may run the factory more than once under contention; only one client is kept,
		// but every run calls GetOrCreateChannel, which returns the same channel for the pipe.
		return (T)this._serviceClients.GetOrAdd(
			typeof(T),
			(serviceType) =>
			{
				// Determine pipe name suffix (server name) for this service
				var pipeName = this.GetPipeNameForService(serviceType);

				// Interceptors added later run outermost, so logging sees each call first and
				// agent ID injection runs closest to the channel.
				return GrpcClientFactory.CreateGrpcService<T>(
					this
						.GetOrCreateChannel(pipeName)
						// Add agent ID injection interceptor (decorates all calls with agent ID)
						.Intercept(this._agentIdInjectionInterceptor)
						// Add gRPC fault unmapping (converts Grpc.Core.RpcException to domain faults)
						.Intercept(this._faultUnmappingInterceptor)
						// Add client-side logging interceptor
						.Intercept(new GrpcClientLoggingInterceptor())
					);
			});
	}// Get

	/// <summary>
	/// Both the main controller and the auth controller map to "Main", so they resolve to the same
	/// pipe and channel.
	/// </summary>
	private string GetPipeNameForService(Type serviceType)
	{
		// Determine pipe suffix based on service interface type name
		var pipeSuffix = serviceType.Name switch
		{
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentDispatcherRPCController) => "Main",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentAuthRpcController) => "Main",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentDispatcherRunSessionReportingRPCController) => "RunSessionReporting",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentDispatcherStreamingRPCController) => "Streaming",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentDispatcherFetchStreamRPCController) => "FetchStreaming",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentLogEventReceiverRPCController) => "Logging",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.ITriggersRPCController) => "Triggers",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IMutableStateRPCController) => "MutableState",
			"ISharedMemoryRPCController" => "SharedMemory",
			nameof(Morph.AgentContracts.RPCContracts.Dispatcher.IAgentCatalogOperationsRPCController) => "Catalog",

			_ => throw new NotSupportedException($"Unknown dispatcher service type: {serviceType.Name}")
		};
		// The dispatcher ID is formatted with "D" (hyphenated, no braces), so the pipe name must
		// match the dispatcher's own naming exactly.
		return $"TordaNix.Dispatcher.{_dispatcherId:D}.{pipeSuffix}";
	}// GetPipeNameForService

	/// <summary>
	/// Gets existing gRPC channel or creates a new one
	/// </summary>
	/// <param name="pipeName">Named pipe name for this specific service server</param>
	private GrpcChannel GetOrCreateChannel(string pipeName)
	{
		// The lock keeps two threads from creating and storing separate channels for the same pipe
		// name.
		lock (_lock)
		{
			// Reuse existing channel for this specific pipe server
			if (_channels.TryGetValue(pipeName, out var channel))
			{
				return channel;
			}

			// Retries use a 16 MB total buffer and 1 MB per call; a call whose buffered messages
			// exceed the per-call limit is not retried.
			var channelOptions = new GrpcChannelOptions
			{
				MaxReceiveMessageSize = 32 * 1024 * 1024,
				MaxSendMessageSize = 32 * 1024 * 1024,
				MaxRetryAttempts = 5,
				MaxRetryBufferSize = 16L * 1024 * 1024,
				MaxRetryBufferPerCallSize = 1024L * 1024,
				ServiceConfig = new ServiceConfig
				{
					MethodConfigs =
					{
						new MethodConfig
						{
							// MethodName.Default applies this retry policy to every method on the
							// channel. Backoff starts at 200 ms and doubles up to 3 s, over at
							// most 5 attempts.
							Names = { MethodName.Default },
							RetryPolicy = new RetryPolicy
							{
								MaxAttempts = 5,
								InitialBackoff = TimeSpan.FromMilliseconds(200),
								MaxBackoff = TimeSpan.FromSeconds(3),
								BackoffMultiplier = 2.0,
								RetryableStatusCodes = { StatusCode.Unavailable, StatusCode.DeadlineExceeded }
							}
						}
					}
				}
			};

			// Create gRPC channel with business-specific options (retry policy, message limits)
			this._channels[pipeName] = _channelFactory.CreateChannel(pipeName, channelOptions);

			return this._channels[pipeName];
		}
	}// GetOrCreateChannel

	/// <summary>
	/// Dispose does not take the lock, so a Get running at the same time can still add a channel
	/// after the channel list is cleared.
	/// </summary>
	public void Dispose()
	{
		if (this._disposed)
		{
			return;
		}

		this._disposed = true;

		// Clear service cache
		this._serviceClients.Clear();

		// Dispose all channels
		foreach (var channel in this._channels.Values)
		{
			channel.Dispose();
		}

		this._channels.Clear();
	}// Dispose
}//DispatcherGrpcServicesProxyPool
