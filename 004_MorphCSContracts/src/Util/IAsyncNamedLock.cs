/*
 * Takes an async lock per key and returns an IDisposable handle.
 */
namespace Morph.CSContracts.Util
{
    public interface IAsyncNamedLock<TObject>
    {
        Task<IDisposable> LockAsync(TObject key, CancellationToken cancellationToken);
    }
}
