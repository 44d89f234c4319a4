/*
 * Declares an event queue with synchronous and asynchronous enqueue, plus a way to set its
 * consumer.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Interfaces
{
    public interface IMailboxServiceBase<TEvent>
    {
        void Enqueue(TEvent @event);
        Task EnqueueAsync(TEvent @event);
        void SetConsumer(ICanConsumeAsync<TEvent> consumer);
    }
}
