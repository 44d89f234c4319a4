/*
 * Contract for starting a run session, querying it by id and cancelling it by token, implemented
 * by both the in-process and the remote agent proxies.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    public interface IRunSessions
    {
        Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest);
        RunSessionInfo GetInfo(Guid runSessionId);
        Task<RunSessionInfo> Cancel(string runSessionToken);
    }
}
