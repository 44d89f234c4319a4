using System;
using System.Collections.Concurrent;
using System.Reflection;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The server's event bus: each event is numbered and posted to the handlers that know its type, an unknown event
// reaches the fallback handlers, and after shutdown begins the handlers that stop on shutdown get nothing.
public class EventBusServiceTests
{
    sealed class Ping : EventBase { }
    sealed class Pong : EventBase { }

    class Handler : IEventBusHandler
    {
        public Handler(params Type[] types) { KnownMessageTypes = types; }
        public Type[] KnownMessageTypes { get; }
        public BlockingCollection<EventBase> Received { get; } = new();
        public void Post(EventBase message) => Received.Add(message);
        public EventBase Next() => Received.TryTake(out var e, TimeSpan.FromSeconds(5)) ? e : null;
    }

    sealed class StoppingHandler : Handler, IStopOnServerShutdown
    {
        public StoppingHandler(params Type[] types) : base(types) { }
    }

    [Fact]
    public void Events_are_numbered_routed_by_type_and_filtered_on_shutdown()
    {
        var pings = new Handler(typeof(Ping));
        var stopping = new StoppingHandler(typeof(Ping));
        var fallback = new Handler(typeof(UnsupportedMessageEvent));
        var bus = new EventBusService(new IEventBusHandler[] { stopping, pings, fallback },
            DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());

        var first = new Ping();
        var second = new Ping();
        bus.EnqueueEvent(first);
        bus.EnqueueEvent(second);
        Assert.Same(first, pings.Next());
        Assert.Same(second, pings.Next());
        Assert.Same(first, stopping.Next());
        Assert.Same(second, stopping.Next());
        Assert.True(second.EventId > first.EventId);

        var pong = new Pong();
        bus.EnqueueEvent(pong);
        Assert.Same(pong, Assert.IsType<UnsupportedMessageEvent>(fallback.Next()).Event);

        bus.BeginShutdown();
        var late = new Ping();
        bus.EnqueueEvent(new Pong());
        bus.EnqueueEvent(late);
        Assert.Same(late, pings.Next());
        Assert.Empty(stopping.Received);
        Assert.Empty(fallback.Received);
    }

    [Fact]
    public void Event_ids_grow_within_one_millisecond_and_for_older_timestamps()
    {
        var generator = new EventIdSequenceGenerator();
        var at = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        long a = generator.GenerateNext(at);
        long b = generator.GenerateNext(at);
        long c = generator.GenerateNext(at.AddSeconds(-1));
        long d = generator.GenerateNext(at.AddMilliseconds(1));
        Assert.True(a < b && b < c && c < d);
    }
}
