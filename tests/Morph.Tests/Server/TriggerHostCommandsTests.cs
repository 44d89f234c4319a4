// The trigger host of a computing agent (023 TriggerExecutorsHostingService): the commands the server sends for
// a poller (register, execute, unregister) run in the order they came; a command for a poller it has not
// registered is dropped.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Triggers.Executors;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using Morph.Server.FSLogic.Triggers.PollerHost;
using Xunit;

namespace Morph.Tests.Server;

public class TriggerHostCommandsTests
{
    sealed class Poller : IPollerExecutor, IPollerExecutorFactory
    {
        public readonly ConcurrentQueue<string> Calls = new();
        public readonly TaskCompletionSource Unregistered = new();

        public ValueTask<IPollerExecutor> CreateExecutorAsync(PollerSpecification item) { Calls.Enqueue("create " + item.PollerName.SpaceNameNormalized); return ValueTask.FromResult<IPollerExecutor>(this); }
        public ValueTask RegisterAsync() { Calls.Enqueue("register"); return ValueTask.CompletedTask; }
        public Task RunExecuteAsync(PollerRunExecuteContext context) { Calls.Enqueue("run " + context.ExecutionId.Item); return Task.CompletedTask; }
        public ValueTask UnregisterAsync() { Calls.Enqueue("unregister"); Unregistered.SetResult(); return ValueTask.CompletedTask; }
        public ValueTask CancelPollingAsync() => ValueTask.CompletedTask;
        public ValueTask ReconfigureAsync(PollerConfiguration item) => ValueTask.CompletedTask;
    }

    static TriggerHostCommandData Command(TriggerExecutorInstanceKey key, PollerHostCommand command) =>
        new(TriggerCommandId.NewTriggerCommandId(Guid.NewGuid()), TriggerHostCommand.NewPollerCommand(key, command));

    [Fact]
    public async Task Poller_commands_run_in_the_order_they_came_and_those_for_an_unknown_poller_are_dropped()
    {
        var poller = new Poller();
        var host = new TriggerExecutorsHostingService(poller, null, NullLogger<TriggerExecutorsHostingService>.Instance);
        await host.StartAsync(default);
        ITriggerHostCommandReceiver receiver = host;
        var key = new TriggerExecutorInstanceKey("sales", CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(Guid.NewGuid())));
        var unknown = new TriggerExecutorInstanceKey("sales", CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service));
        var token = new RepositoryCachingDetails(DateTime.UtcNow, "repo", "sales", RepositoryCachingScopeKind.SharedOnly, null);

        receiver.ReceiveMessage(Command(key, PollerHostCommand.NewRegisterPoller(null)));
        receiver.ReceiveMessage(Command(unknown, PollerHostCommand.NewExecutePolling(token, TriggerExecutionId.FromString("other"))));
        receiver.ReceiveMessage(Command(key, PollerHostCommand.NewExecutePolling(token, TriggerExecutionId.FromString("first"))));
        receiver.ReceiveMessage(Command(key, PollerHostCommand.UnregisterPoller));
        await poller.Unregistered.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await host.StopAsync();

        Assert.Equal(new[] { "create sales", "register", "run first", "unregister" }, poller.Calls);
    }
}
