using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// Three limits at once: callsPerSecond in any second, callsPerMinute in any minute and
/// callsPerHour in any hour. A caller waits until all three allow the call. The quota it reports
/// (and RefreshQuotas changes) is the per-second one.
/// </summary>
public class FixedWindowSlidingThrottleWithPerMinuteAndPerHour : IThrottle
{
    readonly AsyncTokenBucket _perSecond;
    readonly AsyncTokenBucket _perMinute;
    readonly AsyncTokenBucket _perHour;

    public FixedWindowSlidingThrottleWithPerMinuteAndPerHour(int callsPerSecond, int callsPerMinute, int callsPerHour)
    {
        // The longer windows start full, so the first calls are held back only by the per-second limit.
        _perSecond = new AsyncTokenBucket(callsPerSecond, 1000);
        _perMinute = new AsyncTokenBucket(callsPerMinute, 60 * 1000, startFull: true);
        _perHour = new AsyncTokenBucket(callsPerHour, 60 * 60 * 1000, startFull: true);
    }

    public long CallQuota => _perSecond.CallQuota;

    public long QuotaPeriodMs => _perSecond.QuotaPeriodMs;

    public Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default)
        => _perSecond.RefreshQuotas(callQuota, quotaPeriodMs, token);

    public async Task WaitAsync(CancellationToken token = default)
    {
        await _perHour.WaitAsync(token);
        await _perMinute.WaitAsync(token);
        await _perSecond.WaitAsync(token);
    }
}
