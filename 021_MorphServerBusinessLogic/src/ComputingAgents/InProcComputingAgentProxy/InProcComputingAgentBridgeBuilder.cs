/*
 * Assembles the in-process computing agent from shared server services. Build accepts only the
 * DefaultInProc context. It wires a file system wrapper, a run sessions provider with an
 * in-process client, project services, RPC services, agent management and a drive mapping manager.
 * It then passes all of them to a new InProcComputingAgentBridge that runs under the context's
 * run-as account. Each Build call creates a fresh set of these objects, and only the injected
 * services are shared between calls. CanBuild reports the same single accepted context type, so
 * callers can check before calling Build.
 */
using System.IO.Abstractions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Services.OutgoingSsl;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Triggers.HostedExecutors;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

public class InProcComputingAgentBridgeBuilder : IComputingAgentBridgeBuilder
{
    readonly ISystemFolderProvider _systemFolderProvider;
    readonly IFileSystem fileSystem;
    readonly IFileSystemAgentProvider fileSystemAgentProvider;
    readonly IAccessAuditService _accessAuditService;

    readonly IFilePathMapper filePathMapper;
    readonly IServerLogger serverLogger;
    readonly ICurrentAgentConfigurationService currentAgentConfigurationService;
    readonly IDatatypesMapAgentProvider datatypesMapAgentProvider;

    readonly ILicenseAgentProvider licenseHandlerSharedImlementation;
    readonly RunSessionManagerAdapter _runSessionManagerAdapter;
    readonly IMorphProjectAgentProvider morphProjectAgentProvider;
    readonly IMorphDocumentationAgentProvider morphDocumentationAgentProvider;
    readonly IServiceAccountResolver serviceAccountResolver;
    /// <summary>
    /// This is the sink for run session events, handed to the run sessions provider that Build
    /// creates.
    /// </summary>
    readonly IProgress<RunSessionEvent> runSessionEventProgress;
    readonly IVirtualProjectRepository _virtualProjectRepository;
    readonly IFolderCompareUtility _folderCompareUtility;
    readonly IFilesLookupUtility _filesLookupUtility;
    readonly IAgentRunSessionFactory _agentRunSessionFactory;
    readonly IAgentRunSessionResultProcessor _agentRunSessionResultProcessor;
    readonly IJobRegistrationService _jobRegistrationService;
    readonly IDatasetOperationsUtility _datasetOperationsUtility;
    readonly IAgentLocalDatasetExchangeStore _agentLocalDatasetExchangeStore;
    readonly IOutgoingSslConfigurationApplier _outgoingSslConfigurationApplier;
    readonly ITriggerHostCommandReceiver _triggerHostCommandReceiver;

    /// <summary>
    /// Stores the injected services for later use by Build. Only fileSystem is rejected when null
    /// at this point.
    /// </summary>
    public InProcComputingAgentBridgeBuilder(
        ISystemFolderProvider systemFolderProvider,
        IFileSystem fileSystem, 
        IFileSystemAgentProvider fileSystemAgentProvider, 
        IAccessAuditService accessAuditService,
        IFilePathMapper filePathMapper, 
        IServerLogger serverLogger, 
        ICurrentAgentConfigurationService currentAgentConfigurationService, 
        IDatatypesMapAgentProvider datatypesMapAgentProvider, 
        ILicenseAgentProvider licenseHandlerSharedImlementation, 
        RunSessionManagerAdapter runSessionManagerAdapter,
        IMorphProjectAgentProvider morphProjectAgentProvider,
        IMorphDocumentationAgentProvider morphDocumentationAgentProvider, 
        IServiceAccountResolver serviceAccountResolver,
        IProgress<RunSessionEvent> runSessionEventProgress,
        IVirtualProjectRepository virtualProjectRepository,
        IFolderCompareUtility folderCompareUtility,
        IFilesLookupUtility filesLookupUtility,
        IAgentRunSessionFactory agentRunSessionFactory,
        IAgentRunSessionResultProcessor agentRunSessionResultProcessor,
        IJobRegistrationService jobRegistrationService,
        IDatasetOperationsUtility datasetOperationsUtility,
        IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore,
        IOutgoingSslConfigurationApplier outgoingSslConfigurationApplier,
        ITriggerHostCommandReceiver triggerHostCommandReceiver)
    {
        this._systemFolderProvider = systemFolderProvider;
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.fileSystemAgentProvider = fileSystemAgentProvider;
        _accessAuditService = accessAuditService;
        this.filePathMapper = filePathMapper;
        this.serverLogger = serverLogger;
        this.currentAgentConfigurationService = currentAgentConfigurationService;
        this.datatypesMapAgentProvider = datatypesMapAgentProvider;
        this.licenseHandlerSharedImlementation = licenseHandlerSharedImlementation;
        this._runSessionManagerAdapter = runSessionManagerAdapter;
        this.morphProjectAgentProvider = morphProjectAgentProvider;
        this.morphDocumentationAgentProvider = morphDocumentationAgentProvider;
        this.serviceAccountResolver = serviceAccountResolver;
        this.runSessionEventProgress = runSessionEventProgress;
        _virtualProjectRepository = virtualProjectRepository;
        this._folderCompareUtility = folderCompareUtility;
        this._filesLookupUtility = filesLookupUtility;
        this._agentRunSessionFactory = agentRunSessionFactory;
        this._agentRunSessionResultProcessor = agentRunSessionResultProcessor;
        this._jobRegistrationService = jobRegistrationService;
        this._datasetOperationsUtility = datasetOperationsUtility;
        this._agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
        this._outgoingSslConfigurationApplier = outgoingSslConfigurationApplier;
        this._triggerHostCommandReceiver = triggerHostCommandReceiver;
    }

