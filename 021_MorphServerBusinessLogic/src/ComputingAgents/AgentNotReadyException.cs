/*
 * Exception whose message names the given account as not ready; AgentBridgeBase passes its
 * DisplayName.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class AgentNotReadyException : Exception
{
    public AgentNotReadyException(string runAsAccountName) : base($"Account \"{runAsAccountName}\" is not ready.")
    {
    }
}
