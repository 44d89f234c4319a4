#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Marks a service that consumes messages from a mailbox queue, so the container can find and start
/// every consumer together with the server.
/// </summary>
public interface IConsumer
{
}
