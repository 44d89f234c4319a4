// The raise-issue runner of the built RaiseIssueAction (a server action: board, issue type and state,
// subject, attachments): the issue is raised through the issue service of the server run (ServerRunEnv),
// in the run's own space, as the issue commands reach it (CatalogItemActionMapper.Invoke.cs).
// RaiseIssueActions.cs, out, is the runner of another version (a YouTrack issue tracker).
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts.RunEnvironments;

internal static partial class RaiseIssueActions
{
    /// <summary>
    /// Raises the issue on the server the run belongs to (any other client fails); the input passes through.
    /// </summary>
    internal static async Task<ActionResult> ExecuteRaiseIssueAsync(EvaluationContext context, RaiseIssueAction action)
    {
        ServerRunEnv env = CatalogItemActionMapper.ServerEnvOf(context, "Raise issue");
        await env.IssuesServiceShim.RaiseIssueAsync(
            FSharpOption<string>.Some(env.SpaceName),
            FSharpOption<InitiatorContextDescriptor>.Some(env.InvocatorDetails.InitiatorContextDescriptor),
            action, context.Model.Parameters, context.CancellationToken);
        return new ActionResult(action.FirstInput.Dataset.Fields, Array.Empty<string>(), Array.Empty<Warning>(), null);
    }
}
