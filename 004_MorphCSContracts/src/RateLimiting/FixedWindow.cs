namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// At most callQuota calls in each window of windowMs milliseconds; the allowance is renewed when
/// a window ends.
/// </summary>
public class FixedWindow : AsyncTokenBucket
{
    public FixedWindow(int callQuota, int windowMs)
        : base(callQuota, windowMs)
    { }
}
