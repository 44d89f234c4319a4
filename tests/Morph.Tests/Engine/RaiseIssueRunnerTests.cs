using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Xunit;

namespace Morph.Tests.Engine;

// The raise-issue step as the dispatch runs it in a server run: the issue goes to the run's issue service.
public class RaiseIssueRunnerTests
{
    /// <summary>Records the issues it is asked to raise; the issue commands the test does not make are not needed.</summary>
    private sealed class Issues : IIssuesServiceShim
    {
        public List<string> Raised { get; } = new();

        public Task RaiseIssueAsync(FSharpOption<string> spaceName, FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor, RaiseIssueAction action, ParameterCollection parameters, CancellationToken token)
        {
            Raised.Add($"{spaceName.Value}|{initiatorContextDescriptor.Value}|{action.Board.GetTextValue(action)}|{action.Subject.GetTextValue(parameters, action.FirstInput)}");
            return Task.CompletedTask;
        }

        public Task<RetrievalResult> ListBoardsAsync(FSharpOption<string> s, FSharpOption<InitiatorContextDescriptor> i, IssueCommandListBoards a, ParameterCollection p, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> ListIssuesAsync(FSharpOption<string> s, FSharpOption<InitiatorContextDescriptor> i, IssueCommandListIssues a, ParameterCollection p, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> UpdateIssueAsync(FSharpOption<string> s, FSharpOption<InitiatorContextDescriptor> i, IssueCommandUpdateIssue a, ParameterCollection p, CancellationToken t) => throw new NotSupportedException();
        public Task<RetrievalResult> ArchiveIssueAsync(FSharpOption<string> s, FSharpOption<InitiatorContextDescriptor> i, IssueCommandArchiveIssue a, ParameterCollection p, CancellationToken t) => throw new NotSupportedException();
    }

    [Fact]
    public void Raise_issue_sends_the_issue_to_the_issue_service_of_the_server_run_and_passes_the_input_on()
    {
        var issues = new Issues();
        var initiator = InitiatorContextDescriptor.FromComputationId("c-1");
        var env = new ServerRunEnv(null, issues, null, null, "sales", new ServerRunEnvPermissions(false), Guid.NewGuid(), FSharpOption<string>.None,
            new InvocatorDetails("ann", "u-1", initiator));
        var config = new RunSessionConfig(null, null, EngineClient.NewServer(env), null, null, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var action = new RaiseIssueAction();
        action.Board.Value = "ops";
        action.Subject.Value = "Late orders";
        DispatchedRunnerTests.Place(action, DispatchedRunnerTests.Column("Order", Cell.NewNumber(7m)));
        var context = new EvaluationContext(new Model(action.Module), config, CancellationToken.None, null, "test");

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal(new[] { $"sales|{initiator}|ops|Late orders" }, issues.Raised);
        Assert.Equal(new[] { "Order" }, result.Fields.Select(f => f.Name));
    }
}
