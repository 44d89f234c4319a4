using Morph.AgentContracts.Authentication;

namespace Morph.AgentContracts.FastLine.Interceptors;

/// <summary>
/// Accepts exactly one session token, compared in fixed time, and names the one entity it belongs to.
/// </summary>
public sealed class SingleTokenValidator : ITokenValidator
{
    private readonly SessionToken _token;
    private readonly string _entityId;

    public SingleTokenValidator(SessionToken token, string entityId)
    {
        if (token.IsEmpty)
            throw new ArgumentException("The session token is empty.", nameof(token));
        _token = token;
        _entityId = entityId ?? throw new ArgumentNullException(nameof(entityId));
    }

    /// <summary>The entity id for the expected token; null for any other token.</summary>
    public string Validate(ReadOnlySpan<byte> token)
    {
        if (token.Length != SessionToken.Size)
            return null!;

        return _token.FixedTimeEquals(new SessionToken(token)) ? _entityId : null!;
    }
}
