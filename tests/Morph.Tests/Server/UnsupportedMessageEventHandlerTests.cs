using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// An awaitable command that no handler of the bus knows reaches the fallback handler, which fails it: its sender
// gets an error instead of waiting for ever.
public class UnsupportedMessageEventHandlerTests
{
    private sealed class Orphan : AwaitableRequest<int, int>
    {
        public Orphan() : base(null, 1, CancellationToken.None) { }
    }

    [Fact]
    public async Task An_awaitable_command_without_a_handler_fails()
    {
        var log = DispatchProxy.Create<IServerLogger, Nothing>();
        var mailboxBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var fallback = new UnsupportedMessageEventHandler(
            new MailboxServiceGeneric<UnsupportedMessageEvent>(new EventBusPipe<MailboxServiceBase<UnsupportedMessageEvent>>(mailboxBus)), log, mailboxBus);
        var bus = new EventBusService(new IEventBusHandler[] { fallback }, log, new EventIdSequenceGenerator());
        var pipe = new EventBusPipe<UnsupportedMessageEventHandlerTests>(bus);

        var failure = await Assert.ThrowsAsync<Exception>(() => pipe.AwaitEvent(new Orphan()).WaitAsync(TimeSpan.FromSeconds(5)));

        Assert.Contains("(Orphan)  has no handler", failure.Message);
    }
}
