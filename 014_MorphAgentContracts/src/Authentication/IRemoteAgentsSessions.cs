/*
 * Maps session tokens to worker ids and back through Try-pattern lookups.
 */
namespace Morph.AgentContracts.Authentication;

public interface IRemoteAgentsSessions
{
    bool TryValidateSession(SessionToken token, out Guid workerId);
    bool TryGetSessionTokenByWorkerId(Guid workerId, out SessionToken sessionToken);
}
