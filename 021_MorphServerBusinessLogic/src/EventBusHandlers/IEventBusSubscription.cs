using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public interface IEventBusSubscription<TEvent> where TEvent : EventBase
{
    void SetConsumer(Func<TEvent, Task> action);
}
