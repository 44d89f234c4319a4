using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

/// <summary>
/// Gives the real system clock in UTC behind an interface, so code that reads the time can be given
/// another clock.
/// </summary>
public class DateTimeProvider : IDateTimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
