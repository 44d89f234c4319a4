namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A token bucket allowing callQuota calls per quotaPeriodMs milliseconds; made without a quota it
/// does not throttle until RefreshQuotas gives it one (from the service's rate-limit replies).
/// </summary>
public class LambdaThrottle : AsyncTokenBucket
{
    public LambdaThrottle()
    { }

    public LambdaThrottle(int callQuota, int quotaPeriodMs)
        : base(callQuota, quotaPeriodMs)
    { }
}
