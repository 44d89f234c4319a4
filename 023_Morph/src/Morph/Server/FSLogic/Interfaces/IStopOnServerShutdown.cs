#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Marks an event handler whose mailbox is completed when the server shuts down, so it takes no
/// new events while the server stops.
/// </summary>
public interface IStopOnServerShutdown
{
}
