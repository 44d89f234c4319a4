using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies;
using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// A finished computation: its finished event, numbered by the event bus, gives the result manager a result under a
// token, and the computations mailbox then moves the computation waiting for it to its final state.
public class ComputationsTests
{
    sealed class Capture : IEventBusHandler
    {
        public Type[] KnownMessageTypes { get; } = { typeof(ComputationFinishedEvent) };
        public BlockingCollection<EventBase> Received { get; } = new();
        public void Post(EventBase message) => Received.Add(message);
    }

    static readonly InitiatorContext System = new(
        InitiatorType.NewSystem(new SystemInitiatorDetail(InitiatorSystemSubtype.NewSystemModule("tests"))),
        InitiatorAuthentication.System, null, null, null, null, FSharpOption<UserSessionId>.None);

    static Computation Task(Guid taskId, string id) => new(
        "Daily load", FSharpOption<string>.None, System, id, "Default", RunSessionSourceType.NewRegularTask(taskId),
        FSharpOption<ProjectDetails>.Some(new ProjectDetails("/space/daily.morph", FSharpOption<DateTime>.None)),
        Array.Empty<Morph.Engine.RunSession.AssignedParameter>(), EventSourceType.NewRegularTask(taskId),
        NoItemTrack.Instance, NoRetryStrategy.Instance, DateTime.UtcNow, null, NoResultValidator.Instance,
        LocalProjectFileRunSessionStartStrategy.Instance, FSharpOption<IComputationFinishedStrategy>.None,
        FSharpOption<string>.None, new MutedSignalNotificationStrategy(), UploadContextId.NotSet, CausalityId.None);

    [Fact]
    public async Task A_finished_task_takes_its_result_from_the_result_manager()
    {
        var capture = new Capture();
        var bus = new EventBusService(new IEventBusHandler[] { capture }, DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var collection = new ComputationsCollection();
        var computation = Task(Guid.NewGuid(), ComputationIdBuilder.Build(RunSessionSourceType.NewRegularTask(Guid.NewGuid()), DateTime.UtcNow));
        collection.Add(computation);
        var pending = computation.SetFinishedResultPending(DateTime.UtcNow);

        var success = ComputationResult.NewSuccess(ComputationResultSuccessPayload.Nothing);
        bus.EnqueueEvent(new ComputationFinishedEvent(computation.InitiatorContext, computation.ProjectDetails,
            computation.RunSessionSourceType, computation.SpaceName, computation.GetRecentStatuses(), success,
            computation.Parameters, computation.StartTimestamp, computation.GetRecentWarnings(), 0,
            computation.WorkerDetails, 0, computation.ComputationId, FSharpOption<string>.None, computation.EventSource));
        Assert.True(capture.Received.TryTake(out var numbered, TimeSpan.FromSeconds(5)));

        var resultManager = new ProtoResultManager(new TTLConcurrentDictionary<string, WorkflowExecutionResult>());
        var result = resultManager.Process((ComputationFinishedEvent)numbered);
        Assert.Equal(numbered.EventId, result.JournalEntryId);
        Assert.True(resultManager.TryGet(result.ResultObtainingToken, out _));

        var pipe = new EventBusPipe<ComputationMailboxProcessingService>(bus);
        var mailbox = new ComputationsMailboxService(new EventBusPipe<MailboxServiceBase<ComputationMessageBase>>(bus));
        var handlers = new ServiceCollection().AddSingleton<Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.IComputationMessageHandler>(new ResultUploadedInResultManagerEventHandler(collection)).BuildServiceProvider();
        var processing = new ComputationMailboxProcessingService(collection, mailbox, handlers, pipe);

        await processing.HandleAsync(new ResultUploadedInResultManagerEvent(computation.SpaceName, computation.ComputationId, result));

        var finished = Assert.IsType<ComputationState.TaskFinished>(computation.ComputationState);
        Assert.Same(success, await computation.AsAwaitable());

        // A repeated result finds the computation no longer pending and leaves it as it is.
        await processing.HandleAsync(new ResultUploadedInResultManagerEvent(computation.SpaceName, computation.ComputationId, result));
        Assert.Same(finished, computation.ComputationState);
        Assert.NotSame(pending, finished);
    }

    [Fact]
    public void Active_runs_are_counted_per_space_and_source_and_searched_by_filter()
    {
        var taskId = Guid.NewGuid();
        var collection = new ComputationsCollection();
        var running = Task(taskId, "a");
        var finished = Task(taskId, "b");
        var other = Task(Guid.NewGuid(), "c");
        foreach (var c in new[] { running, finished, other }) collection.Add(c);
        running.SetEnqueuedState();
        other.SetEnqueuedState();
        finished.SetTaskFinishedState(new WorkflowExecutionResult("t", 1, DateTime.UtcNow, "Default", ComputationResult.Canceled), DateTime.UtcNow);

        Assert.Equal(1, collection.GetActiveCountPerEventSource("default", RunSessionSourceType.NewRegularTask(taskId)));
        Assert.Equal(0, collection.GetActiveCountPerEventSource("other", RunSessionSourceType.NewRegularTask(taskId)));
        Assert.Equal(new[] { running }, collection.Search(new ComputationsSearchFilter().WithSpaceName("DEFAULT")
            .WithRunSessionSource(RunSessionSourceType.NewRegularTask(taskId)).WithIsRunning(true)));
        Assert.Throws<InvalidOperationException>(() => collection.Add(Task(taskId, "a")));
        Assert.True(collection.TryRemove("b", out _));
        Assert.Equal(2, collection.Search(new ComputationsSearchFilter().WithComputationType(ComputationType.Task)).Length);
    }
}
