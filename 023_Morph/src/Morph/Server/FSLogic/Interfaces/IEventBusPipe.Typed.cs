#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// The event bus pipe of one service type, so that each service is given a pipe of its own
/// (EventBusPipe&lt;T&gt; is the one the server builds).
/// </summary>
public interface IEventBusPipe<T> : IEventBusPipe
{
}
