using System;
using System.Reflection;
using System.Threading;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Xunit;

namespace Morph.Tests.Server;

// An agent marked for removal stays while a lease holds it, refuses new short leases, and goes
// once the cleanup pass finds its long lease expired (24 hours without renewal).
public class LeaseManagerTests
{
    public class AgentProxy : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod!.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    private sealed class Clock : IDateTimeProvider
    {
        public DateTime UtcNow { get; set; } = new(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
    }

    // The real timer, kept so the test can fire the cleanup pass at once.
    private sealed class Timers : ITimerFactory
    {
        public Morph.Server.FSLogic.Interfaces.ITimer Timer = null!;
        public TimerCallback Callback = null!;

        public Morph.Server.FSLogic.Interfaces.ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            Callback = callback;
            return Timer = new TimerFactory().CreateTimer(callback, state, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }
    }

    [Fact]
    public void A_long_lease_keeps_a_marked_agent_until_it_expires()
    {
        var clock = new Clock();
        var timers = new Timers();
        var manager = new LeaseManager<IComputingAgent>(timers, clock);
        var agent = DispatchProxy.Create<IComputingAgent, AgentProxy>();
        IComputingAgent? removed = null;
        manager.ResourceRemoved += (_, a) => removed = a;

        var lease = manager.AcquireLongLease(agent);
        Assert.Equal(clock.UtcNow.AddHours(24), lease.ExpirationTime);

        manager.MarkForRemoval(agent);
        Assert.Null(removed);
        Assert.False(manager.TryAcquireShortLease(agent));

        clock.UtcNow = clock.UtcNow.AddHours(23);
        timers.Callback(null);
        Assert.Null(removed);

        clock.UtcNow = clock.UtcNow.AddHours(1);
        timers.Callback(null);
        Assert.Same(agent, removed);
        Assert.Equal(0, manager.ResourcesLeasesCount);
    }

    [Fact]
    public void A_short_lease_lapses_five_minutes_after_the_last_one()
    {
        var clock = new Clock();
        var timers = new Timers();
        var manager = new LeaseManager<IComputingAgent>(timers, clock);
        var agent = DispatchProxy.Create<IComputingAgent, AgentProxy>();
        var removed = false;
        manager.ResourceRemoved += (_, _) => removed = true;

        Assert.True(manager.TryAcquireShortLease(agent));
        clock.UtcNow = clock.UtcNow.AddMinutes(3);
        Assert.True(manager.TryAcquireShortLease(agent));
        manager.MarkForRemoval(agent);

        clock.UtcNow = clock.UtcNow.AddMinutes(4);
        timers.Callback(null);
        Assert.False(removed);

        clock.UtcNow = clock.UtcNow.AddMinutes(1);
        timers.Callback(null);
        Assert.True(removed);
    }
}
