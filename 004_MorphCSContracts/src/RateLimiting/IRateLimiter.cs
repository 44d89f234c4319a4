/*
 * Gets a rate-limit lease, either at once if available or asynchronously.
 */
namespace Morph.CSContracts.RateLimiting
{
    public interface IRateLimiter
    {
        bool TryAcquire(out IDisposable lease);

        Task<IDisposable> AcquireAsync(CancellationToken cancellationToken);
    }
}
