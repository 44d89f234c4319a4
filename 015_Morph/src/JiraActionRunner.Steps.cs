// The steps RunJiraImportAsync and RunJiraCommandAsync hand the driver to, which stood nowhere: the import
// reads the list of its mode through the driver, the command runs the driver's call of its command type; the
// fields go to the first-commit result steps RunJiraImport and RunJiraCommand, and the driver is disposed after either.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Jira;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

static partial class JiraActionRunner
{
    internal static Ply<ActionResult> ExecuteJiraImport(EvaluationContext v, ImportJiraAction ad, CancellationToken cancellationToken, JiraDriver jiraDriver)
    {
        var parameters = ad.Module.Parameters;
        Task<Field[]> fetched = ad.ImportMode switch
        {
            JiraImportMode.ListIssues => jiraDriver.ListIssuesAsync(parameters, cancellationToken),
            JiraImportMode.ListProjects => jiraDriver.ListProjectsAsync(parameters, cancellationToken),
            JiraImportMode.ListIssueStatuses => jiraDriver.ListIssueStatusesAsync(parameters, cancellationToken),
            JiraImportMode.ListIssueTypes => jiraDriver.ListIssueTypesAsync(parameters, cancellationToken),
            _ => throw new UnsupportedEnumValueException(ad.ImportMode),
        };
        return Then(fetched, fields => RunJiraImport(ad, fields));
    }

    internal static Ply<ActionResult> ExecuteJiraCommand(EvaluationContext v, JiraCommandAction ad, CancellationToken cancellationToken, JiraDriver jiraDriver)
    {
        var parameters = ad.Module.Parameters;
        Task<Field[]> done = ad.CommandType switch
        {
            JiraCommandType.CreateIssue => jiraDriver.CreateIssueAsync(ad.CommandCreateIssue, parameters, ad.FirstInput, cancellationToken),
            JiraCommandType.ChangeIssueStatus => jiraDriver.ChangeIssueStatusAsync(ad.CommandChangeIssueStatus, parameters, ad.FirstInput, cancellationToken),
            JiraCommandType.DeleteIssue => jiraDriver.DeleteIssueAsync(ad.CommandDeleteIssue, parameters, ad.FirstInput, cancellationToken),
            _ => throw new UnsupportedEnumValueException(ad.CommandType),
        };
        return Then(done, fields => RunJiraCommand(ad, fields));
    }

    internal static void DisposeDriver(JiraDriver jiraDriver) => jiraDriver.Dispose();

    /// <summary>
    /// Awaits the driver's fields and hands them to the first-commit result step (RunJiraImport, RunJiraCommand).
    /// </summary>
    private static Ply<ActionResult> Then(Task<Field[]> task, Func<Field[], Ply<ActionResult>> next)
    {
        TaskAwaiter<Field[]> awaiter = task.GetAwaiter();
        TaskAwaiter<Field[]> held = awaiter;
        return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ =>
            next(held.GetResult())));
    }
}
