using System;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Provides values proccesed as UTC
/// </summary>
public interface IDateTimeProvider
{
    /// <summary>
    /// Universally coordinated date+time 
    /// </summary>
    DateTime UtcNow { get; }
}
