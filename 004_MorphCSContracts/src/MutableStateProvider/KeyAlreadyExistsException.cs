namespace Morph.CSContracts.MutableStateProvider;

/// <summary>
/// Exception thrown when attempting to create a state that already exists.
/// </summary>
public class KeyAlreadyExistsException : MutableStateException
{
    /// <summary>
    /// Creates a new <see cref="KeyAlreadyExistsException"/>.
    /// </summary>
    public KeyAlreadyExistsException()
        : base("A state with the specified key already exists.")
    {
    }
}
