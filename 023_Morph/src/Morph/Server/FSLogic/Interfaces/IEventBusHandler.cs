using System;
using Morph.Server.FSLogic.Events;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Handles posted messages (internal bus)
/// </summary>
public interface IEventBusHandler : IHasKnowMessageTypes
{
    /// <summary>
    /// Receives bus events; only types listed in KnownMessageTypes are routed to this handler.
    /// </summary>
    void Post(EventBase message);
}

/// <summary>
/// Provides access to message types 
/// </summary>
public interface IHasKnowMessageTypes
{
    /// <summary>
    /// Gets duck-typed collection of event types this handler understand and can handle
    /// </summary>
    Type[] KnownMessageTypes { get; }
}
