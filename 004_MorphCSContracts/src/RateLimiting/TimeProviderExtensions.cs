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

    /// <summary>
    /// The pause still needed before the next call when the window is measured from lastCallTime:
    /// null once perTime has passed since then (or when there was no call yet).
    /// </summary>
    public static TimeSpan? PauseCheck(this TimeProvider timeProvider, DateTime lastCallTime, TimeSpan perTime)
    {
        var elapsed = timeProvider.UtcDateTime() - lastCallTime;
        return elapsed >= perTime ? null : perTime - elapsed;
    }
}
