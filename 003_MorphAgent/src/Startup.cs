/*
 * Fills the dependency-injection container for the agent process. The three RPC controllers are
 * registered as scoped, one open generic dictionary type as transient, and the remaining
 * registrations shown here as singletons that live as long as the container. Where one concrete
 * object must serve several interfaces, the concrete type is registered once and each interface is
 * mapped to it through a factory lambda, so all of them share a single instance and its state. The
 * method ends by handing trigger-related registrations to a shared helper, together with
 * agent-specific sender, outbound message and data store implementations.
 */
using System.IO.Abstractions;
using Morph.Agent.Interfaces;
using Morph.Agent.RPCControllers;
using Morph.Agent.Services;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.DataDrivers.RepositoryProviders;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Services.OutgoingSsl;
using Morph.Server.BusinessLogic.Services.Triggers;

namespace Morph.Agent;

#region Using Directives


using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;


using Morph.Agent.Authentication;
using Morph.Agent.Benchmarks;
using Morph.Agent.Grpc.Interceptors;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.Grpc.Channels;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Triggers;
#endregion

/// <summary>
/// This class contains initialization code for MorphAgent.
/// </summary>
public class Startup
{
    /// <summary>
    /// This method gets called by the runtime. Use this method to add services to the container.
    /// </summary>
    /// <param name="services">The service collection.</param>
    public void ConfigureServices(IServiceCollection services)
    {
        // Scoped, so each DI scope gets its own controller instance. These controllers may depend
        // on the singletons below, but a singleton must not take a scoped controller as a
        // dependency, because it would outlive that scope.
        services.AddScoped<AgentRpcController>();
        services.AddScoped<AgentIncomingStreamingRpcController>();
        services.AddScoped<AgentBenchmarkRpcController>();

        services.AddSingleton<IFileUtils, FileUtils>();
        // Binds the System.IO.Abstractions interface to its implementation that works on the real
        // file system.
        services.AddSingleton<IFileSystem, FileSystem>();

        // AgentRpcController requires it on every system; outside Windows its audits, which read
        // Windows access rules, fail per call.
        services.AddSingleton<IAccessAuditService, AccessAuditService>();

        services.AddSingleton<IFilePathMapper, FilePathMapper>();

        services.AddSingleton<IMemoryMappedFilesManager, MemoryMappedFilesManager>();

        services.AddSingleton<RunSessionManagerAdapter>();

        services.AddSingleton<IDataConnectorBaseSerializer, DataConnectorBaseSerializer>();

        services.AddSingleton<ILicenseAgentProvider, LicenseAgentProvider>();

        services.AddSingleton<IMorphProjectAgentProvider, MorphProjectAgentProvider>();
        // AgentRpcController requires it on every system.
        services.AddSingleton<IFileSystemAgentProvider, FileSystemAgentProvider>();
        services.AddSingleton<IRunSessionsAgentProvider, RunSessionsAgentProvider>();
        services.AddSingleton<IDatatypesMapAgentProvider, DatatypesMapAgentProvider>();

        // Documentation
        services.AddSingleton<IMorphDocumentationAgentProvider, MorphDocumentationAgentProvider>();


        services.AddSingleton<INetworkDriveMapperProvider, NetworkDriveMapperProvider>();

        services.AddSingleton<IRunSessionResultPublishingService, RemoteRunSessionResultPublishingService>();
        // The event types carry their full namespace because their Model namespace is not
        // imported. Any consumer asking for an IProgress of these types receives the single
        // remote-agent reporter.
        services.AddSingleton<IProgress<Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionEvent>, RemoteAgentRunSessionProgress>();
        services.AddSingleton<IProgress<Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionProviderEvent>, RemoteAgentRunSessionProviderProgress>();

        services.AddSingleton<IAgentLocalDatasetExchangeStore, AgentLocalDatasetExchangeStore>();
        services.AddSingleton<IDatasetExchangeTicketResolver, AgentDatasetExchangeTicketResolver>();

        services.AddSingleton<IAgentRunSessionFactory, AgentRunSessionFactory>();
        services.AddSingleton<IRunSessionModelBuilder, RunSessionModelBuilder>();
        services.AddSingleton<IAgentRunSessionResultProcessor, AgentRunSessionResultProcessor>();

        services.AddSingleton<IRunSessionResultPublisherFactory, RunSessionResultPublisherFactory>();

        // Registered as a concrete singleton first so that the two interface mappings below
        // resolve to this same object. Registering each interface with its own AddSingleton<I, T>
        // would create two separate instances and split their cached data.
        services.AddSingleton<CachedRemoteRepositoryService>();
        services.AddSingleton<ICachedConnectorRetriever>(x => x.GetRequiredService<CachedRemoteRepositoryService>());
        services.AddSingleton<ICachedRepositoryService>(x => x.GetRequiredService<CachedRemoteRepositoryService>());

        services.AddSingleton<IServerSpaceFileResolver, AgentServerSpaceFileResolver>();
        services.AddSingleton<ICatalogServiceShim, AgentCatalogServiceShim>();
        services.AddSingleton<IServerCatalogShimFactory, ServerCatalogShimFactory>();
        // The catalog, shared-memory and issues shim interfaces are each bound to an agent
        // implementation and registered beside a factory interface for the same area.
        services.AddSingleton<ISharedMemoryShim, AgentSharedMemoryShim>();
        services.AddSingleton<ISharedMemoryShimFactory, SharedMemoryShimFactory>();
        services.AddSingleton<IIssuesServiceShim, AgentServerIssuesShim>();
        services.AddSingleton<IServerIssuesShimFactory, ServerIssuesShimFactory>();

        services.AddSingleton<IVirtualProjectRepository, VirtualProjectRepository>();
        services.AddSingleton<IRunSessionInputDataRetrieveService, RemoteRunSessionInputDataRetrieveService>();
        services.AddSingleton<IRunSessionInputDataReaderFactory, RunSessionInputDataReaderFactory>();

        services.AddSingleton<IAgentStreamTransferBenchmarkService, AgentStreamTransferBenchmarkService>();

        services.AddSingleton<IFolderCompareUtility, FolderCompareUtility>();
        services.AddSingleton<IFilesLookupUtility, FilesLookupUtility>();

        // IFileUtils is already registered above with the same implementation. Resolving a single
        // IFileUtils returns this later registration, while resolving IEnumerable<IFileUtils>
        // yields both.
        services.AddSingleton<IFileUtils, FileUtils>();

        services.AddSingleton<IJobRegistrationService, JobRegistrationService>();
        services.AddSingleton<ISpaceBoardsChartsService, SpaceBoardsChartsService>();
        services.AddSingleton<IDatasetOperationsUtility, DatasetOperationsUtility>();

        services.AddSingleton<ICurrentAgentConfigurationService, AgentConfigurationService>();
        services.AddSingleton<IAgentStateReportingService, AgentStateReporterService>();

        // Session management
        services.AddSingleton<AgentSessionStore>();
        // Provider and validator both resolve to the one AgentSessionStore singleton, so both
        // roles read and write the same session state.
        services.AddSingleton<IAgentSessionProvider>(sp => sp.GetRequiredService<AgentSessionStore>());
        services.AddSingleton<IAgentSessionValidator>(sp => sp.GetRequiredService<AgentSessionStore>());
        services.AddSingleton<IAgentBootstrapService, AgentBootstrapService>();

        // Session validation interceptor
        services.AddSingleton<AgentSessionValidationInterceptor>();

        // Named Pipe gRPC channel factory
        services.AddSingleton<NamedPipeGrpcChannelFactory>();

        // Fault-unmapping interceptor
        services.AddSingleton<GrpcFaultUnmappingInterceptor>();

        // Outbound Named Pipe gRPC pool
        services.AddSingleton<IDispatcherRPCServicesProxyPool, DispatcherGrpcServicesProxyPool>();

        services.AddSingleton<IAgentRunSessionStateReporingService, AgentRunSessionStateReporingService>();
        services.AddSingleton<IAgentInternalStateManagementService, AgentInternalStateManagementService>();
        services.AddSingleton<IAgentLogEventReportingService, AgentLogEventReportingService>();
        services.AddSingleton<IWorkerTempPathProbeService, WorkerTempPathProbeService>();

        // Both SSL interfaces resolve to the static SslManager.Instance rather than a
        // container-created object, so the container never builds its own SslManager and both
        // interfaces share whatever state that instance holds.
        services.AddSingleton<ISslManager>(x => SslManager.Instance);
        services.AddSingleton<ISslCertificateValidator>(x => SslManager.Instance);


        services.AddSingleton<IOutgoingSslConfigurationApplier, OutgoingSslConfigurationApplier>();
        services.AddSingleton<ISslManagerConfigurationAdapter, SslManagerConfigurationAdapter>();


        // Transient open generic: each resolution of ITTLConcurrentDictionary<TKey, TValue> builds
        // a new TTLConcurrentDictionary, so two consumers never share entries even with the same
        // type arguments.
        services.AddTransient(typeof(ITTLConcurrentDictionary<,>), typeof(TTLConcurrentDictionary<,>));

        // Trigger registrations are delegated to this helper. The lambda it is given adds the
        // agent's own response sender, outbound message service and triggers data store client,
        // then the shared executors and drivers.
        Morph.Server.FSLogic.EventBusHandlers.TriggersIoCConfiguration.AddTriggersAgentIoCConfiguration(services, (s) =>
        {
            s.AddSingleton<IHostedExecutorResponseSender, AgentHostedExecutorResponseSender>();
            s.AddSingleton<IAgentTriggerHostOutboundMessageService, AgentTriggerHostOutboundMessageService>();
            s.AddSingleton<ITriggersDataStoreClient, AgentTriggersDataStoreClient>();
            Morph.Server.FSLogic.EventBusHandlers.TriggersIoCConfiguration.AddTriggerExecutors(s);
            // Both helper classes are named TriggersIoCConfiguration and both of their namespaces
            // are imported, so the full namespace is needed to keep these calls unambiguous.
            Morph.Server.BusinessLogic.Services.Triggers.TriggersIoCConfiguration.AddTriggerDrivers(s);
        });
    }

}
