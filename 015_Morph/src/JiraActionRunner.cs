/*
 * Runs Jira command and import actions in two forms: a synchronous one that only computes the
 * resulting field set without calling any driver, and an async one that requires a Jira connector
 * from the evaluation context, builds a driver from it, and runs the matching executor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Jira;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

static partial class JiraActionRunner
{
    internal static Ply.Ply<ActionResult> RunJiraCommand(JiraCommandAction v, Field[] ad) {
      var commandType = v.CommandType;
      // The result carries the input fields unchanged, with no messages and no warnings.
      return new Ply.Ply<ActionResult>(new ActionResult(ad, Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    internal static async Task<ActionResult> RunJiraCommandAsync(EvaluationContext v, JiraCommandAction ad) {
      var cancellationToken = v.CancellationToken;

      var connector = v.RequireConnector<JiraDataConnector>(ad);
      var jiraDriver = new JiraDriver(connector);
      try {
        // The Ply computation is wrapped as an F# function so runAsTask can execute it and hand
        // back an awaitable Task.
        return await TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ => ExecuteJiraCommand(v, ad, cancellationToken, jiraDriver)));
      } finally {
        // Runs whether the executor returns or throws, so the driver is released on every path.
        DisposeDriver(jiraDriver);
      }
    }

    internal static Ply.Ply<ActionResult> RunJiraImport(ImportJiraAction v, Field[] ad) {
      Field[] fieldsFetched;
      // The four listed modes replace the fields with NewFields(ad); any other mode passes the
      // input fields through as they are.
      switch (v.ImportMode) {
        case JiraImportMode.ListIssues: fieldsFetched = v.NewFields(ad); break;
        case JiraImportMode.ListProjects: fieldsFetched = v.NewFields(ad); break;
        case JiraImportMode.ListIssueStatuses: fieldsFetched = v.NewFields(ad); break;
        case JiraImportMode.ListIssueTypes: fieldsFetched = v.NewFields(ad); break;
        default: fieldsFetched = ad; break;
      }

      return new Ply.Ply<ActionResult>(new ActionResult(fieldsFetched, Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    internal static async Task<ActionResult> RunJiraImportAsync(EvaluationContext v, ImportJiraAction ad) {
      var cancellationToken = v.CancellationToken;

      var connector = v.RequireConnector<JiraDataConnector>(ad);
      var jiraDriver = new JiraDriver(connector);

      try {
        return await TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ => ExecuteJiraImport(v, ad, cancellationToken, jiraDriver)));
      } finally {
        DisposeDriver(jiraDriver);
      }
    }
}
