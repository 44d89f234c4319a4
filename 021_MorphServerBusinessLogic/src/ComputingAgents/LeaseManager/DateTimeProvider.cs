using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

/// <summary>
/// Gives the real system clock in UTC behind an interface, so code that reads the time can be given
/// another clock; the lease manager and the server-side services (the agents session manager) take it
/// under their two interfaces of one shape.
/// </summary>
public class DateTimeProvider : IDateTimeProvider, Morph.Server.FSLogic.Interfaces.IDateTimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
