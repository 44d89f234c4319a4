using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.Listener;
using Morph.Server.FSLogic.Triggers.Poller;
using Morph.Scheduler;
using Xunit;
using Fake = Morph.Tests.Server.TriggerWebhookMappingTests.Fake;

namespace Morph.Tests.Server;

// A poller or listener whose executor failed reports the error until its next run succeeds, as a gateway push trigger
// clears its processing failure on the next message it handles.
public class TriggerControllerErrorTests
{
    private readonly ConcurrentQueue<TriggerHostCommand> _sent = new();

    private ITriggerHostCommandDispatcher Dispatcher() => Fake.Of<ITriggerHostCommandDispatcher>((m, a) =>
    {
        if (m == "TryAcquireWorker")
            return FSharpResult<ILeasedTriggerWorker, Exception>.NewOk(Fake.Of<ILeasedTriggerWorker>((_, _) => null));
        _sent.Enqueue(((TriggerHostCommandEnvelope)a![0]!).CommandData.Command);
        return Task.CompletedTask;
    });

    private static ISpaceSharedConnectorsService Connectors() => Fake.Of<ISpaceSharedConnectorsService>((_, _) =>
        FSharpResult<RepositoryCachingDetails, Exception>.NewOk(new RepositoryCachingDetails(DateTime.UtcNow, "r", "s",
            RepositoryCachingScopeKind.SharedOnly, FSharpOption<string>.None)));

    private static IServerSpace Space() => Fake.Of<IServerSpace>((m, _) => m.StartsWith("get_Name") ? "s" : null);

    private async Task<T> Sent<T>(Func<TriggerHostCommand, T?> pick) where T : class
    {
        for (var i = 0; i < 100; i++, await Task.Delay(50))
            if (_sent.Select(pick).FirstOrDefault(c => c != null) is { } found)
                return found;
        throw new TimeoutException();
    }

    [Fact]
    public async Task A_successful_polling_clears_the_error_of_a_failed_one()
    {
        var poller = new FakePollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(1), ConnectorName.FromString("Orders api"),
            new FakePollerFilter(new FilterOptionalStringValue(FSharpOption<string>.Some("x"), true)), DocumentVersion.NewDocumentVersion("1"));
        var controller = new PollerController(Fake.Of<IEventBusPipe<PollerController>>((_, _) => null), Dispatcher(), Connectors(), null!, null!);
        await controller.InitializeAsync(Space(), null!);
        await controller.CreateNewOrUpdate(poller, CancellationToken.None);
        await controller.StartProcessingAsync();
        var key = new TriggerExecutorInstanceKey("s", poller.Id);

        await controller.ReceiveHostedExecutorMessageAsync(new HostedExecutorMessageEnvelope(key, HostedExecutorMessage.Ready));
        await controller.ReceiveHostedExecutorMessageAsync(new HostedExecutorMessageEnvelope(key, HostedExecutorMessage.NewFailure("api down")));
        Assert.Equal("api down", (await controller.GetAll()).Single().Metrics.LastErrorMessage.Value);
        var polling = await Sent(c => (c as TriggerHostCommand.PollerCommand)?.command as PollerHostCommand.ExecutePolling);
        await controller.ReceiveHostedExecutorMessageAsync(new HostedExecutorMessageEnvelope(key,
            HostedExecutorMessage.NewExecuted(polling.executionId, TriggerExecutionResult.NoChangesDetected)));

        Assert.Null((await controller.GetAll()).Single().Metrics.LastErrorMessage);
        await controller.ShutdownAsync();
    }

    [Fact]
    public async Task A_listener_firing_after_a_failure_clears_its_error()
    {
        var listener = new FakeListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(1), new FakeListenerFilter(new FilterOptionalStringValue(FSharpOption<string>.Some("x"), true)),
            DocumentVersion.NewDocumentVersion("1"));
        var controller = new ListenerController(Fake.Of<IEventBusPipe<ListenerController>>((_, _) => null), Dispatcher(), Connectors(), null!, null!);
        await controller.InitializeAsync(Space());
        await controller.CreateNewOrUpdate(listener, CancellationToken.None);
        await controller.StartProcessingAsync();
        var key = new TriggerExecutorInstanceKey("s", listener.Id);
        var registered = await Sent(c => (c as TriggerHostCommand.ListenerCommand)?.command as ListenerHostCommand.RegisterListener);

        await controller.ReceiveHostedExecutorMessageAsync(new HostedExecutorMessageEnvelope(key, HostedExecutorMessage.NewFailure("watch lost")));
        Assert.Equal("watch lost", (await controller.GetAll()).Single().Metrics.LastErrorMessage.Value);
        await controller.ReceiveHostedExecutorMessageAsync(new HostedExecutorMessageEnvelope(key,
            HostedExecutorMessage.NewExecuted(registered.executionId, TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.None))));

        Assert.Null((await controller.GetAll()).Single().Metrics.LastErrorMessage);
        await controller.ShutdownAsync();
    }

    [Fact]
    public async Task A_message_the_task_trigger_coordinator_fails_to_handle_is_logged_with_its_error()
    {
        Exception? logged = null;
        var pipe = Fake.Of<IEventBusPipe<TaskTriggerCoordinator>>((m, a) => { if (m == "LogException") logged = (Exception)a![0]!; return null; });
        var coordinator = new TaskTriggerCoordinator(null!, null!, pipe);
        var failure = new InvalidOperationException("worker gone");

        await coordinator.HandleException(TaskTriggerCoordinatorMessage.NewWorkerFailed(Guid.NewGuid()), failure);

        Assert.Same(failure, logged);
    }
}
