// The Invoke bodies of the e-mail command step and its continuations (EmailActions.cs), which stood nowhere:
// listing folders reads the mailbox's folder names (EmailFolderNamesService) into the one column of
// BuildProtoColumnResult; every other command runs the message command (EmailWorkflows.RunEmailCommandAsync).
// EmailActionAsyncStep, the other version of the step, runs the same.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Morph.Engine.Types;
using Ply;

internal static partial class EmailActions
{
    internal sealed partial class EmailActionStep
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            if (Action.CommandType == EmailCommandType.ListFolders)
            {
                var folders = new EmailFolderNamesService(Context.RunSessionConfig.CertificateValidator);
                TaskAwaiter<IList<string>> names = folders.GetAllFolderNames(Context.CancellationToken, Context.RequireConnector<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>(Action)).GetAwaiter();
                return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<IList<string>>, IList<string>>(ref names, new StringListContinuation(names));
            }
            TaskAwaiter<ActionResult> result = EmailWorkflows.RunEmailCommandAsync(Context, Action).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref result, new ActionResultContinuation(result));
        }
    }

    internal sealed partial class EmailActionAsyncStep
    {
        public override Ply<ActionResult> Invoke(Unit unit) => new EmailActionStep(Context, Action).Invoke(unit);
    }

    internal sealed partial class StringListContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit) => BuildProtoColumnResult(ListAwaiter.GetResult());
    }

    internal sealed partial class ActionResultContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit) => new Ply<ActionResult>(ResultAwaiter.GetResult());
    }
}
