// The agent's run session provider (021 RunSessionsAgentProvider, behind AgentRpcController.StartProject and Cancel):
// a cancellation that arrives while the session is still being built is kept and ends the start as cancelled; once
// the provider is completed (the agent shutting down) it takes no new start.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;
using Xunit;
using RunSession = Morph.Engine.RunSession.RunSession;

namespace Morph.Tests.Agent;

public class RunSessionsAgentProviderTests
{
    private static RunSessionStartRequest Request(string computationId) => new(
        new ProjectReference.LocalFile("project.morph"), Array.Empty<Morph.Engine.RunSession.AssignedParameter>(), UploadRunSessionContext.Empty,
        new RunSessionOptions("Default", false, RunSessionTimeLimit.NoLimit, DiagnosticLog.Disabled, FSharpOption<string>.None,
            Morph.Engine.RunSession.RunSessionExpectedResult.NoResult,
            new RepositoryCachingDetails(DateTime.UtcNow, "repository", "Default", RepositoryCachingScopeKind.SharedOnly, FSharpOption<string>.None),
            true, StartupModule.Default(), null, null, null, RunSessionResultOutput.DevNull,
            new InvocatorDetails("admin", "admin", InitiatorContextDescriptor.FromComputationId(computationId))),
        computationId);

    [Fact]
    public async Task A_cancel_that_arrives_during_the_build_ends_the_start_as_cancelled()
    {
        var reports = new Reports();
        var build = new TaskCompletionSource<Tuple<FSharpResult<RunSession, Error[]>, Warning[]>>();
        var provider = new RunSessionsAgentProvider(new RunSessionManagerAdapter(new Progress<RunSessionProviderEvent>()), reports, null, new Factory(build.Task));

        await provider.StartRunSession(Request("web-task-1"));
        await provider.CancelRunSession("web-task-1");
        build.SetResult(Tuple.Create(FSharpResult<RunSession, Error[]>.NewError(Array.Empty<Error>()), Array.Empty<Warning>()));

        Assert.True(reports.Events.TryTake(out var report, TimeSpan.FromSeconds(30)));
        var startFailed = Assert.IsType<RunSessionEvent.StartFailed>(report);
        Assert.Equal("web-task-1", startFailed.ComputationId);
        Assert.IsType<StartFailedReason.Cancelled>(startFailed.Reason);
    }

    [Fact]
    public async Task A_completed_provider_takes_no_new_start()
    {
        var provider = new RunSessionsAgentProvider(new RunSessionManagerAdapter(new Progress<RunSessionProviderEvent>()), new Reports(), null,
            new Factory(new TaskCompletionSource<Tuple<FSharpResult<RunSession, Error[]>, Warning[]>>().Task));

        provider.Complete();

        await Assert.ThrowsAsync<Exception>(() => provider.StartRunSession(Request("web-task-2")));
        Assert.True(provider.IsRunSessionsQueueEmpty);
    }

    private sealed class Reports : IProgress<RunSessionEvent>
    {
        public BlockingCollection<RunSessionEvent> Events { get; } = new();

        public void Report(RunSessionEvent value) => Events.Add(value);
    }

    // The session build as the agent's factory answers it, once the test lets it.
    private sealed class Factory(Task<Tuple<FSharpResult<RunSession, Error[]>, Warning[]>> build) : IAgentRunSessionFactory
    {
        public Task<Tuple<FSharpResult<RunSession, Error[]>, Warning[]>> BuildRunSession(RunSessionContext sessionContext, RunSessionStartRequest request,
            CancellationToken cancellationToken) => build;
    }
}
