using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using ITimer = Morph.Server.FSLogic.Interfaces.ITimer;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

/// <summary>
/// Keeps the started agents by instance id. It builds them through the bridge factory, takes the
/// agents' messages from the orchestrator mailbox (an agent ready to initialize is configured and set
/// running; run session reports go on to the computations mailbox) and tells the bus of each agent's
/// status change. An agent marked for removal leaves once its last lease is released.
/// </summary>
public class AgentsOrchestrator : IAgentsOrchestrator, ICanConsumeAsync<AgentEvent>
{
    private static readonly TimeSpan MetricsInterval = TimeSpan.FromSeconds(5);

    private readonly ConcurrentDictionary<Guid, IComputingAgent> _agents = new();
    private readonly IComputingAgentBridgeFactory _bridgeFactory;
    private readonly IComputationsMailboxService _computationsMailbox;
    private readonly ILeaseManager<IComputingAgent> _leaseManager;
    private readonly ISettingsManager _settingsManager;
    private readonly IApplicationPathMappingService _applicationPathMappingService;
    private readonly ICachedDatatypesMap _datatypesMap;
    private readonly ICachedLicenseManager _licenseManager;
    private readonly ITimerFactory _timerFactory;
    private readonly IEventBusPipe<AgentsOrchestrator> _eventBusPipe;
    private ITimer? _metricsTimer;

    public AgentsOrchestrator(
        IComputingAgentBridgeFactory bridgeFactory,
        IAgentsOrchestratorMailBox agentsOrchestratorMailBox,
        IComputationsMailboxService computationsMailbox,
        ILeaseManager<IComputingAgent> leaseManager,
        ISettingsManager settingsManager,
        IApplicationPathMappingService applicationPathMappingService,
        ICachedDatatypesMap datatypesMap,
        ICachedLicenseManager licenseManager,
        ITimerFactory timerFactory,
        IEventBusPipe<AgentsOrchestrator> eventBusPipe)
    {
        _bridgeFactory = bridgeFactory;
        _computationsMailbox = computationsMailbox;
        _leaseManager = leaseManager;
        _settingsManager = settingsManager;
        _applicationPathMappingService = applicationPathMappingService;
        _datatypesMap = datatypesMap;
        _licenseManager = licenseManager;
        _timerFactory = timerFactory;
        _eventBusPipe = eventBusPipe;
        _leaseManager.ResourceRemoved += (_, agent) => Remove(agent);
        agentsOrchestratorMailBox.SetConsumer(this);
    }

    public IComputingAgent StartAgent(ComputingAgentContext configuration)
    {
        var agent = Add(configuration);
        agent.StartProcess();
        return agent;
    }

    /// <summary>
    /// A debug agent is a process started by hand: it is attached to, not started.
    /// </summary>
    public IComputingAgent AddDebugAgent(ComputingAgentContext configuration)
    {
        var agent = Add(configuration);
        agent.AttachExisting();
        return agent;
    }

    private IComputingAgent Add(ComputingAgentContext configuration)
    {
        var agent = _bridgeFactory.CreateAgent(configuration);
        agent.AgentStatusChanged += (_, changed) => OnAgentStatusChanged(agent, changed);
        _agents[agent.AgentInstanceId] = agent;
        _eventBusPipe.EnqueueEvent(new AgentsCollectionChangedEvent());
        return agent;
    }

    private void Remove(IComputingAgent agent)
    {
        // Only this agent leaves: one started again under the same id (the in-process agent) stays.
        if (!_agents.TryRemove(KeyValuePair.Create(agent.AgentInstanceId, agent)))
            return;
        _eventBusPipe.EnqueueEvent(new AgentsCollectionChangedEvent());
        // The agent leaves once its work is done: WaitUntilCompleteAndStop blocks until then.
        Task.Run(agent.WaitUntilCompleteAndStop);
    }

    public bool TryFindAgent(Guid agentInstanceId, out IComputingAgent computingAgentBridge) =>
        _agents.TryGetValue(agentInstanceId, out computingAgentBridge);

    public bool TryAcquireAgentLease(Guid agentInstanceId, out ILongLease<IComputingAgent> computingAgentBridge)
    {
        computingAgentBridge = null;
        if (!_agents.TryGetValue(agentInstanceId, out var agent))
            return false;
        computingAgentBridge = _leaseManager.AcquireLongLease(agent);
        return true;
    }

    public List<IComputingAgent> GetAll() => _agents.Values.ToList();

    public Task StopAllAgents() => Task.WhenAll(_agents.Values.Select(agent => agent.CancellAllAndStopSafe()));

