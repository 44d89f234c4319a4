using Morph.AgentContracts.Authentication;

namespace Morph.Agent.Authentication;

/// <summary>
/// AgentSessionStore implements this together with IAgentSessionProvider.
/// </summary>
public interface IAgentSessionValidator
{
    /// <summary>Validates the access token received from management server</summary>
    public bool ValidateSession(SessionToken sessionToken);
}
