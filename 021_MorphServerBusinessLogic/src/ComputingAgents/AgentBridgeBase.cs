/*
 * Wraps one computing agent behind status-gated accessors. Its file system, management,
 * run-session, project, RPC and drive-mapping services are injected once, and each getter throws
 * AgentNotReadyException until _status reaches a stage where that service may be used. Derived
 * classes drive the lifecycle through ChangeStatus, which raises AgentStatusChanged. On the first
 * Stopped, Running or Failed status it also completes the startup task that OnStartupComplete
 * callbacks are chained on. RefreshMetrics and UpdateRunSessionsCount write into the metrics
 * carried by the current status object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public abstract class AgentBridgeBase
{
    private readonly   IAgentFileSystem     _agentFileSystem;
    private readonly   IAgentManagement     _agentManagement;
    private readonly   IMorphProjectServices   _morphProjectServices;
    private readonly   IAgentRpcServices        _rpcServices;
    private readonly   IServerLogger           _serverLogger;
    private readonly   IRunSessionsClient      _runSessionsClient;
    private readonly   IDriveMappingManager  _driveMappingManager;
    /// <summary>
    /// Tail of the startup callback chain. It starts as _startCompetedSource.Task and each
    /// OnStartupComplete call replaces it, so a new callback waits for all earlier ones.
    /// </summary>
    protected          Task<IComputingAgent> _onStartupCompleted;
    public abstract string DisplayName { get; }
    public abstract void FailIfAgentStillStarting();

    /// <summary>
    /// Current agent status. Do not use, except for status read only purposes.
    /// Otherwise use managed property
    /// </summary>
    public AgentStatus                       Status                => _status;
    public Guid AgentInstanceId { get; }
    public event EventHandler<AgentStatusChanged>? AgentStatusChanged;
    /// <summary>
    /// Volatile so that readers on other threads see the latest ChangeStatus assignment; no lock
    /// guards it.
    /// </summary>
    protected    volatile AgentStatus                 _status = new AgentStatus.NeverStarted();
    protected    TaskCompletionSource<IComputingAgent> _startCompetedSource = new();

    protected AgentBridgeBase(Guid agentInstanceId,
        IAgentFileSystem fileSystem,
        IAgentManagement agentManagement,
        IRunSessionsClient runSessionsClient,
        IMorphProjectServices morphProjectServices,
        IAgentRpcServices rpcServices,
        IDriveMappingManager driveMappingManager,
        IServerLogger serverLogger)
    {
        AgentInstanceId = agentInstanceId;
        _agentFileSystem  = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _agentManagement  = agentManagement ?? throw new ArgumentNullException(nameof(agentManagement));
        _runSessionsClient = runSessionsClient ?? throw new ArgumentNullException(nameof(runSessionsClient));
        _driveMappingManager = driveMappingManager ?? throw new ArgumentNullException(nameof(driveMappingManager));
        _morphProjectServices =
            morphProjectServices ?? throw new ArgumentNullException(nameof(morphProjectServices));
        _rpcServices   = rpcServices;
        _serverLogger  = serverLogger;
        _onStartupCompleted = _startCompetedSource.Task;
    }

    /// <summary>
    /// Each call wraps the current tail in a continuation that awaits t, discards any exception
    /// from it and passes the same agent on. Unwrap flattens the nested task into the new tail, so
    /// callbacks run in registration order and a failing one does not stop the rest.
    /// </summary>
    public void OnStartupComplete(Func<IComputingAgent, Task> t)
    {
        var continued = _onStartupCompleted.ContinueWith(async s =>
        {
            try
            {
                await t(s.Result).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            return s.Result;
        }).Unwrap();
        _onStartupCompleted = continued;
    }

    public IAgentFileSystem       FileSystem =>
        !_status.IsReady
            ? throw new AgentNotReadyException(DisplayName)
            : _agentFileSystem;

    /// <summary>
    /// Refused only in NeverStarted and ProcessStarting, which is looser than the IsReady getters,
    /// so CancellAllAndStopSafe can reach it while the agent is Running or Stopping.
    /// </summary>
    public IAgentManagement       AgentManagement =>
        _status.AgentStatusType is AgentStatusType.NeverStarted or AgentStatusType.ProcessStarting
        ? throw new AgentNotReadyException(DisplayName)
        : _agentManagement;

    public IRunSessionsClient     RunSessionsClient =>
        !_status.IsReady
            ? throw new AgentNotReadyException(DisplayName)
            : _runSessionsClient;
    public IMorphProjectServices    MorphProjectServices =>
        !_status.IsReady
            ? throw new AgentNotReadyException(DisplayName)
            : _morphProjectServices;

    public IAgentRpcServices         RpcServices =>
        !_status.IsReady
            ? throw new AgentNotReadyException(DisplayName)
            : _rpcServices;

    /// <summary>
    /// Casts to the concrete DriveMappingManager, so any other IDriveMappingManager implementation
    /// throws InvalidCastException; no status check applies here.
    /// </summary>
    public async Task InitDriveMappingManagerAsync(CancellationToken cancellationToken)
    {
        await ((Morph.Server.FSLogic.DriveMapping.DriveMappingManager)_driveMappingManager).InitAsync(cancellationToken).ConfigureAwait(false);
    }
    
    public IDriveMappingManager DriveMappingManager =>
        _status.AgentStatusType is AgentStatusType.NeverStarted or AgentStatusType.ProcessStarting or AgentStatusType.Stopped
        ? throw new AgentNotReadyException(DisplayName)
        : _driveMappingManager;

    protected void ChangeStatus(AgentStatus newStatus)
    {
        if (newStatus == null) throw new ArgumentNullException(nameof(newStatus));
        var prevStatus = _status;
        _status = newStatus;
        if (newStatus is AgentStatus.Stopped or AgentStatus.Running or AgentStatus.Failed)
        {
            // Example: a change from Initializing to Failed still completes startup, so
            // OnStartupComplete callbacks also run after a failed start. The cast requires the
            // derived class to implement IComputingAgent.
            _startCompetedSource.TrySetResult((IComputingAgent)this);
        }
        AgentStatusChanged?.Invoke(this, new AgentStatusChanged(prevStatus, newStatus));
    }

    
    /// <summary>
    /// Only Running, Initializing and Stopping carry a process to measure; any other status yields
    /// null.
    /// </summary>
    public AgentProcessMetrics? RefreshMetrics()
    {
        switch (_status)
        {
            case AgentStatus.Running s:
                return s.AgentProcessMetrics.UpdateMetrics(s.Process);
            case AgentStatus.Initializing s:
                return s.AgentProcessMetrics.UpdateMetrics(s.Process);
            case AgentStatus.Stopping s:
                return s.AgentProcessMetrics.UpdateMetrics(s.Process);
            default:
                return null;
        }
    }

    /// <summary>
    /// Only Running and Stopping hold working metrics; in any other status the count is dropped.
    /// </summary>
    public void UpdateRunSessionsCount(int runSessionsCount)
    {
        switch (_status)
        {
            case AgentStatus.Running s:
                s.AgentWorkingMetrics.JobsCount = runSessionsCount;
                break;
            case AgentStatus.Stopping s:
                s.AgentWorkingMetrics.JobsCount = runSessionsCount;
                break;
            default:
                return;
        }
    }

    public void SaveRunningState()
    {
        if (Status.IsReady) ((Morph.Server.FSLogic.DriveMapping.DriveMappingManager)_driveMappingManager).SaveMemo();
    }

    /// <summary>
    /// A Running agent is told to cancel and stop, then becomes Stopping with the same process and
    /// metrics. A Stopping agent is told again, and a Failed one goes straight to Stopped without
    /// contacting the agent; other statuses are untouched. Exceptions are discarded, and a throwing
    /// CancellAllAndStop leaves the status unchanged.
    /// </summary>
    public async Task CancellAllAndStopSafe()
    {
        try
        {
            switch (_status)
            {
                case AgentStatus.Running r:
                    await AgentManagement.CancellAllAndStop().ConfigureAwait(false);
                    ChangeStatus(new AgentStatus.Stopping(r.Process, r.AgentWorkingMetrics, r.AgentProcessMetrics));
                    break;
                case AgentStatus.Stopping:
                    await AgentManagement.CancellAllAndStop().ConfigureAwait(false);
                    break;
                case AgentStatus.Failed:
                    ChangeStatus(new AgentStatus.Stopped());
                    break;
            }
        }
        catch (Exception)
        {
        }
    }
}
