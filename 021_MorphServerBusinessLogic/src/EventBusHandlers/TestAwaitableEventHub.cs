/*
 * Answers three test awaitable events in different ways. The first receives a result holding a new
 * Guid, the second makes the handler throw, and the third is returned without any result.
 */
using Morph.Server.FSLogic.Events.AwaitableEvents;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using AwaitableHandlers;
    using Morph.Server.FSLogic.Extensions;
    using Morph.Server.FSLogic.Interfaces;
    using System;
    using System.Threading.Tasks;

    public class TestAwaitableEventHub : ValdelioEventHandlerBase<Server.FSLogic.Events.EventBase>
    {
        public TestAwaitableEventHub(
            IMailboxQueue<Server.FSLogic.Events.EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus)
            : base(queue, directLogger, eventBus)
        {
        }

        public override Task HandleAsync(Server.FSLogic.Events.EventBase message)
        {
            switch (message)
            {
                case TestAwaitableEvent testAwaitableEvent:
                    testAwaitableEvent.TrySetResult(new TestResultData(Guid.NewGuid()));

                    break;

                case Test2AwaitableEvent test2AwaitableEvent:
                    // HandleAsync is not async, so the exception is thrown directly to the caller
                    // rather than returned as a faulted task.
                    throw new Exception("test 2 exp");

                case Test3AwaitableEvent test3AwaitableEvent:
                    // TrySetResult is not called for this event.
                    break;
            }

            return Task.CompletedTask;
        }
        public override Type[] KnownMessageTypes { get; } =
        {
            typeof(TestAwaitableEvent),
            typeof(Test2AwaitableEvent),
            typeof(Test3AwaitableEvent),
        };
    }
}
