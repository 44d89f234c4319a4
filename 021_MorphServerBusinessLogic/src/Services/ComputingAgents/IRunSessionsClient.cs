using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

/// <summary>
/// Client for starting and ending run sessions on one agent.
/// </summary>
public interface IRunSessionsClient
{
    /// <summary>
    /// Submits a run session to the agent, upon initiation from an external source.
    /// Returns the start response or throws an exception.
    /// </summary>
    /// <returns>Run session start response</returns>
    Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest);

    /// <summary>Cancels the run session
    /// </summary>
    public Task<RunSessionInfo> Cancel(string runSessionToken);

    /// <summary>
    /// Marks a run session failed with a reason and returns its resulting info.
    /// </summary>
    Task<RunSessionInfo> Fail(string runSessionToken, string reason);
    
    /// <summary>
    /// Fails every run session on the agent with the same reason.
    /// </summary>
    Task ForceAllToFail(string reason);
}
