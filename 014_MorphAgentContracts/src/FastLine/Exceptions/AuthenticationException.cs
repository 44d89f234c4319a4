namespace Morph.AgentContracts.FastLine.Exceptions;

/// <summary>
/// The session token of a FastLine connection was refused.
/// </summary>
public sealed class AuthenticationException : Exception
{
    public AuthenticationException(string message)
        : base(message)
    {
    }
}
