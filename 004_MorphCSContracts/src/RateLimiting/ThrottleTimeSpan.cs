namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A token bucket allowing callQuota calls in each span of quotaPeriodMs milliseconds.
/// </summary>
public class ThrottleTimeSpan : AsyncTokenBucket
{
    public ThrottleTimeSpan(int callQuota, int quotaPeriodMs)
        : base(callQuota, quotaPeriodMs, startFull: true)
    { }
}
