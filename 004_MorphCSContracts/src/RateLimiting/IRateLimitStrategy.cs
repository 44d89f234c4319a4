namespace Morph.CSContracts.RateLimiting
{
    public interface IRateLimitStrategy : IDisposable
    {
        /// <summary>
        /// Gets a throttle lease. Waits if there is no call quota left.
        /// Performs the check and the decrement atomically.
        /// </summary>
        Task<IDisposable> AcquireAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns false without waiting when no quota is left.
        /// </summary>
        bool TryAcquire (out IDisposable lease);
    }
}