    /// <summary>
    /// Every ready agent gets the server's licence key again (after the key has changed).
    /// </summary>
    public void ReinstallLicenses()
    {
        foreach (var agent in _agents.Values.Where(a => a.Status.IsReady))
        {
            InstallLicenseAsync(agent).ContinueWith(
                t => _eventBusPipe.LogException(t.Exception!, $"Licence not installed on worker '{agent.DisplayName}'"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>
    /// The agent runs with the server's licence key; a key it refuses is logged, and its runs end in
    /// the licence refusal.
    /// </summary>
    private async Task InstallLicenseAsync(IComputingAgent agent)
    {
        using var licenseContent = _licenseManager.GetLicenseContent();
        var result = await agent.AgentManagement.LicenseInstall(licenseContent).ConfigureAwait(false);
        if (!result.IsValid)
            _eventBusPipe.LogError($"Worker '{agent.DisplayName}' holds no valid licence: {result.Message}");
    }

    public void PropagateOutgoingSslSettings(OutgoingSslSettings outgoingSslSettings)
    {
        foreach (var agent in _agents.Values.Where(a => a.Status.IsReady))
        {
            agent.AgentManagement.ConfigureOutgoingSsl(outgoingSslSettings).ContinueWith(
                t => _eventBusPipe.LogException(t.Exception!, $"Outgoing SSL settings not applied on worker '{agent.DisplayName}'"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public void StartCollectMetrics()
    {
        _metricsTimer ??= _timerFactory.CreateTimer(_ =>
        {
            var agentMetrics = new List<Morph.Server.FSLogic.Models.AgentMetrics>();
            foreach (var agent in _agents.Values)
            {
                var metrics = agent.RefreshMetrics();
                if (metrics != null)
                    agentMetrics.Add(new Morph.Server.FSLogic.Models.AgentMetrics(agent.AgentInstanceId, (ulong)metrics.RAMMemory));
            }
            _eventBusPipe.EnqueueEvent(new AgentsMetricsUpdatedEvent(agentMetrics.ToArray()));
        }, null, TimeSpan.Zero, MetricsInterval);
    }

    public void MarkForRemoval(IComputingAgent computingAgentBridge) => _leaseManager.MarkForRemoval(computingAgentBridge);

    /// <summary>
    /// A stopped or failed agent takes its computations with it (AgentStoppedEvent).
    /// </summary>
    private void OnAgentStatusChanged(IComputingAgent agent, AgentStatusChanged changed)
    {
        _eventBusPipe.EnqueueEvent(new AgentStatusChangedEvent(agent, changed.PreviousStatus, changed.NewStatus));
        if (changed.NewStatus is AgentStatus.Stopped or AgentStatus.Failed)
        {
            var reason = (changed.NewStatus as AgentStatus.Failed)?.Exception ?? new Exception($"Worker '{agent.DisplayName}' stopped");
            _computationsMailbox.Enqueue(new AgentStoppedEvent(agent.AgentInstanceId, reason));
        }
    }

    public async Task HandleAsync(AgentEvent value)
    {
        if (!_agents.TryGetValue(value.AgentInstanceId, out var agent))
        {
            _eventBusPipe.LogError($"Message {value.GetType().Name} of an unknown worker {value.AgentInstanceId}");
            return;
        }

        switch (value)
        {
            case AgentStageReportEvent { ReportedStage: AgentReportedStage.ReadyToInitialize }:
                await InitializeAsync(agent).ConfigureAwait(false);
                break;
            case AgentStageReportEvent stage:
                // A worker going down is seen by its bridge when its process ends.
                _eventBusPipe.LogInfo($"Worker '{agent.DisplayName}' reports {stage.ReportedStage?.GetType().Name}");
                break;
            case AgentRunSessionProviderEvent { RunSessionProviderEvent: RunSessionProviderEvent.RunSessionsCountChanged count }:
                agent.UpdateRunSessionsCount(count.RunSessionsCount);
                _eventBusPipe.EnqueueEvent(new AgentJobsCountChangedEvent(agent, count.RunSessionsCount));
                break;
            default:
                await _computationsMailbox.EnqueueAsync(value).ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// The agent gets the server's configuration, licence, data types map and outgoing SSL settings, is
    /// set running on its side and then on this one; its drive mappings are applied last.
    /// </summary>
    private async Task InitializeAsync(IComputingAgent agent)
    {
        try
        {
            var management = agent.AgentManagement;
            var settings = _settingsManager.CurrentSettings;
            await management.Configure(new AgentConfiguration(settings.ProductId, _applicationPathMappingService.OtherLogsFolder)).ConfigureAwait(false);
            await InstallLicenseAsync(agent).ConfigureAwait(false);
            await management.UploadDataTypesMap(_datatypesMap.GetContent()).ConfigureAwait(false);
            await management.ConfigureOutgoingSsl(settings.OutgoingSsl).ConfigureAwait(false);
            await management.SetAgentInternalStateToRunning().ConfigureAwait(false);
            agent.ChangeStateToRunning();
            await agent.InitDriveMappingManagerAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex, $"Worker '{agent.DisplayName}' initialization failed");
            agent.FailWithException(nameof(InitializeAsync), ex);
        }
    }

    public Task HandleException(AgentEvent value, Exception ex)
    {
        _eventBusPipe.LogException(ex, $"Error during {value.GetType().Name} agent message handling");
        return Task.CompletedTask;
    }
}
