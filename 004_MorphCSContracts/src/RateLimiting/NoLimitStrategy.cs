using Morph.CSContracts.Util;

namespace Morph.CSContracts.RateLimiting;



/// <summary>
/// Does not throttle calls, is available for times where a limiter is required, but you don't want it
/// to limit or have any effect.  Simply returns a lease (without checking any thing).
/// </summary>
public sealed class NoLimitStrategy : IRateLimitStrategy, IDisposable
{
    public NoLimitStrategy()
    { }
      
    public Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
    {
       // Hands out one shared lease instance that does nothing when disposed, so callers can
       // always dispose it.
       return Task.FromResult((IDisposable)EmptyDispose.Instance);
    }

    /// <summary>
    /// Always succeeds.
    /// </summary>
    public bool TryAcquire(out IDisposable lease)
    {
        lease = EmptyDispose.Instance;
        return true;
    }

    public void Dispose()
    {}
}
