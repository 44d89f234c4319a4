/*
 * Exposes a call quota per period in milliseconds; RefreshQuotas takes optional new values, and
 * WaitAsync awaits the throttle.
 */
namespace Morph.CSContracts.RateLimiting
{
    public interface IThrottle
    {
        long CallQuota { get; }

        long QuotaPeriodMs { get; }

        Task RefreshQuotas(
            int? callQuota = null,
            int? quotaPeriodMs = null,
            CancellationToken token = default);

        Task WaitAsync(CancellationToken token = default);
    }
}
