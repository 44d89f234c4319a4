/*
 * Declares an event queue with synchronous and awaitable enqueue, a setter for its async consumer,
 * and a completion call.
 */
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces;

public interface IMailboxQueue<TEvent>
{
    void Enqueue(TEvent evnt);

    Task EnqueueAsync(TEvent evnt);

    void SetConsumer(ICanConsumeAsync<TEvent> consumer);

    void Complete();
}
