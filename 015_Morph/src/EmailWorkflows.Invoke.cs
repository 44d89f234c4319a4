// The Invoke bodies of the e-mail command closures (EmailWorkflows.cs), which stood nowhere, with the two
// members they call (RunMappingStep, one pass of the mapping loop; BuildCommandResult, the result of the
// command) and the runner that opens the mail service of the connector for the command: the command reads its
// settings (EmailFetchContext.FromCommand), opens the source folder, builds the operation of its kind (mark read
// or unread, move to the trash, delete, or move to the destination folder, looked up once), finds the messages of
// the id column, runs the operation on each in row order under the failure policy and gives the id column back
// (a moved message's new id), warnings for the failed rows (Warn) or a status column (Result).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Morph.FSContracts;
using Ply;

internal static partial class EmailWorkflows
{
    private static Ply<T> Await<T, TResult>(Task<TResult> task, Func<TaskAwaiter<TResult>, FSharpFunc<Unit, Ply<T>>> next)
    {
        TaskAwaiter<TResult> awaiter = task.GetAwaiter();
        return TplPrimitives.Binder<T>.Await<TaskAwaiter<TResult>, TResult>(ref awaiter, next(awaiter));
    }

    /// <summary>One pass of the mapping loop: the operation on the item at the index, its result stored there.</summary>
    internal static Ply<Unit> RunMappingStep<T0, T1>(CancellationToken token, FSharpFunc<int, FSharpFunc<T0, Task<T1>>> operation, T0[] items, T1[] results, int index) =>
        Await(operation.Invoke(index).Invoke(items[index]), awaiter => new BatchContinuation<T1>(results, index, awaiter));

    /// <summary>
    /// The command's result: the failed rows as messages under Warn, the id column rebuilt from the results
    /// and, under Result, the status column beside it.
    /// </summary>
    internal static Tuple<string[], Field, FSharpOption<Field>> BuildCommandResult(EmailFolderRef folderRef, MessageFailureHandling failureHandling, Field field, FSharpResult<string, Exception>[] results)
    {
        string[] messages = failureHandling != MessageFailureHandling.Warn
            ? Array.Empty<string>()
            : results.Select((result, index) => result.IsError ? ColumnLabelFormatter.FormatColumnLabel(index) + ": " + result.ErrorValue.Message : null).Where(m => m != null).ToArray();
        FSharpOption<Field> status = failureHandling == MessageFailureHandling.Result ? FSharpOption<Field>.Some(BuildUnnamedField(results)) : null;
        return Tuple.Create(messages, BuildFieldFromResults(field, results), status);
    }

    /// <summary>Opens the mail service of the connector on the folder, hands it to the runner and closes it after.</summary>
    internal static Task<T> RunOnConnectorAsync<T>(Morph.Engine.EvaluationContext context, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, EmailFolderDefinition folder, AsyncTasks.IFolderRunner<T> runner)
    {
        DataConnectorBase mailConnector = connector switch
        {
            FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of3 gmail => gmail.Item,
            FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of3 email => email.Item,
            _ => ((FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of3)connector).Item,
        };
        return CursorFetchFactory.RunOnConnectorAsync(context.CancellationToken, context.RunSessionConfig.CertificateValidator, mailConnector, folder, runner);
    }

