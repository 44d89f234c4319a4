using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

/// <summary>
/// Agent that runs inside the server process itself; the lifecycle calls for starting, killing and
/// stopping do nothing, and only the status moves from Initializing to Running or Failed.
/// </summary>
public class InProcComputingAgentBridge : AgentBridgeBase, IComputingAgent, ICanManageAgent
{
    public Guid RunAsAccountId { get; }
    private readonly IServiceAccountResolver serviceAccountResolver;
    readonly IServerLogger _serverLogger;

    // InProc agent uses a well-known, hardcoded ID on both this side (bridge)
    // and on the Managable side (orchestrator handlers).
    // This is a singleton agent, so no need for dynamic IDs.
    public static readonly Guid InstanceId = Guid.Parse("c10f31b5-cd11-4050-8a25-7e57f0ed96cd");

    public override string DisplayName
    {
        get
        {
            return serviceAccountResolver.ServiceAccountName + " (Default)";
        }
    }

    public string WindowsAccount
    {
        get
        {
            return serviceAccountResolver.ServiceAccountName;
        }
    }

    public InProcComputingAgentBridge(
        Guid runAsAccountId,
        IServiceAccountResolver serviceAccountResolver,
        IServerLogger serverLogger,
        IAgentFileSystem fileSystem,
        IAgentManagement agentManagement,
        IRunSessionsClient runSessionsClient,
        IMorphProjectServices morphProjectServices,
        IAgentRpcServices rpcServices,
        IDriveMappingManager driveMappingManager)
        : base(InstanceId, fileSystem, agentManagement, runSessionsClient, morphProjectServices, rpcServices, driveMappingManager, serverLogger)
    {
        RunAsAccountId = runAsAccountId;
        var process = System.Diagnostics.Process.GetCurrentProcess();
        // The status starts as Initializing with the server's own process and metrics;
        // ChangeStateToRunning carries both over into Running.
        this._status = new AgentStatus.Initializing(process, new AgentProcessMetrics(process));
        this.serviceAccountResolver = serviceAccountResolver;
        this._serverLogger = serverLogger ?? throw new ArgumentNullException(nameof(serverLogger));
    }

    public void StartProcess()
    {
        // For InProc agent there's no actual process to start
        _serverLogger.LogDebug("InProc Agent started");
    }

    public void AttachExisting()
    {
        // For InProc agent the process is the server's own, there's nothing to attach to
        _serverLogger.LogDebug("InProc Agent attached");
    }

    public void KillProcess()
    {
        // InProc agent runs within the same process, cannot meaningfully kill
    }

    public void SetStartContext(AgentStartingContextBase context)
    {
        // For InProc agent, we don't need to serialize the context
        // as it runs within the same process and can access data directly
    }

    /// <summary>
    /// May be called only once, while the status is Initializing; any other status throws.
    /// </summary>
    public void ChangeStateToRunning()
    {
        // Transition from Initializing to Running state
        if (this.Status is AgentStatus.Initializing initializingState)
        {
            this.ChangeStatus(new AgentStatus.Running(initializingState.Process, initializingState.AgentProcessMetrics));
        }
        else
        {
            throw new InvalidOperationException("Worker is not initializing state.");
        }
    }

    public void WaitUntilCompleteAndStop()
    {
        // InProc agent doesn't need special waiting logic
    }

    public void ChangeStateToStopped()
    {
        // InProc agent doesn't need special stopping logic
    }

    /// <summary>
    /// Only an agent still in Initializing is marked Failed; Running or already-failed agents are
    /// left as they are.
    /// </summary>
    public override void FailIfAgentStillStarting()
    {
        try
        {
            // For InProc agent, we still fail if it's stuck initializing
            if (this._status is AgentStatus.Initializing)
            {
                this.ChangeStatus(new AgentStatus.Failed(new Exception("Worker initialization failed within timeout")));
            }
        }
        catch (Exception)
        {
            // Silently ignore failures during failure processing
        }
    }

    /// <summary>
    /// Like FailIfAgentStillStarting, this records the exception only while the status is
    /// Initializing; at any later point the call does nothing, and the location is not used.
    /// </summary>
    public void FailWithException(string location, Exception ex)
    {
        try
        {
            if (this._status is AgentStatus.Initializing)
            {
                this.ChangeStatus(new AgentStatus.Failed(ex));
            }
        }
        catch (Exception)
        {
            // Silently ignore failures during failure processing
        }
    }
}
