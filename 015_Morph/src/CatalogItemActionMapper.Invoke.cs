// The Invoke bodies of the catalog item retrieval (CatalogItemActionMapper.cs, RunAsyncClosure.cs)
// and of the issue command runner (FSharp.Core.cs): both run against the catalog and issue services
// of the server run (ServerRunEnv), in the run's own space, and map the retrieval result to the
// action's result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Ply;

internal static partial class CatalogItemActionMapper
{
  /// <summary>
  /// The server run's environment; catalog items are kept by the server, so any other client fails.
  /// </summary>
  internal static ServerRunEnv ServerEnvOf(EvaluationContext context, string what)
  {
    if (context.RunSessionConfig.Client is EngineClient.Server server)
    {
      return server.Item;
    }
    return Helper.systemfail<ServerRunEnv>(what + " can run only on the server");
  }

  internal sealed partial class RunAsyncClosure
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      ServerRunEnv env = ServerEnvOf(Context, "Catalog item retrieval");
      ParameterCollection parameters = Context.Model.Parameters;
      MetaDataset input = Action.FirstInput;
      System.Threading.CancellationToken token = Context.CancellationToken;
      string itemPath = Action.ItemPath.GetTextValue(parameters, input);
      // The call parameters are evaluated against the inbound dataset.
      KeyValuePair<string, string>[] callParameters = Action.Parameters
        .Select(p => new KeyValuePair<string, string>(p.ParameterName, p.Value.GetTextValue(parameters, input)))
        .ToArray();
      FSharpFunc<string, Unit> statusNotify = Report.Invoke(false);
      // A file result is written to the action's file path; the action output needs none.
      FSharpOption<string> outputFilePath =
        RetrieveCatalogItemAction.HasResultType(Action.ItemType) && Action.ResultType == RetrieveCatalogItemResultType.File
          ? FSharpOption<string>.Some(Action.FilePath.GetAbsolutePathValue(Context.Model.Project, parameters, input))
          : FSharpOption<string>.None;
      ICatalogServiceShim catalog = env.CatalogServiceShim;
      FSharpOption<string> space = FSharpOption<string>.Some(env.SpaceName);
      System.Threading.Tasks.Task<RetrievalResult> retrieval;
      switch (Action.ItemType)
      {
        case RetrieveCatalogItemType.Dataset:
          retrieval = catalog.RetrieveDatasetItem(space, itemPath, outputFilePath, callParameters, FSharpOption<Dataset>.Some(input.Dataset), FSharpOption<InitiatorContextDescriptor>.Some(env.InvocatorDetails.InitiatorContextDescriptor), statusNotify, token);
          break;
        case RetrieveCatalogItemType.File:
          retrieval = catalog.RetrieveFileItem(space, itemPath, outputFilePath, callParameters, statusNotify, token);
          break;
        default:
          retrieval = catalog.RetrieveUrlItem(space, itemPath, callParameters, statusNotify, token);
          break;
      }
      TaskAwaiter<RetrievalResult> awaiter = retrieval.GetAwaiter();
      return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<RetrievalResult>, RetrievalResult>(ref awaiter, new RetrieveContinuation(Action, awaiter));
    }
  }

  internal sealed partial class RetrieveContinuation
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      return BuildActionResult(ItemAction, ResultAwaiter.GetResult());
    }
  }
}

internal static partial class IssueCommandRunner
{
  internal sealed partial class IssueCommandThunk
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      ServerRunEnv env = CatalogItemActionMapper.ServerEnvOf(Context, "Issue commands");
      IIssuesServiceShim issues = env.IssuesServiceShim;
      FSharpOption<string> space = FSharpOption<string>.Some(env.SpaceName);
      FSharpOption<InitiatorContextDescriptor> initiator = FSharpOption<InitiatorContextDescriptor>.Some(env.InvocatorDetails.InitiatorContextDescriptor);
      ParameterCollection parameters = Context.Model.Parameters;
      System.Threading.CancellationToken token = Context.CancellationToken;
      System.Threading.Tasks.Task<RetrievalResult> retrieval;
      switch (Command.Command)
      {
        case IssueCommandListBoards listBoards:
          retrieval = issues.ListBoardsAsync(space, initiator, listBoards, parameters, token);
          break;
        case IssueCommandListIssues listIssues:
          retrieval = issues.ListIssuesAsync(space, initiator, listIssues, parameters, token);
          break;
        case IssueCommandUpdateIssue updateIssue:
          retrieval = issues.UpdateIssueAsync(space, initiator, updateIssue, parameters, token);
          break;
        case IssueCommandArchiveIssue archiveIssue:
          retrieval = issues.ArchiveIssueAsync(space, initiator, archiveIssue, parameters, token);
          break;
        default:
          retrieval = Helper.systemfail<System.Threading.Tasks.Task<RetrievalResult>>("unknown issue command");
          break;
      }
      TaskAwaiter<RetrievalResult> awaiter = retrieval.GetAwaiter();
      return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<RetrievalResult>, RetrievalResult>(ref awaiter, new IssueCommandContinuation(Command, awaiter));
    }
  }

  internal sealed partial class IssueCommandContinuation
  {
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      return RunWithRetrieval(IssueCommand, RetrievalAwaiter.GetResult());
    }
  }
}
