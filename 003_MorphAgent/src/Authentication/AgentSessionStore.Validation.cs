using Morph.AgentContracts.Authentication;

namespace Morph.Agent.Authentication;

public sealed partial class AgentSessionStore
{
    /// <inheritdoc />
    public bool ValidateSession(SessionToken sessionToken)
    {
        // Before the session is set no token is valid; the comparison takes the same time
        // wherever the presented token differs.
        var snapshot = _holder;
        return snapshot is not null
            && !sessionToken.IsEmpty
            && snapshot.Token.FixedTimeEquals(sessionToken);
    }
}
