using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers.HostedExecutors;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

/// <summary>
/// The run sessions of the in-process agent: each call goes straight to its run-session provider,
/// as the remote client's calls reach the agent's provider through the agent's controller.
/// </summary>
internal sealed class RunSessionsInProcClient : IRunSessionsClient
{
    private readonly IRunSessionsAgentProvider _runSessionsAgentProvider;

    public RunSessionsInProcClient(IRunSessionsAgentProvider runSessionsAgentProvider)
    {
        _runSessionsAgentProvider = runSessionsAgentProvider;
    }

    public Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest) =>
        _runSessionsAgentProvider.StartRunSession(runSessionStartRequest);

    public Task<RunSessionInfo> Cancel(string runSessionToken) =>
        _runSessionsAgentProvider.CancelRunSession(runSessionToken);

    public Task<RunSessionInfo> Fail(string runSessionToken, string reason) =>
        _runSessionsAgentProvider.FailRunSession(runSessionToken, reason);

    public Task ForceAllToFail(string reason) =>
        _runSessionsAgentProvider.ForceAllToFail(reason);
}

/// <summary>
/// The project services of the in-process agent, over its project and documentation providers and
/// the virtual project repository (what the agent's project services controller calls).
/// </summary>
internal sealed class MorphProjectServices : IMorphProjectServices
{
    private readonly IMorphProjectAgentProvider _morphProjectAgentProvider;
    private readonly IMorphDocumentationAgentProvider _morphDocumentationAgentProvider;
    private readonly IVirtualProjectRepository _virtualProjectRepository;

    public MorphProjectServices(IMorphProjectAgentProvider morphProjectAgentProvider,
        IMorphDocumentationAgentProvider morphDocumentationAgentProvider,
        IVirtualProjectRepository virtualProjectRepository)
    {
        _morphProjectAgentProvider = morphProjectAgentProvider;
        _morphDocumentationAgentProvider = morphDocumentationAgentProvider;
        _virtualProjectRepository = virtualProjectRepository;
    }

    public Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, FSharpOption<string> startupModule, ParameterFilter parameterFilter) =>
        _morphProjectAgentProvider.GetProjectDetailsAsync(projectPath, startupModule.AsNullableString(), parameterFilter);

    public Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath) =>
        _morphProjectAgentProvider.GetModulesAsync(projectPath);

    public Task<MorphGenerateDocumentationResponse> GenerateDocumentationAsync(MorphGenerateDocumentationRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));
        return _morphDocumentationAgentProvider.GenerateDocumentation(request);
    }

    public Task<Guid> SaveVirtualProject(Project project, CancellationToken cancellationToken = default)
    {
        if (project == null) throw new ArgumentNullException(nameof(project));
        using var stream = new MemoryStream();
        project.SaveStream(stream, true);
        stream.Seek(0, SeekOrigin.Begin);
        return Task.FromResult(_virtualProjectRepository.Upload(stream));
    }
}

/// <summary>
/// The dataset operations, input dataset tickets and trigger host commands of the in-process agent,
/// done as the agent's controller does them.
/// </summary>
internal sealed class InProcRpcServices : IAgentRpcServices
{
    private readonly IJobRegistrationService _jobRegistrationService;
    private readonly IDatasetOperationsUtility _datasetOperationsUtility;
    private readonly ITriggerHostCommandReceiver _triggerHostCommandReceiver;
    private readonly IAgentLocalDatasetExchangeStore _agentLocalDatasetExchangeStore;

    public InProcRpcServices(IJobRegistrationService jobRegistrationService, IDatasetOperationsUtility datasetOperationsUtility,
        ITriggerHostCommandReceiver triggerHostCommandReceiver, IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore)
    {
        _jobRegistrationService = jobRegistrationService;
        _datasetOperationsUtility = datasetOperationsUtility;
        _triggerHostCommandReceiver = triggerHostCommandReceiver;
        _agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
    }

    /// <summary>
    /// The job is registered for the time of the append, so that cancelling the distributed job reaches it.
    /// </summary>
    public Task<DatasetAppendResult> AppendDatasetAsync(DatasetAppendRequest request, Guid distributedJobId)
    {
        var cancellationToken = _jobRegistrationService.Register(distributedJobId);
        try
        {
            return Task.FromResult(_datasetOperationsUtility.Append(request, cancellationToken));
        }
        finally
        {
            _jobRegistrationService.Complete(distributedJobId);
        }
    }

    public Task<BoardChartDatasetResult> CreateChartDatasetAsync(BoardChartDatasetRequest request, Guid distributedJobId, CancellationToken cancellationToken = default)
    {
        var jobCancellationToken = _jobRegistrationService.Register(distributedJobId);
        try
        {
            return Task.FromResult(_datasetOperationsUtility.CreateChartDataset(request, jobCancellationToken));
        }
        finally
        {
            _jobRegistrationService.Complete(distributedJobId);
        }
    }

    /// <summary>
    /// The space name is the ticket's security value; the size is the hint when given, else the file's.
    /// </summary>
    public async Task<(string, long?)> CreateInputDatasetTicketFromLocalFileAsync(string spaceName, string datasetFilePath, long? estimatedSize, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(spaceName))
            throw new ArgumentException("Space name is required.", nameof(spaceName));
        if (string.IsNullOrWhiteSpace(datasetFilePath))
            throw new ArgumentException("Local physical path is required.", nameof(datasetFilePath));
        var datasetPath = Path.GetFullPath(datasetFilePath);
        if (Directory.Exists(datasetPath))
            throw new InvalidOperationException("Dataset path must point to a file.");
        var fileInfo = new FileInfo(datasetPath);
        if (!fileInfo.Exists)
            throw new FileNotFoundException("Dataset input file was not found.", datasetPath);
        var size = estimatedSize ?? fileInfo.Length;
        var ticket = await _agentLocalDatasetExchangeStore.PutLocalFileAsync(datasetPath, size, spaceName, DatasetExchangeDefaults.TicketTtl, cancellationToken).ConfigureAwait(false);
        return (ticket, size);
    }

    public ValueTask SendTriggerHostCommand(TriggerHostCommandData request)
    {
        _triggerHostCommandReceiver.ReceiveMessage(request);
        return ValueTask.CompletedTask;
    }
}
