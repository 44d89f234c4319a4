using System;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

/// <summary>
/// Provides the current time.
/// </summary>
public interface IDateTimeProvider
{
    /// <summary>
    /// Must return UTC; compare against other UTC values only.
    /// </summary>
    DateTime UtcNow { get; }
}
