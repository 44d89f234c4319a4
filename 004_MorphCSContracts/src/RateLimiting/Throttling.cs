namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// A call quota: CallQuota calls per QuotaPeriodMs milliseconds.
/// </summary>
public readonly record struct RateLimitValue(int CallQuota, int QuotaPeriodMs);

/// <summary>
/// The call rates the services allow, for their connectors' throttles.
/// </summary>
public static class RateLimitValues
{
    /// <summary>
    /// Salesforce allows 25 long-running requests at a time per organisation; the connector keeps to
    /// 25 calls a second.
    /// </summary>
    public static readonly RateLimitValue Salesforce = new(25, 1000);
}

public static class Throttling
{
    /// <summary>
    /// A throttle for the named service keeping to the given rate.
    /// </summary>
    public static IThrottle CreateRateLimit(string serviceName, RateLimitValue rateLimit)
        => new AsyncTokenBucket(rateLimit.CallQuota, rateLimit.QuotaPeriodMs);
}
