/*
 * Lets callers hand over IDisposable items for later disposal.
 */
namespace Morph.CSContracts.Disposable
{
    public interface ICanRegisterForDispose
    {
        void RegisterForDispose(IDisposable disposableItem);
    }
}
