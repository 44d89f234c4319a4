namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// The throttle of connectors whose service sets no rate limit: callers never wait.
/// </summary>
public class NullThrottle : NoThrottle
{
}
