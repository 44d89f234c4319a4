/*
 * Serves run-session requests for an agent that runs inside the server process by passing each
 * call straight to the injected run-session agent provider. Start forwards to StartRunSession and
 * Cancel to CancelRunSession, and their results are returned unchanged, with no mapping or
 * argument checks here.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy
{
    /// <summary>
    /// An agent client wrapper for executing datadriver inside the middleware server process.
    /// </summary>
    class RunSessions : IRunSessions
    {
        /// <summary>
        /// Set once in the constructor; all of this class's work goes through it.
        /// </summary>
        private readonly IRunSessionsAgentProvider _runSessionsAgentProvider;

        public RunSessions(IRunSessionsAgentProvider runSessionsAgentProvider)
        {
            _runSessionsAgentProvider = runSessionsAgentProvider;
        }

        public async Task<RunSessionInfo> Cancel(string runSessionToken)
        {
            return await _runSessionsAgentProvider.CancelRunSession(runSessionToken);
        }

        public RunSessionInfo GetInfo(Guid runSessionId)
        {
            throw new NotSupportedException();
        }

        public async Task<RunSessionStartResponse> Start(RunSessionStartRequest runSessionStartRequest)
        {
            return await _runSessionsAgentProvider
                .StartRunSession(runSessionStartRequest);
        }
    }
}
