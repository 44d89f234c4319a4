namespace Morph.DataDrivers.RepositoryProviders;

/// <summary>
/// Thrown when a repository provider cannot find the requested record in the underlying store.
/// </summary>
public sealed class RecordNotFoundException : RepositoryProviderException
{
    /// <summary>Initialises a new instance with a descriptive message.</summary>
    /// <param name="message">Human-readable error description.</param>
    public RecordNotFoundException(string message) : base(message)
    {
    }

    /// <summary>Initialises a new instance with a default message.</summary>
    public RecordNotFoundException() : this(StringResolver.Lookup(-1523472042))
    {
    }
}
