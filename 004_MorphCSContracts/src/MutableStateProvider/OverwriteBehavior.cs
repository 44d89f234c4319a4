/*
 * Chooses what a write does when the key exists; the extra names alias Overwrite or
 * IgnoreIfExists.
 */
namespace Morph.CSContracts.MutableStateProvider
{
    public enum OverwriteBehavior
    {
        Overwrite = 0,
        ThrowIfExists,
        IgnoreIfExists,
        OverwriteExisting = Overwrite,
        OverwriteAny = Overwrite,
        IgnoreUpdate = IgnoreIfExists,
        WriteOnlyIfDoesNotExist = IgnoreIfExists
    }
}
