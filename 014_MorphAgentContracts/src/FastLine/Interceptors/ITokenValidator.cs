namespace Morph.AgentContracts.FastLine.Interceptors;

/// <summary>
/// Validates session tokens for FastLine protocol connections.
/// </summary>
public interface ITokenValidator
{
    /// <summary>
    /// Takes the raw token bytes and returns a string result.
    /// </summary>
    string Validate(ReadOnlySpan<byte> token);
}
