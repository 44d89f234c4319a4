using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.FSContracts;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies;
using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The in-process computing agent of the started server. Once the host serves, the program starts the run-as accounts:
// the agent is built in the server's own process, handed the server's configuration, data types map (config of the
// system folder) and licence key (none), and set running; a run on it goes through the engine, whose licensing service
// refuses it, and the report reaches the computations, which record the refusal as the run's result.
[Collection("Licensing service")]
public class WebConsoleInProcAgentTests
{
    private readonly string _systemFolder = Directory.CreateTempSubdirectory("morph-inproc-").FullName;

    private WebApplicationFactory<Morph.Server.WebConsole.Program> Server() =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", _systemFolder));

    private static async Task<IComputingAgent> RunningAgent(IServiceProvider services)
    {
        var accounts = services.GetRequiredService<IRunAsAccountsManager>();
        IComputingAgent agent = null;
        for (var i = 0; i < 100 && agent?.Status is not AgentStatus.Running; i++)
        {
            await Task.Delay(100);
            agent = accounts.GetAll().Count > 0 ? accounts.GetDefaultAgent() : null;
        }

        return agent;
    }

    // A scheduled task's run of a project of the Default space, handed to the computations and started on the agent the
    // space resolves to, as the start handler does (StartRunSessionMessageRequestHandler, which waits on the uploads).
    [Fact]
    public async Task A_run_on_the_in_process_agent_ends_in_the_engines_licence_refusal()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var services = factory.Services;
        Assert.NotNull(await RunningAgent(services));
        var space = services.GetRequiredService<ISpacesManager>().GetSpace("Default");
        var project = Path.Combine(_systemFolder, "small" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);

        var taskId = Guid.NewGuid();
        var initiator = services.GetRequiredService<IInitiatorContextFactory>().ForSystem(InitiatorSystemSubtype.NewScheduler(taskId));
        var id = ComputationIdBuilder.Build(RunSessionSourceType.NewRegularTask(taskId), DateTime.UtcNow);
        var options = new RunSessionOptions(space.Name, false, Morph.Engine.RunSessionTimeLimit.NoLimit, DiagnosticLog.Disabled, FSharpOption<string>.None,
            Morph.Engine.RunSession.RunSessionExpectedResult.NoResult, services.GetRequiredService<ISpaceSharedConnectorsService>().GetRepositoryCachingDetails(space).ResultValue,
            true, StartupModule.Default(), null, null, null, RunSessionResultOutput.DevNull, InvocatorDetailsFactory.CreateForComputation(initiator, id));
        var computation = new Computation("small", FSharpOption<string>.None, initiator, id, space.Name, RunSessionSourceType.NewRegularTask(taskId),
            FSharpOption<ProjectDetails>.Some(new ProjectDetails(project, FSharpOption<DateTime>.None)), Array.Empty<Morph.Engine.RunSession.AssignedParameter>(),
            EventSourceType.NewRegularTask(taskId), NoItemTrack.Instance, NoRetryStrategy.Instance, DateTime.UtcNow, options, NoResultValidator.Instance,
            LocalProjectFileRunSessionStartStrategy.Instance, FSharpOption<IComputationFinishedStrategy>.None, FSharpOption<string>.None,
            new MutedSignalNotificationStrategy(), UploadContextId.NotSet, CausalityId.None);
        services.GetRequiredService<IComputationsCollection>().Add(computation);
        var agent = services.GetRequiredService<IComputingAgentResolvingService>().ResolveAgent(space);
        await computation.RunSessionStartStrategy.ExecuteAsync(agent, computation, Morph.Engine.UploadRunSessionContext.Empty);
        computation.SetStartingState(agent);

        var result = computation.AsAwaitable();
        Assert.Same(result, await Task.WhenAny(result, Task.Delay(TimeSpan.FromSeconds(60))));
        Assert.IsType<ComputationState.TaskFinished>(computation.ComputationState);
        var failure = Assert.IsType<ComputationResult.Failure>(await result);
        Assert.StartsWith("The licence key file does not hold a readable licence key.", Assert.Single(failure.errors).Message);
    }
    // A run reports the warnings of an action as it completes (the agent's ActionCompleted report, which the orchestrator
    // hands to the computations mailbox): the computation keeps them with its recent warnings.
    [Fact]
    public async Task The_warnings_an_action_reports_are_kept_with_the_run()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var services = factory.Services;
        var taskId = Guid.NewGuid();
        var initiator = services.GetRequiredService<IInitiatorContextFactory>().ForSystem(InitiatorSystemSubtype.NewScheduler(taskId));
        var computation = new Computation("small", FSharpOption<string>.None, initiator, "warned", "Default", RunSessionSourceType.NewRegularTask(taskId),
            FSharpOption<ProjectDetails>.None, Array.Empty<Morph.Engine.RunSession.AssignedParameter>(), EventSourceType.NewRegularTask(taskId),
            NoItemTrack.Instance, NoRetryStrategy.Instance, DateTime.UtcNow, null, NoResultValidator.Instance, LocalProjectFileRunSessionStartStrategy.Instance,
            FSharpOption<IComputationFinishedStrategy>.None, FSharpOption<string>.None, new MutedSignalNotificationStrategy(), UploadContextId.NotSet, CausalityId.None);
        services.GetRequiredService<IComputationsCollection>().Add(computation);

        await services.GetRequiredService<IComputationsMailboxService>().EnqueueAsync(new AgentRunSessionReportEvent(Guid.NewGuid(),
            new RunSessionEvent.ActionCompleted(DateTime.UtcNow, "warned") { Warnings = { new Morph.CSContracts.Errors.Warning("3 rows skipped") } }));

        for (var i = 0; i < 50 && computation.TotalWarningsCount == 0; i++)
            await Task.Delay(100);
        Assert.Equal("3 rows skipped", Assert.Single(computation.GetRecentWarnings()).Warning.Message);
    }

    // The shared memory the engine's runs use in a space: kept as mutable states of the space in its connectors
    // repository; a state read waits while the space is frozen (as a repository swap freezes it).
    [Fact]
    public async Task A_space_keeps_what_its_runs_share_and_holds_its_states_while_frozen()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var services = factory.Services;
        var memory = services.GetRequiredService<Morph.CSContracts.MutableStates.ISharedMemoryShim>();
        var states = services.GetRequiredService<ISpaceMutableStateService>();
        var space = services.GetRequiredService<ISpacesManager>().GetSpace("Default");

        await memory.Remember(FSharpOption<string>.Some(space.Name), "batch/last", Cell.NewNumber(42), Morph.CSContracts.MutableStateProvider.OverwriteBehavior.Overwrite, default);
        Assert.Equal(Cell.NewNumber(42), await memory.Recall(FSharpOption<string>.Some(space.Name), "batch/last", true, default));

        states.Freeze(space.NameNormalized, this, DateTime.UtcNow.AddMinutes(1));
        var read = states.GetState(space, MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, "batch/last"), default);
        await Task.Delay(300);
        Assert.False(read.IsCompleted);
        states.Unfreeze(space.NameNormalized, this);
        Assert.Equal(Cell.NewNumber(42), Assert.IsType<SharedMemoryState>(await read).ToCell());

        Assert.Equal(1, await memory.Forget(FSharpOption<string>.Some(space.Name), "batch/last", true, default));
        Assert.True((await memory.Recall(FSharpOption<string>.Some(space.Name), "batch/last", false, default)).IsError);
    }
}
