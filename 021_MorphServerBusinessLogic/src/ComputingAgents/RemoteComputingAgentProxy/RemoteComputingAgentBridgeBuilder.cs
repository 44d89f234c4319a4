/*
 * Builds the bridge the server uses to talk to an external agent process, and accepts only
 * ExternalProcess contexts. For those it picks an agent instance id and initialises the gRPC proxy
 * pool and the fast-line service with it. It then wires proxies built on that one pool into a
 * RemoteComputingAgentBridge. The bridge gets its start context before it is returned, so callers
 * receive it ready to start. CanBuild applies the same type test that Build relies on.
 */
using System;
using System.IO.Abstractions;
using System.Runtime.Versioning;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.AgentSdk.FastLine;
using Morph.Server.BusinessLogic.AgentSdk.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    [SupportedOSPlatform("windows")]
    public class RemoteComputingAgentBridgeBuilder : IComputingAgentBridgeBuilder
    {
        private readonly IServiceProvider serviceProvider;
        private readonly AgentDispatcherConfiguration agentDispatcherConfiguration;

        public RemoteComputingAgentBridgeBuilder(IServiceProvider serviceProvider, AgentDispatcherConfiguration agentDispatcherConfiguration)
        {
            this.serviceProvider = serviceProvider;
            this.agentDispatcherConfiguration = agentDispatcherConfiguration;
        }

        /// <summary>
        /// A null context throws ArgumentNullException. Any context that is not an ExternalProcess
        /// falls through to the final NotSupportedException.
        /// </summary>
        public IComputingAgent Build(ComputingAgentContext configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (configuration is ComputingAgentContext.ExternalProcess externalProcessContext)
            {
                var startContextAgentInstanceId = Guid.NewGuid();  // new instance has to be created

                // This branch is reached only for contexts that also match ExternalProcess. A
                // debug process already runs under a known id, so its AgentInstanceId replaces the
                // freshly generated GUID.
                if (configuration is ComputingAgentContext.ExternalDebugProcess externalDebugProcessContext)
                {
                    startContextAgentInstanceId = externalDebugProcessContext.AgentInstanceId;
                }
                
                var grpcServicesProxyPool = serviceProvider.GetRequiredService<IAgentsRPCServicesProxyPool>();
                var serverInstance = serviceProvider.GetRequiredService<IServerInstanceId>();

                // Both Init calls must come before the pool or fast-line service is used. The pool
                // builds its named-pipe name from this id, and its Get throws "Pool not
                // initialized" without it. Every proxy created below shares this one initialised
                // pool.
                grpcServicesProxyPool.Init(startContextAgentInstanceId);

                var agentFastLineService = serviceProvider.GetRequiredService<IAgentFastLineService>();
                agentFastLineService.Init(startContextAgentInstanceId);

                var serverLogger = serviceProvider.GetRequiredService<IServerLogger>();

                var agentFileSystem = new AgentFileSystem(grpcServicesProxyPool, agentFastLineService);

                var runSessionRemote = new RemoteAgentStartContext(startContextAgentInstanceId,
                    agentDispatcherConfiguration.AgentDispathcherId,
                    serverInstance.InstanceRunId,
                    externalProcessContext.AccountCredentials,
                    configuration.RunAsAccountSettings);

                var agentManagement = new AgentManagement(grpcServicesProxyPool);
                var rpcServices = new RemoteRpcServices(grpcServicesProxyPool);
                var runSessionsRemoteClient = new RunSessionsRemoteClient(grpcServicesProxyPool);
                var systemFolderProvider = serviceProvider.GetRequiredService<ISystemFolderProvider>();
                var morphProjectServices = new MorphProjectServices(grpcServicesProxyPool);
                var networkDriveMapperProviderProxy = new NetworkDriveMapperProviderProxy(grpcServicesProxyPool);
                // Drive mapping is carried out through the agent. The network-drive mapper is a
                // proxy on the pool, file access goes through agentFileSystem, and the account
                // credentials supply the default run-as account name.
                var driveMappingSettings = new DriveMappingManager(
                    systemFolderProvider.Root,
                    externalProcessContext.DriveMappingSettingsResolver,
                    networkDriveMapperProviderProxy,
                    serviceProvider.GetRequiredService<IFileSystem>(),
                    agentFileSystem,
                    serverLogger,
                    externalProcessContext.AccountCredentials.AsDefaultRunAsAccountName());

                var computingAgentBridge = new RemoteComputingAgentBridge(
                    externalProcessContext.RunAsAccountSettings.RunAsAccountId,
                    startContextAgentInstanceId,
                    serverLogger,
                    agentFileSystem, agentManagement,
                    runSessionsRemoteClient,
                    morphProjectServices,
                    rpcServices,
                    serviceProvider.GetRequiredService<IServiceAccountResolver>(),
                    serviceProvider.GetRequiredService<ISystemPathResolver>(),
                    serviceProvider.GetRequiredService<ISettingsManager>(),
                    serviceProvider.GetRequiredService<IServerFeaturesService>(),
                    driveMappingSettings, 
                    serviceProvider.GetRequiredService<IRemoteRemoteAgentsSessionManager>(),
                    grpcServicesProxyPool
                );

                // The start context is attached after construction. It holds the instance id,
                // dispatcher id, server run id, credentials and run-as settings that the agent
                // will be started with.
                computingAgentBridge.SetStartContext(runSessionRemote);
                return computingAgentBridge;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Mirrors the type test in Build, so a true result means Build will not reach its
        /// NotSupportedException for that context.
        /// </summary>
        public bool CanBuild(ComputingAgentContext t)
        {
            return t is ComputingAgentContext.ExternalProcess;
        }
    }
}