    internal sealed partial class EmailCommandClosure
    {
        public override Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit)
        {
            EmailFetchContext fetch = EmailFetchContext.FromCommand(this.Context, this.Action);
            var runner = new EmailFetchAwaitable { Context = this.Context, Fetch = fetch, Folder = fetch.Field };
            return Await(RunOnConnectorAsync(this.Context, fetch.Connector, fetch.FolderDefinition, runner), awaiter => new EmailCommandActionRunner(this.Action, awaiter));
        }
    }

    internal sealed partial class EmailCommandActionRunner
    {
        public override Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit)
        {
            Tuple<string[], Field, FSharpOption<Field>> result = this.Awaiter.GetResult();
            return ApplyEmailCommand(this.Action, result.Item1, result.Item2, result.Item3);
        }
    }

    internal sealed partial class EmailCommandContinuation<T0, T1, T2>
    {
        public override Ply<Tuple<string[], Field, FSharpOption<Field>>> Invoke(Unit unit)
        {
            IFoldersService<T0> folders = this.Target.CreateFoldersService();
            IMessagesService<T0, T2> service = this.Target.CreateMessagesService();
            return Await(folders.GetFolderByDefinition(this.Token, this.Fetch.FolderDefinition),
                awaiter => new MoveFolderClosure<T0, T2>(this.Token, this.Fetch, this.Folder, this.Fetch.FailureHandling, folders, service, awaiter));
        }
    }

    /// <summary>The source folder is open: the operation of the command's kind (EmailFetchContext.FromCommand's cases).</summary>
    internal sealed partial class MoveFolderClosure<T0, T1>
    {
        public override Ply<Tuple<string[], Field, FSharpOption<Field>>> Invoke(Unit unit)
        {
            T0 source = this.Awaiter.GetResult();
            FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>> operation;
            switch (this.Fetch.Action.CaseTag)
            {
                case 0: operation = new MarkAsReadInvoker<T0, T1>(this.Service); break;
                case 1: operation = new MarkUnreadOperation<T0, T1>(this.Service); break;
                case 3: operation = new MoveToTrashInvoker<T0, T1>(this.Service); break;
                case 4: operation = new DeleteMessageOperation<T0, T1>(this.Service); break;
                default:
                    return Await(MoveMessageAsync(this.Token, this.Fetch.Action, this.FolderLookup, this.Service),
                        awaiter => new MoveMessageContinuation<T0, T1>(this.Token, this.Fetch, this.Folder, this.FailureHandling, this.Service, source, awaiter));
            }
            return new MoveMessageContinuation<T0, T1>(this.Token, this.Fetch, this.Folder, this.FailureHandling, this.Service, source, Task.FromResult(operation).GetAwaiter()).Invoke(unit);
        }
    }

    /// <summary>The operation is ready: the messages of the id column are looked up in the source folder.</summary>
    internal sealed partial class MoveMessageContinuation<T0, T1>
    {
        public override Ply<Tuple<string[], Field, FSharpOption<Field>>> Invoke(Unit unit)
        {
            var operation = this.Awaiter.GetResult();
            return Await(this.Service.FindExistingMessages(this.Token, this.Target, FieldToStrings(this.Folder)),
                awaiter => new MoveMessagesClosure<T0, T1>(this.Token, this.Fetch, this.Folder, this.FailureHandling, this.Service, operation, awaiter));
        }
    }

    internal sealed partial class MoveMessagesClosure<T0, T1>
    {
        public override Ply<Tuple<string[], Field, FSharpOption<Field>>> Invoke(Unit unit)
        {
            FSharpResult<T1, Exception>[] found = this.Awaiter.GetResult();
            return Await(MapArrayAsync(this.Token, new RetryMessageStep<T1>(this.Token, this.FailureHandling, this.Operation), found),
                awaiter => new MessageMoveContinuation<T0, T1>(this.Fetch, this.Folder, this.Service, awaiter));
        }
    }

    internal sealed partial class MessageMoveContinuation<T0, T1>
    {
        public override Ply<Tuple<string[], Field, FSharpOption<Field>>> Invoke(Unit unit) =>
            MoveMessagesPly(this.Fetch, this.Folder, this.Service, this.Awaiter.GetResult());
    }

    internal sealed partial class RetryMessageStep<T0>
    {
        public override Task<FSharpResult<T0, Exception>> Invoke(int index, FSharpResult<T0, Exception> found) =>
            HandleFailureAsync(this.Token, this.FailureHandling, this.Operation, index, found);
    }

    /// <summary>A message not found is a failure of its row; a found one gets the operation.</summary>
    internal sealed partial class RetryFailureStep<T0>
    {
        public override Ply<FSharpResult<T0, Exception>> Invoke(Unit unit)
        {
            if (this.Result.IsError)
                return ThrowOnFailure(this.FailureHandling, this.Attempt, this.Result);
            return new RetryValueStep<T0>(this.Token, this.FailureHandling, this.Operation, this.Attempt, this.Result.ResultValue).Invoke(unit);
        }
    }

    internal sealed partial class RetryValueStep<T0>
    {
        public override Ply<FSharpResult<T0, Exception>> Invoke(Unit unit) =>
            Await(this.Operation.Invoke(this.Token).Invoke(this.Value), awaiter => new MessageFailureResult<T0>(this.FailureHandling, this.Attempt, awaiter));
    }

    internal sealed partial class MessageFailureResult<T0>
    {
        public override Ply<FSharpResult<T0, Exception>> Invoke(Unit unit) => ThrowOnFailure(this.FailureHandling, this.Index, this.Awaiter.GetResult());
    }

    internal sealed partial class AwaitResultStep<T0>
    {
        public override Ply<FSharpResult<T0, Exception>> Invoke(Unit unit) => new Ply<FSharpResult<T0, Exception>>(this.Awaiter.GetResult());
    }

    /// <summary>The move of MoveMessageAsync: the destination of the custom case is looked up.</summary>
    internal sealed partial class FolderMoveClosure<T0, T1>
    {
        public override Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>> Invoke(Unit unit) =>
            new EmailFolderMoveClosure<T0, T1>(this.Token, this.FolderLookup, this.Service, ((EmailFolderRef.FolderCase)this.Fetch).Folder).Invoke(unit);
    }

    internal sealed partial class EmailFolderMoveClosure<T0, T1>
    {
        public override Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>> Invoke(Unit unit) =>
            Await(this.FolderLookup.GetFolderByDefinition(this.Token, this.FolderDefinition), awaiter => new MoveFolderContinuation<T0, T1>(this.Service, awaiter));
    }

    internal sealed partial class MoveFolderContinuation<T0, T1>
    {
        public override Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>> Invoke(Unit unit) =>
            MoveToFolderPly(this.Service, this.Awaiter.GetResult());
    }

    internal sealed partial class FolderOperationAwaiter<T0>
    {
        public override Ply<FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>>> Invoke(Unit unit) =>
            new Ply<FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>>>(this.Awaiter.GetResult());
    }

    internal sealed partial class BatchContinuation<T0>
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            this.Items[this.Index] = this.Awaiter.GetResult();
            return new Ply<Unit>(null);
        }
    }

    internal sealed partial class EnumeratorDisposer
    {
        public override Unit Invoke(Unit unit)
        {
            this.Enumerator.Dispose();
            return null;
        }
    }
}
