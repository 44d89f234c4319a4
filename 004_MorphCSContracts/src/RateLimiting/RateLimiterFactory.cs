namespace Morph.CSContracts.RateLimiting;

public static class RateLimiterFactory
{
    /// <summary>
    /// A throttle allowing callQuota calls per quotaPeriodMs milliseconds.
    /// </summary>
    public static IThrottle CreateThrottle(int callQuota, int quotaPeriodMs)
        => new AsyncTokenBucket(callQuota, quotaPeriodMs);
}
