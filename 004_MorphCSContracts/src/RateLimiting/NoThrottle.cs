using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A throttle that never makes a caller wait, for services without a rate limit of their own.
/// </summary>
public class NoThrottle : IThrottle
{
    public long CallQuota => 0;

    public long QuotaPeriodMs => 0;

    /// <summary>
    /// Quotas are ignored: there is nothing to limit.
    /// </summary>
    public Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default)
        => Task.CompletedTask;

    public Task WaitAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return Task.CompletedTask;
    }
}
