namespace Morph.CSContracts.Encryption;

/// <summary>
/// Identifies which client is requesting or storing a session.
/// </summary>
public enum SessionConsumer
{
    /// <summary>
    /// Explicit values keep stored session records bound to the same client.
    /// </summary>
    Desktop = 0,
    Launcher = 1,
    MorphCmd = 2
}