    public IComputingAgent Build(ComputingAgentContext configuration)
    {
        // A null context throws here, before any type check, so it never reaches the
        // NotSupportedException at the end.
        if (configuration == null)
            throw new ArgumentNullException(nameof(configuration));

        if (configuration is ComputingAgentContext.DefaultInProc)
        {
            // Combines the raw file system with path mapping, access audit, folder compare, file
            // lookup and job registration. This same instance later goes to both the drive mapping
            // manager and the bridge.
            AgentFileSystem fileSystem = new AgentFileSystem(this.fileSystem, this.fileSystemAgentProvider, _accessAuditService, filePathMapper, _folderCompareUtility, _filesLookupUtility, _jobRegistrationService);
            
            // Despite its name, this local holds the run session factory, which becomes the
            // provider's last constructor argument.
            var runSessionProgress = this._agentRunSessionFactory;
            // One run sessions provider is created. It backs the in-process client below and is
            // also given to AgentManagement, so both work on the same instance.
            RunSessionsAgentProvider runSessions = new RunSessionsAgentProvider(
                this._runSessionManagerAdapter, 
                this.runSessionEventProgress, 
                this._agentRunSessionResultProcessor, 
                runSessionProgress);

            // The client wraps the provider directly, so session calls stay in the same process
            // with nothing in between.
            RunSessionsInProcClient runSessionsClient = new RunSessionsInProcClient(runSessions);

            MorphProjectServices morphProjectServices = new MorphProjectServices(
                this.morphProjectAgentProvider, 
                this.morphDocumentationAgentProvider,
                this._virtualProjectRepository);

            // The RPC services get job registration, dataset operations, the trigger host command
            // receiver and the local dataset exchange store. Job registration is the same service
            // already given to the file system wrapper.
            var rpcServices = new InProcRpcServices(this._jobRegistrationService, this._datasetOperationsUtility, this._triggerHostCommandReceiver, this._agentLocalDatasetExchangeStore);

            AgentManagement agentManagement = new AgentManagement(
                licenseHandlerSharedImlementation, 
                currentAgentConfigurationService, 
                datatypesMapAgentProvider,
                runSessions,
                _jobRegistrationService,
                _outgoingSslConfigurationApplier);

            // The network drive mapper provider works on the raw injected IFileSystem, not on the
            // agent file system.
            var networkDriveMapperProvider = new NetworkDriveMapperProvider(this.fileSystem);
            // Receives both file systems: the injected IFileSystem through this.fileSystem, and
            // the local AgentFileSystem, whose name shadows the field. The mapping root is the
            // system folder root, and the literal "Default" is passed as the final argument.
            var driveMappingManager = new DriveMappingManager(_systemFolderProvider.Root, 
                configuration.DriveMappingSettingsResolver, 
                networkDriveMapperProvider, 
                this.fileSystem, 
                fileSystem,
                serverLogger, 
                "Default");

            // The bridge gets the run-as account id from the context's RunAsAccountSettings,
            // together with every service built above.
            return new InProcComputingAgentBridge(configuration.RunAsAccountSettings.RunAsAccountId, serviceAccountResolver, serverLogger, fileSystem, agentManagement, runSessionsClient, morphProjectServices, rpcServices, driveMappingManager);
        }

        // Any context other than DefaultInProc ends here. CanBuild gives the same answer without
        // throwing.
        throw new NotSupportedException("Unsupported agent type for InProcComputingAgentProxyBuilder");
    }

    /// <summary>
    /// Returns true exactly for the one context type that Build handles.
    /// </summary>
    public bool CanBuild(ComputingAgentContext t)
    {
        return t is ComputingAgentContext.DefaultInProc;
    }
}
