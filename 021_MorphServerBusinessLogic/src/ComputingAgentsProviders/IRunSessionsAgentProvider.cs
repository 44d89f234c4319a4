using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// The run sessions an agent executes: starts, fails and cancels them, and tells when none are
    /// left.
    /// </summary>
    public interface IRunSessionsAgentProvider
    {
        /// <summary>
        /// Raised when the last run session has gone.
        /// </summary>
        event EventHandler RunSessionsQueueEmpty;

        bool IsRunSessionsQueueEmpty { get; }

        Task ForceAllToFail(string reason);

        Task<RunSessionStartResponse> StartRunSession(RunSessionStartRequest request);

        Task<RunSessionInfo> FailRunSession(string runSessionToken, string reason);

        Task<RunSessionInfo> CancelRunSession(string runSessionToken);

        void CancelAllSession();

        /// <summary>
        /// Takes no more commands after those already queued.
        /// </summary>
        void Complete();
    }
}
