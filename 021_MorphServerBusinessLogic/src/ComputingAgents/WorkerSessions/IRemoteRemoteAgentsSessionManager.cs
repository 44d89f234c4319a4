/*
 * Manages agent sessions: it creates a bootstrap otp per agent instance, exchanges a worker
 * instance id and otp for a session token, and removes sessions by instance id.
 */
using System;
using Morph.AgentContracts.Authentication;

namespace Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;

public interface IRemoteRemoteAgentsSessionManager : IRemoteAgentsSessions
{
    string CreateBootstrapOtp(Guid agentInstanceId);

    bool TryExchangeBootstrap(Guid workerInstanceId, string otp, out SessionToken sessionToken);

    bool RemoveByAgentInstanceId(Guid agentInstanceId);
}
