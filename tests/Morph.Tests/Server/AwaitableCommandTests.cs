using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// An awaitable command sent on the bus (as the identity management controllers send theirs) is answered by the
// awaitable handler that knows it, through the command handler method it runs; a command that fails reaches its
// sender as the failure, so no sender waits for ever.
public class AwaitableCommandTests
{
    private sealed class Double : AwaitableRequest<int, int>
    {
        public Double(int request) : base(null, request, CancellationToken.None) { }
    }

    private sealed class Doubler : ValdelioEventHandlerBase<EventBase>
    {
        public Doubler(IMailboxQueue<EventBase> queue, IServerLogger logger, IEventBusService bus) : base(queue, logger, bus) { }

        public override Type[] KnownMessageTypes => new[] { typeof(Double) };

        public override Task HandleAsync(EventBase message) =>
            Q((Double)message, (initiator, value, cancellation) => value == 0 ? throw new InvalidOperationException("nothing to double") : Task.FromResult(2 * value));
    }

    [Fact]
    public async Task An_awaitable_command_gets_its_handler_result_or_its_failure()
    {
        var log = DispatchProxy.Create<IServerLogger, Nothing>();
        var mailboxBus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var handler = new Doubler(new MailboxServiceGeneric<EventBase>(new EventBusPipe<MailboxServiceBase<EventBase>>(mailboxBus)), log, mailboxBus);
        var bus = new EventBusService(new IEventBusHandler[] { handler }, log, new EventIdSequenceGenerator());
        var pipe = new EventBusPipe<AwaitableCommandTests>(bus);

        var doubled = await pipe.AwaitEvent(new Double(21)).WaitAsync(TimeSpan.FromSeconds(5));
        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => pipe.AwaitEvent(new Double(0)).WaitAsync(TimeSpan.FromSeconds(5)));

        Assert.Equal(42, doubled.Data);
        Assert.Equal("nothing to double", failure.Message);
    }
}
