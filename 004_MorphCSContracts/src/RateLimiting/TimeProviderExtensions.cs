using System;

namespace Morph.CSContracts.RateLimiting;

/// <summary>
/// Helper methods on <see cref="TimeProvider"/> used by the rate-limiting strategies.
/// </summary>
public static class TimeProviderExtensions
{
    /// <summary>
    /// Strategies store plain UTC DateTime values, so the offset from GetUtcNow is dropped here.
    /// </summary>
    public static DateTime UtcDateTime(this TimeProvider timeProvider) => timeProvider.GetUtcNow().UtcDateTime;
}
