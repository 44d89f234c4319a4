using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Event bus that received events and distributes these events to its subscribers
/// </summary>
public interface IEventBusService
{
    /// <summary>
    /// Queues an event without waiting for handlers.
    /// </summary>
    void EnqueueEvent(EventBase evnt);
    /// <summary>
    /// Queues a command and completes when its processor returns a result.
    /// </summary>
    Task<AwaitableCommandResult<TResultData>> AwaitCommand<TResultData>(AwaitableCommandBase<TResultData> evnt);
    /// <summary>
    /// Starts shutdown of the bus.
    /// </summary>
    void BeginShutdown();
}
