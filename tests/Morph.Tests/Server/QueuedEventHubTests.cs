using System;
using System.Reflection;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// A queued hub registered on the bus gets each event of its type through its own mailbox, and an event its
// consumer fails on is logged and dropped without stopping the mailbox.
public class QueuedEventHubTests
{
    sealed class Ping : EventBase { }

    [Fact]
    public async Task Bus_event_reaches_queued_hub_through_its_mailbox()
    {
        var log = DispatchProxy.Create<IServerLogger, Nothing>();
        var pipeBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var hub = new EventBusSubscription<Ping>(
            new MailboxServiceGeneric<Ping>(new EventBusPipe<MailboxServiceBase<Ping>>(pipeBus)), log, pipeBus);
        var bad = new Ping();
        var good = new TaskCompletionSource<Ping>();
        hub.SetConsumer(p => p == bad ? throw new InvalidOperationException() : Task.FromResult(good.TrySetResult(p)));
        var bus = new EventBusService(new IEventBusHandler[] { hub }, log, new EventIdSequenceGenerator());

        var ping = new Ping();
        bus.EnqueueEvent(bad);
        bus.EnqueueEvent(ping);
        Assert.Same(ping, await good.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }
}
