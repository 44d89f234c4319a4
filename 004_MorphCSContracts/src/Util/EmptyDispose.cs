namespace Morph.CSContracts.Util;

/// <summary>
/// Instance can be handed out wherever an IDisposable is required but there is nothing to release.
/// </summary>
public sealed class EmptyDispose : IDisposable
{
    // Private constructor prevents external instantiation
    private EmptyDispose() { }

    // Shared singleton instance
    public static readonly EmptyDispose Instance = new EmptyDispose();

    public void Dispose()
    {
        // Intentionally left blank: acts as a "null object" pattern for IDisposable
    }
}
