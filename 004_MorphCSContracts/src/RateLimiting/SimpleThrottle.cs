namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A token bucket allowing callQuota calls per quotaPeriodMs milliseconds. Made without a quota it
/// does not throttle until RefreshQuotas gives it one.
/// </summary>
public class SimpleThrottle : AsyncTokenBucket
{
    public SimpleThrottle()
    { }

    public SimpleThrottle(int callQuota, int quotaPeriodMs)
        : base(callQuota, quotaPeriodMs)
    { }
}
