/*
 * Contract for chains that register disposables and dispose them together.
 */
namespace Morph.CSContracts.Disposable
{
    public interface IDisposableChain : IDisposable
    {
        void RegisterForDispose(IDisposable disposableItem);
        T Register<T>(T disposableItem) where T : class, IDisposable;
    }
}
