/*
 * One computing agent process: identity, account, status with a change event, sub-services for
 * files, projects, run sessions, RPC and drive mapping, plus process start and kill, state
 * transitions, stopping, metrics and startup hooks. Management commands come through the inherited
 * AgentManagement property.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IComputingAgent : ICanManageAgent
{
    event EventHandler<AgentStatusChanged> AgentStatusChanged; 
    
    Guid AgentInstanceId { get; }
    IAgentFileSystem FileSystem { get; }
    IMorphProjectServices MorphProjectServices { get; }
    IRunSessionsClient RunSessionsClient { get; }
    IAgentRpcServices RpcServices { get; }
    IDriveMappingManager DriveMappingManager { get; }

    AgentStatus Status { get; }
    void StartProcess();
    void KillProcess();
    void SetStartContext(AgentStartingContextBase context);

    void ChangeStateToRunning();
    void FailIfAgentStillStarting();
    void FailWithException(string location, Exception ex);

    string DisplayName { get; }
    Guid RunAsAccountId { get; }
    string WindowsAccount { get; }
    /// <summary>
    /// Stopping comes in two shapes: a void wait-until-complete call, and a cancel-all call that
    /// returns a task.
    /// </summary>
    void WaitUntilCompleteAndStop();
    Task CancellAllAndStopSafe();
    void ChangeStateToStopped();
    AgentProcessMetrics RefreshMetrics();
    void UpdateRunSessionsCount(int runSessionsCount);

    /// <summary>
    /// Registers an asynchronous callback that receives this agent.
    /// </summary>
    void OnStartupComplete(Func<IComputingAgent, Task> t);
    void SaveRunningState();
    Task InitDriveMappingManagerAsync(System.Threading.CancellationToken cancellationToken);
    void AttachExisting();
}
