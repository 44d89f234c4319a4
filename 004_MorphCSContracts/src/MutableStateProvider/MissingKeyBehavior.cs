/*
 * Chooses to throw or use a default on a missing key; ThrowIfMissing and Fail alias Throw.
 */
namespace Morph.CSContracts.MutableStateProvider
{
    public enum MissingKeyBehavior
    {
        Throw = 0,
        UseDefault,
        ThrowIfMissing = Throw,
        Fail = Throw
    }
}
