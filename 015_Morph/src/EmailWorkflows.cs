/*
 * Runs an email command over a field of message ids and turns the per-message outcomes into
 * dataset fields for an action result. RunEmailCommandAsync is the entry point: it wraps the
 * evaluation context and action in EmailCommandClosure and runs it as a task. EmailFetchAwaitable
 * lets a folder runner supply the concrete folder and message-id types, and then calls
 * FetchMessagesAsync. Each per-message operation (move to a folder, mark read or unread, delete,
 * move to trash) is a curried function from a cancellation token and a simple id to a Result that,
 * on success, carries that same id. MoveMessagesPly converts those Results to strings and hands
 * them to BuildCommandResult, and ApplyEmailCommand merges the resulting fields into the first
 * input dataset. MapArrayAsync processes an array one item at a time: a shared index enumerator
 * drives the loop and is disposed in a finally step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class EmailWorkflows
{
    /// <summary>
    /// Maps each cell of the field, with its index, through the shared CellTextFormatter. The
    /// output array follows the field's cell order, and any non-text cell makes the whole call
    /// throw.
    /// </summary>
    internal static string[] FieldToStrings(Morph.FSContracts.Field field)
    {
        return Morph.DataServices.FieldModule.mapToArrayI<string>(EmailWorkflows.CellTextFormatter.Instance, field);
    }
    /// <summary>
    /// Builds the per-message move operation for a folder value that is already resolved. The
    /// operation is returned as an already-completed Ply, so nothing is awaited here; the service
    /// is only called when the returned function is given a token and a message id.
    /// </summary>
    internal static Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<TMessageSimpleId, Task<FSharpResult<TMessageSimpleId, Exception>>>>> MoveToFolderPly<TFolder, TMessageSimpleId>(IMessagesService<TFolder, TMessageSimpleId> service, TFolder target)
    {
        return new Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<TMessageSimpleId, Task<FSharpResult<TMessageSimpleId, Exception>>>>>(new EmailWorkflows.MoveToFolderInvoker<TFolder, TMessageSimpleId>(service, target));
    }
    /// <summary>
    /// Resolves the destination folder and produces the curried move operation as a Task. The
    /// token, folder reference and both services are captured in a FolderMoveClosure, which
    /// runAsTask then executes.
    /// </summary>
    [CompilationArgumentCounts(new int[]
    {
        1,
        1,
        1,
        1
    })]
    internal static Task<FSharpFunc<CancellationToken, FSharpFunc<TMessageSimpleId, Task<FSharpResult<TMessageSimpleId, Exception>>>>> MoveMessageAsync<TFolder, TMessageSimpleId>(CancellationToken token, EmailFolderRef folderRef, IFoldersService<TFolder> folders, IMessagesService<TFolder, TMessageSimpleId> service) => Ply.TplPrimitives.runAsTask<FSharpFunc<CancellationToken, FSharpFunc<TMessageSimpleId, Task<FSharpResult<TMessageSimpleId, Exception>>>>>(new EmailWorkflows.FolderMoveClosure<TFolder, TMessageSimpleId>(token, folderRef, folders, service));
    /// <summary>
    /// Builds one sequential loop over the shared index enumerator.
    /// EmailWorkflows.EnumeratorMoveNext is evaluated before each body run, so WhileLoopBody only
    /// reads Current after MoveNext has returned true. The loop ends at the first false.
    /// </summary>
    internal static Ply.Ply<Unit> WhileLoopPly<T, U>(CancellationToken token, FSharpFunc<int, FSharpFunc<T, Task<U>>> operation, T[] items, U[] results, IEnumerator<int> enumerator) => Ply.TplPrimitives.whileLoop(new EmailWorkflows.EnumeratorMoveNext(enumerator), new EmailWorkflows.WhileLoopBody<T, U>(token, operation, items, results, enumerator));
    /// <summary>
    /// Runs the operation on each item in index order and returns a new array of the same length.
    /// Example: three items are processed at indices 0, 1 and 2, one after another, and never
    /// concurrently.
    /// </summary>
    [CompilationArgumentCounts(new int[]
    {
        1,
        1,
        1
    })]
    internal static Task<U[]> MapArrayAsync<T, U>(CancellationToken token, FSharpFunc<int, FSharpFunc<T, Task<U>>> operation, T[] items) => Ply.TplPrimitives.runAsTask<U[]>(new EmailWorkflows.ArrayMapAsyncBody<T, U>(token, operation, items));

    /// <summary>
    /// Turns a per-message failure into an exception, but only when the handling mode is Fail.
    /// Every other case passes the result through unchanged as a completed Ply.
    /// </summary>
    internal static Ply.Ply<FSharpResult<TMessageSimpleId, Exception>> ThrowOnFailure<TMessageSimpleId>(Morph.Engine.Email.MessageFailureHandling failureHandling, int index, FSharpResult<TMessageSimpleId, Exception> result)
    {
        // Tag 1 is the Error case of an F# Result. The flag is true for Ok results, and also for
        // errors under any handling mode other than Fail.
        bool flag = result.Tag != 1 || failureHandling != Morph.Engine.Email.MessageFailureHandling.Fail;
        if (flag)
        {
            return new Ply.Ply<FSharpResult<TMessageSimpleId, Exception>>(result);
        }
        Exception exception = result.ErrorValue;
        // The looked-up format takes one string argument, which is the row label built from the
        // zero-based index on the next line.
        FSharpFunc<string, string> messageFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696939)));
        string text = Morph.CSContracts.Util.ContractsUtil.RowNumberFromIndexLower(index);
        // The original exception becomes the InnerException, so the per-message failure detail is
        // kept under the row-labelled message.
        throw new Exception(messageFormat.Invoke(text), exception);
    }
    /// <summary>
    /// Captures the token, handling mode, operation, attempt count and current result in a
    /// RetryFailureStep, and runs it as a task.
    /// </summary>
    [CompilationArgumentCounts(new int[]
    {
        1,
        1,
        1,
        1,
        1
    })]
    internal static Task<FSharpResult<TMessageSimpleId, Exception>> HandleFailureAsync<TMessageSimpleId>(CancellationToken token, Morph.Engine.Email.MessageFailureHandling failureHandling, FSharpFunc<CancellationToken, FSharpFunc<TMessageSimpleId, Task<FSharpResult<TMessageSimpleId, Exception>>>> operation, int attempt, FSharpResult<TMessageSimpleId, Exception> result) => Ply.TplPrimitives.runAsTask<FSharpResult<TMessageSimpleId, Exception>>(new EmailWorkflows.RetryFailureStep<TMessageSimpleId>(token, failureHandling, operation, attempt, result));

    /// <summary>
    /// Builds a column named after the source field. Each Ok result is added as its text, and each
    /// Error puts back the source field's original cell at the same index. Example: results [Ok
    /// "a", Error e] over cells [c0, c1] give the column ["a", c1]. The results must therefore not
    /// outnumber the field's cells.
    /// </summary>
    [CompilationArgumentCounts(new int[]
    {
        1,
        1
    })]
    internal static Morph.FSContracts.Field BuildFieldFromResults(Morph.FSContracts.Field field, FSharpResult<string, Exception>[] results)
    {
        Morph.FSContracts.ProtoColumn protoColumn = new Morph.FSContracts.ProtoColumn(field.Name);
        ArrayModule.IterateIndexed<FSharpResult<string, Exception>>(new EmailWorkflows.ColumnCellAdder(field, protoColumn), results);
        return protoColumn.ToField();
    }
    /// <summary>
    /// Builds a column under a looked-up name, with one entry per result. Ok entries all get the
    /// same looked-up text, and Error entries become error cells holding the exception message.
    /// </summary>
    internal static Morph.FSContracts.Field BuildUnnamedField(FSharpResult<string, Exception>[] results)
    {
        Morph.FSContracts.ProtoColumn protoColumn = new Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667696916));
        ArrayModule.IterateIndexed<FSharpResult<string, Exception>>(new EmailWorkflows.ColumnErrorAdder(protoColumn), results);
        return protoColumn.ToField();
    }
    /// <summary>
    /// Converts the typed per-message results into string results and builds the command output
    /// from them. The folder reference and failure handling are read from the fetch context. The
    /// work is synchronous, and the output is wrapped in an already-completed Ply.
    /// </summary>
    internal static Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>> MoveMessagesPly<TFolder, TMessageSimpleId>(EmailFetchContext fetch, Morph.FSContracts.Field field, IMessagesService<TFolder, TMessageSimpleId> service, FSharpResult<TMessageSimpleId, Exception>[] results)
    {
        EmailFolderRef folderRef = fetch.Action;
        Morph.Engine.Email.MessageFailureHandling errorHandling = fetch.FailureHandling;
        Morph.FSContracts.Field sourceField = field;
        // The null check must come before the allocation, because the allocation reads
        // results.Length.
        bool flag = results == null;
        if (flag)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        // The output array has the same length as the input, so index i in each refers to the same
        // message row.
        FSharpResult<string, Exception>[] array = new FSharpResult<string, Exception>[results.Length];
        Morph.FSContracts.Field field2 = sourceField;
        Morph.Engine.Email.MessageFailureHandling messageFailureHandling = errorHandling;
        int num = 0;
        // Walks the indices 0 to Length-1 in order. An empty input skips the loop and passes an
        // empty array on.
        while (true)
        {
            int current = num;
            int num2 = array.Length;
            bool flag2 = current < num2;
            if (!flag2)
            {
                break;
            }
            FSharpResult<string, Exception>[] target = array;
            int targetIndex = num;
            FSharpResult<TMessageSimpleId, Exception> item = results[num];
            FSharpResult<string, Exception> mapped;
            // Tag 0 is Ok. Errors keep the same exception object, so later steps can report it
            // against the right row.
            bool flag3 = item.Tag != 0;
            if (flag3)
            {
                mapped = FSharpResult<string, Exception>.NewError(item.ErrorValue);
            }
            else
            {
                TMessageSimpleId resultValue = item.ResultValue;
                // Only successful ids are turned into strings through the service; errors never
                // reach MessageIdToString.
                mapped = FSharpResult<string, Exception>.NewOk(service.MessageIdToString(resultValue));
            }
            target[targetIndex] = mapped;
            num++;
        }
        // Passes the folder reference, failure mode, source field and string results to
        // BuildCommandResult. Its triple of messages, field and optional extra field becomes this
        // Ply's value.
        return new Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>(EmailWorkflows.BuildCommandResult(folderRef, messageFailureHandling, field2, array));
    }
    [CompilationArgumentCounts(new int[]
    {
        1,
        1,
        1,
        1
    })]
    internal static Task<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>> FetchMessagesAsync<TFolder, TMessageId, TMessageSimpleId>(CancellationToken token, IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, EmailFetchContext fetch, Morph.FSContracts.Field field) => Ply.TplPrimitives.runAsTask<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>(new EmailWorkflows.EmailCommandContinuation<TFolder, TMessageId, TMessageSimpleId>(token, factory, fetch, field));

    /// <summary>
    /// Builds the action result from the command output. The involved field replaces its
    /// counterpart among the first input's fields, and, when an extra field is present,
    /// action.NewField wraps it and it is appended after them. Example: inputs [A, Ids] with an
    /// extra field give [A, Ids', New]; without one they give [A, Ids'].
    /// </summary>
    internal static Ply.Ply<Morph.Engine.Types.ActionResult> ApplyEmailCommand(Morph.CSContracts.Actions.EmailCommandAction action, string[] messages, Morph.FSContracts.Field field, FSharpOption<Morph.FSContracts.Field> extraField)
    {
        Morph.FSContracts.Field[] inputFields = ((action).FirstInput).Dataset.Fields;
        Morph.FSContracts.Field[] replacedFields = Morph.DataServices.DatasetModule.ReplaceField(action.InvolvedField(field), inputFields);
        Morph.FSContracts.Field[] resultFields;
        // An F# option is null when it is None, so a null check alone picks the no-extra-field
        // branch.
        if (extraField == null)
        {
            resultFields = replacedFields;
        }
        else
        {
            Morph.FSContracts.Field value = extraField.Value;
            resultFields = Morph.DataServices.DatasetModule.AppendField(action.NewField(value), replacedFields);
        }
        // The messages pass straight through, no warnings are ever attached, and the last argument
        // is always null.
        Morph.Engine.Types.ActionResult actionResult = new Morph.Engine.Types.ActionResult(resultFields, messages, Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
        return new Ply.Ply<Morph.Engine.Types.ActionResult>(actionResult);
    }
    /// <summary>
    /// Entry point for an email command action. It runs an EmailCommandClosure over the context and
    /// action as a Task.
    /// </summary>
    [CompilationArgumentCounts(new int[]
    {
        1,
        1
    })]
    internal static Task<Morph.Engine.Types.ActionResult> RunEmailCommandAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.EmailCommandAction action) => Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new EmailWorkflows.EmailCommandClosure(context, action));

    [Serializable]
    internal sealed partial class BatchContinuation<T0> : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// Keeps the item array, the index and the pending awaiter of type T0 together, so the step
        /// can continue once that task completes.
        /// </summary>
        public T0[] Items;
        public int Index;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<T0> Awaiter;

        [DebuggerNonUserCode]
        internal BatchContinuation(T0[] items, int index, TaskAwaiter<T0> awaiter)
        {
            this.Items = items;
            this.Index = index;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class RetryMessageStep<T0> : OptimizedClosures.FSharpFunc<int, FSharpResult<T0, Exception>, Task<FSharpResult<T0, Exception>>>
    {
        /// <summary>
        /// Keeps the token, handling mode and per-message operation for repeated invocations. Each
        /// invocation supplies an int and the current Result.
        /// </summary>
        public CancellationToken Token;

        public Morph.Engine.Email.MessageFailureHandling FailureHandling;

        public FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> Operation;

        [DebuggerNonUserCode]
        internal RetryMessageStep(CancellationToken token, Morph.Engine.Email.MessageFailureHandling failureHandling, FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> operation)
        {
            this.Token = token;
            this.FailureHandling = failureHandling;
            this.Operation = operation;
        }
    }

    [Serializable]
    internal sealed partial class MoveFolderContinuation<T0, T1> : FSharpFunc<Unit, Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>>>
    {
        /// <summary>
        /// Keeps the message service alive while the awaited folder value of type T0 is pending.
        /// </summary>
        public IMessagesService<T0, T1> Service;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<T0> Awaiter;

        [DebuggerNonUserCode]
        internal MoveFolderContinuation(IMessagesService<T0, T1> service, TaskAwaiter<T0> awaiter)
        {
            this.Service = service;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class EmailCommandClosure : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Captures the inputs of RunEmailCommandAsync until the Ply runner invokes the closure.
        /// </summary>
        public Morph.Engine.EvaluationContext Context;

        public Morph.CSContracts.Actions.EmailCommandAction Action;

        [DebuggerNonUserCode]
        internal EmailCommandClosure(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.EmailCommandAction action)
        {
            this.Context = context;
            this.Action = action;
        }
    }

    /// <summary>
    /// Produces a column label from a zero-based index.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal static class ColumnLabelFormatter
    {
        /// <summary>
        /// The label is a looked-up prefix followed by the lowercased row label for the index.
        /// </summary>
        internal static string FormatColumnLabel(int index) => StringLookup.LookupString(-1667697313) + Morph.CSContracts.Util.ContractsUtil.RowNumberFromIndex(index).ToLower();
    }

    /// <summary>
    /// Runs one iteration of the sequential map loop. It shares its enumerator with
    /// EnumeratorMoveNext, which must have advanced it first.
    /// </summary>
    [Serializable]
    internal sealed class WhileLoopBody<T0, T1> : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CancellationToken Token;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<T0, Task<T1>>> Operation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T0[] Items;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T1[] Results;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> Enumerator;

        [DebuggerNonUserCode]
        internal WhileLoopBody(CancellationToken token, FSharpFunc<int, FSharpFunc<T0, Task<T1>>> operation, T0[] items, T1[] results, IEnumerator<int> enumerator)
        {
            this.Token = token;
            this.Operation = operation;
            this.Items = items;
            this.Results = results;
            this.Enumerator = enumerator;
        }

        /// <summary>
        /// Hands the current index, together with the shared items and results arrays, to
        /// RunMappingStep for this iteration.
        /// </summary>
        public override Ply.Ply<Unit> Invoke(Unit unit) => EmailWorkflows.RunMappingStep<T0, T1>(this.Token, this.Operation, this.Items, this.Results, this.Enumerator.Current);
    }

    [Serializable]
    internal sealed partial class MoveMessageContinuation<T0, T1> : FSharpFunc<Unit, Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>>
    {
        public CancellationToken Token;
        public EmailFetchContext Fetch;
        public Morph.FSContracts.Field Folder;
        public Morph.Engine.Email.MessageFailureHandling FailureHandling;
        public IMessagesService<T0, T1> Service;
        public T0 Target;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>> Awaiter;

        [DebuggerNonUserCode]
        internal MoveMessageContinuation(CancellationToken token, EmailFetchContext fetch, Morph.FSContracts.Field folder, Morph.Engine.Email.MessageFailureHandling failureHandling, IMessagesService<T0, T1> service, T0 target, TaskAwaiter<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>> awaiter)
        {
            this.Token = token;
            this.Fetch = fetch;
            this.Folder = folder;
            this.FailureHandling = failureHandling;
            this.Service = service;
            this.Target = target;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Returns the captured value whatever input it is given. DeleteMessageOperation uses it to
    /// replace a successful unit outcome with the message id.
    /// </summary>
    [Serializable]
    internal sealed class ValueThunk<T0> : FSharpFunc<Unit, T0>
    {
        public T0 Value;

        [DebuggerNonUserCode]
        internal ValueThunk(T0 value)
        {
            this.Value = value;
        }

        public override T0 Invoke(Unit unit) => this.Value;
    }

    /// <summary>
    /// Marks one message as unread. The service's unit success is mapped to the message id, so the
    /// caller gets the same Result shape as from the move operations.
    /// </summary>
    [Serializable]
    internal sealed class MarkUnreadOperation<T0, T1> : OptimizedClosures.FSharpFunc<CancellationToken, T1, Task<FSharpResult<T1, Exception>>>
    {
        public IMessagesService<T0, T1> Service;

        [DebuggerNonUserCode]
        internal MarkUnreadOperation(IMessagesService<T0, T1> service)
        {
            this.Service = service;
        }

        /// <summary>
        /// Result.mapAsync is applied to the service task, and IdentityThunk supplies the id that
        /// replaces the unit value.
        /// </summary>
        public override Task<FSharpResult<T1, Exception>> Invoke(CancellationToken token, T1 messageId) => Morph.FSContracts.Result.mapAsync<Unit, T1, Exception>(new EmailWorkflows.IdentityThunk<T1>(messageId), this.Service.MarkAsUnreadAsync(token, messageId));
    }

    [Serializable]
    internal sealed partial class AwaitResultStep<T0> : FSharpFunc<Unit, Ply.Ply<FSharpResult<T0, Exception>>>
    {
        /// <summary>
        /// Holds the awaiter of a single per-message Result while that task is pending.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpResult<T0, Exception>> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitResultStep(TaskAwaiter<FSharpResult<T0, Exception>> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Fills a column from results alone, with no source cells available. Successes become a fixed
    /// text and failures become error cells.
    /// </summary>
    [Serializable]
    internal sealed class ColumnErrorAdder : OptimizedClosures.FSharpFunc<int, FSharpResult<string, Exception>, Unit>
    {
        public Morph.FSContracts.ProtoColumn Column;

        [DebuggerNonUserCode]
        internal ColumnErrorAdder(Morph.FSContracts.ProtoColumn column)
        {
            this.Column = column;
        }

        public override Unit Invoke(int index, FSharpResult<string, Exception> result)
        {
            // Tag 1 is Error, so this branch handles the Ok case and ignores the success value
            // itself.
            bool flag = result.Tag != 1;
            if (flag)
            {
                ((Morph.DataServices.Aux.Containers.ColumnAssembler)this.Column).Add(StringLookup.LookupString(-1667697322));
            }
            else
            {
                Exception ex = result.ErrorValue;
                ((Morph.DataServices.Aux.Containers.ColumnAssembler)this.Column).AddError(ex.Message);
            }
            return null;
        }
    }

    /// <summary>
    /// Serves as the loop condition for WhileLoopPly. Each call advances the shared enumerator one
    /// step.
    /// </summary>
    [Serializable]
    internal sealed class EnumeratorMoveNext : FSharpFunc<Unit, bool>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> Enumerator;

        [DebuggerNonUserCode]
        internal EnumeratorMoveNext(IEnumerator<int> enumerator)
        {
            this.Enumerator = enumerator;
        }

        public override bool Invoke(Unit unit) => this.Enumerator.MoveNext();
    }

    [Serializable]
    internal sealed partial class MoveFolderClosure<T0, T1> : FSharpFunc<Unit, Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>>
    {
        /// <summary>
        /// Keeps the fetch context, source field, handling mode and both services, along with the
        /// awaiter for the folder lookup, across that await.
        /// </summary>
        public CancellationToken Token;
        public EmailFetchContext Fetch;
        public Morph.FSContracts.Field Folder;
        public Morph.Engine.Email.MessageFailureHandling FailureHandling;
        public IFoldersService<T0> FolderLookup;
        public IMessagesService<T0, T1> Service;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<T0> Awaiter;

        [DebuggerNonUserCode]
        internal MoveFolderClosure(CancellationToken token, EmailFetchContext fetch, Morph.FSContracts.Field folder, Morph.Engine.Email.MessageFailureHandling failureHandling, IFoldersService<T0> folderLookup, IMessagesService<T0, T1> service, TaskAwaiter<T0> awaiter)
        {
            this.Token = token;
            this.Fetch = fetch;
            this.Folder = folder;
            this.FailureHandling = failureHandling;
            this.FolderLookup = folderLookup;
            this.Service = service;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Deletes one message. The unit success is mapped to the message id, so the Result type
    /// matches the other operations.
    /// </summary>
    [Serializable]
    internal sealed class DeleteMessageOperation<T0, T1> : OptimizedClosures.FSharpFunc<CancellationToken, T1, Task<FSharpResult<T1, Exception>>>
    {
        public IMessagesService<T0, T1> Service;

        [DebuggerNonUserCode]
        internal DeleteMessageOperation(IMessagesService<T0, T1> service)
        {
            this.Service = service;
        }

        /// <summary>
        /// ValueThunk supplies the id that replaces the unit value on success. Errors pass through
        /// unchanged.
        /// </summary>
        public override Task<FSharpResult<T1, Exception>> Invoke(CancellationToken token, T1 messageId) => Morph.FSContracts.Result.mapAsync<Unit, T1, Exception>(new EmailWorkflows.ValueThunk<T1>(messageId), this.Service.DeleteAsync(token, messageId));
    }

    /// <summary>
    /// Returns its captured value, as the mapping function used by MarkAsReadInvoker.
    /// </summary>
    [Serializable]
    internal sealed class ReadValueThunk<T0> : FSharpFunc<Unit, T0>
    {
        public T0 Value;

        [DebuggerNonUserCode]
        internal ReadValueThunk(T0 value)
        {
            this.Value = value;
        }

        public override T0 Invoke(Unit unit) => this.Value;
    }

    [Serializable]
    internal sealed partial class RetryFailureStep<T0> : FSharpFunc<Unit, Ply.Ply<FSharpResult<T0, Exception>>>
    {
        /// <summary>
        /// Keeps the token, handling mode, operation, attempt count and prior Result for
        /// HandleFailureAsync.
        /// </summary>
        public CancellationToken Token;

        public Morph.Engine.Email.MessageFailureHandling FailureHandling;

        public FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> Operation;

        public int Attempt;

        public FSharpResult<T0, Exception> Result;

        [DebuggerNonUserCode]
        internal RetryFailureStep(CancellationToken token, Morph.Engine.Email.MessageFailureHandling failureHandling, FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> operation, int attempt, FSharpResult<T0, Exception> result)
        {
            this.Token = token;
            this.FailureHandling = failureHandling;
            this.Operation = operation;
            this.Attempt = attempt;
            this.Result = result;
        }
    }

    /// <summary>
    /// Fills a column from results while keeping the source cells. A failed row keeps its original
    /// cell rather than an error.
    /// </summary>
    [Serializable]
    internal sealed class ColumnCellAdder : OptimizedClosures.FSharpFunc<int, FSharpResult<string, Exception>, Unit>
    {
        public Morph.FSContracts.Field Cells;

        public Morph.FSContracts.ProtoColumn Column;

        [DebuggerNonUserCode]
        internal ColumnCellAdder(Morph.FSContracts.Field cells, Morph.FSContracts.ProtoColumn column)
        {
            this.Cells = cells;
            this.Column = column;
        }

        public override Unit Invoke(int index, FSharpResult<string, Exception> result)
        {
            // Tag 1 is Error. For an Ok result, the new string value is added in place of the
            // source cell.
            bool flag = result.Tag != 1;
            if (flag)
            {
                ((Morph.DataServices.Aux.Containers.ColumnAssembler)this.Column).Add(result.ResultValue);
            }
            else
            {
                // Copies the source cell at the same index. Cells must have at least as many
                // entries as results, or this indexing fails.
                Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions.AddFromCell(this.Column, this.Cells[index]);
            }
            return null;
        }
    }

    /// <summary>
    /// The body guarded by the finally in ArrayMapAsyncBody. Running it starts the whole index
    /// loop.
    /// </summary>
    [Serializable]
    internal sealed class ArrayMapLoopBody<T0, T1> : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public CancellationToken Token;

        public FSharpFunc<int, FSharpFunc<T0, Task<T1>>> Operation;

        public T0[] Items;

        public T1[] Results;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> Enumerator;

        [DebuggerNonUserCode]
        internal ArrayMapLoopBody(CancellationToken token, FSharpFunc<int, FSharpFunc<T0, Task<T1>>> operation, T0[] items, T1[] results, IEnumerator<int> enumerator)
        {
            this.Token = token;
            this.Operation = operation;
            this.Items = items;
            this.Results = results;
            this.Enumerator = enumerator;
        }

        /// <summary>
        /// Re-enters WhileLoopPly with the same enumerator, so the enumerator disposal in the
        /// finally covers every iteration.
        /// </summary>
        public override Ply.Ply<Unit> Invoke(Unit unit) => EmailWorkflows.WhileLoopPly<T0, T1>(this.Token, this.Operation, this.Items, this.Results, this.Enumerator);
    }

    [Serializable]
    internal sealed partial class MoveMessagesClosure<T0, T1> : FSharpFunc<Unit, Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>>
    {
        /// <summary>
        /// Keeps the move context and per-message operation while the array of per-message Results
        /// is awaited.
        /// </summary>
        public CancellationToken Token;

        public EmailFetchContext Fetch;

        public Morph.FSContracts.Field Folder;

        public Morph.Engine.Email.MessageFailureHandling FailureHandling;

        public IMessagesService<T0, T1> Service;

        public FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>> Operation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpResult<T1, Exception>[]> Awaiter;

        [DebuggerNonUserCode]
        internal MoveMessagesClosure(CancellationToken token, EmailFetchContext fetch, Morph.FSContracts.Field folder, Morph.Engine.Email.MessageFailureHandling failureHandling, IMessagesService<T0, T1> service, FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>> operation, TaskAwaiter<FSharpResult<T1, Exception>[]> awaiter)
        {
            this.Token = token;
            this.Fetch = fetch;
            this.Folder = folder;
            this.FailureHandling = failureHandling;
            this.Service = service;
            this.Operation = operation;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Returns the captured message id, as the mapping function used by MarkUnreadOperation.
    /// </summary>
    [Serializable]
    internal sealed class IdentityThunk<T0> : FSharpFunc<Unit, T0>
    {
        public T0 Value;

        [DebuggerNonUserCode]
        internal IdentityThunk(T0 value)
        {
            this.Value = value;
        }

        public override T0 Invoke(Unit unit) => this.Value;
    }

    [Serializable]
    internal sealed partial class RetryValueStep<T0> : FSharpFunc<Unit, Ply.Ply<FSharpResult<T0, Exception>>>
    {
        /// <summary>
        /// Keeps the token, handling mode, operation, attempt count and a plain value of type T0
        /// for a later step.
        /// </summary>
        public CancellationToken Token;

        public Morph.Engine.Email.MessageFailureHandling FailureHandling;

        public FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> Operation;

        public int Attempt;

        public T0 Value;

        [DebuggerNonUserCode]
        internal RetryValueStep(CancellationToken token, Morph.Engine.Email.MessageFailureHandling failureHandling, FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>> operation, int attempt, T0 value)
        {
            this.Token = token;
            this.FailureHandling = failureHandling;
            this.Operation = operation;
            this.Attempt = attempt;
            this.Value = value;
        }
    }

    [Serializable]
    internal sealed partial class FolderMoveClosure<T0, T1> : FSharpFunc<Unit, Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>>>
    {
        /// <summary>
        /// Captures MoveMessageAsync's arguments. Fetch holds the folder reference used to look up
        /// the destination.
        /// </summary>
        public CancellationToken Token;

        public EmailFolderRef Fetch;

        public IFoldersService<T0> FolderLookup;

        public IMessagesService<T0, T1> Service;

        [DebuggerNonUserCode]
        internal FolderMoveClosure(CancellationToken token, EmailFolderRef fetch, IFoldersService<T0> folderLookup, IMessagesService<T0, T1> service)
        {
            this.Token = token;
            this.Fetch = fetch;
            this.FolderLookup = folderLookup;
            this.Service = service;
        }
    }

    [Serializable]
    internal sealed partial class EnumeratorDisposer : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Serves as the finally action of the map loop. It holds the same enumerator so that the
        /// enumerator is released even when an iteration throws.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> Enumerator;

        [DebuggerNonUserCode]
        internal EnumeratorDisposer(IEnumerator<int> enumerator)
        {
            this.Enumerator = enumerator;
        }
    }

    [Serializable]
    internal sealed partial class MessageMoveContinuation<T0, T1> : FSharpFunc<Unit, Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>>
    {
        /// <summary>
        /// Keeps the fetch context, source field and service while the array of per-message Results
        /// is awaited.
        /// </summary>
        public EmailFetchContext Fetch;

        public Morph.FSContracts.Field Folder;

        public IMessagesService<T0, T1> Service;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpResult<T1, Exception>[]> Awaiter;

        [DebuggerNonUserCode]
        internal MessageMoveContinuation(EmailFetchContext fetch, Morph.FSContracts.Field folder, IMessagesService<T0, T1> service, TaskAwaiter<FSharpResult<T1, Exception>[]> awaiter)
        {
            this.Fetch = fetch;
            this.Folder = folder;
            this.Service = service;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class EmailFolderMoveClosure<T0, T1> : FSharpFunc<Unit, Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<T1, Task<FSharpResult<T1, Exception>>>>>>
    {
        /// <summary>
        /// Keeps the token, both services and a folder definition for building a move operation
        /// once the folder is known.
        /// </summary>
        public CancellationToken Token;

        public IFoldersService<T0> FolderLookup;

        public IMessagesService<T0, T1> Service;

        public Morph.Engine.Email.EmailFolderDefinition FolderDefinition;

        [DebuggerNonUserCode]
        internal EmailFolderMoveClosure(CancellationToken token, IFoldersService<T0> folderLookup, IMessagesService<T0, T1> service, Morph.Engine.Email.EmailFolderDefinition folderDefinition)
        {
            this.Token = token;
            this.FolderLookup = folderLookup;
            this.Service = service;
            this.FolderDefinition = folderDefinition;
        }
    }

    [Serializable]
    internal sealed partial class MessageFailureResult<T0> : FSharpFunc<Unit, Ply.Ply<FSharpResult<T0, Exception>>>
    {
        /// <summary>
        /// Keeps the same handling mode and row index that ThrowOnFailure takes, while one
        /// per-message Result is awaited.
        /// </summary>
        public Morph.Engine.Email.MessageFailureHandling FailureHandling;
        public int Index;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpResult<T0, Exception>> Awaiter;

        [DebuggerNonUserCode]
        internal MessageFailureResult(Morph.Engine.Email.MessageFailureHandling failureHandling, int index, TaskAwaiter<FSharpResult<T0, Exception>> awaiter)
        {
            this.FailureHandling = failureHandling;
            this.Index = index;
            this.Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FolderOperationAwaiter<T0> : FSharpFunc<Unit, Ply.Ply<FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>>>>
    {
        /// <summary>
        /// Holds the awaiter of a pending per-message operation function.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>>> Awaiter;

        [DebuggerNonUserCode]
        internal FolderOperationAwaiter(TaskAwaiter<FSharpFunc<CancellationToken, FSharpFunc<T0, Task<FSharpResult<T0, Exception>>>>> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Runs after the loop and yields the array the iterations filled.
    /// </summary>
    [Serializable]
    internal sealed class ArrayResultThunk<T0> : FSharpFunc<Unit, Ply.Ply<T0[]>>
    {
        public T0[] Items;

        [DebuggerNonUserCode]
        internal ArrayResultThunk(T0[] items)
        {
            this.Items = items;
        }

        /// <summary>
        /// Returns the same array instance that the loop wrote into; no copy is made.
        /// </summary>
        public override Ply.Ply<T0[]> Invoke(Unit unit) => new Ply.Ply<T0[]>(this.Items);
    }

    /// <summary>
    /// Lets a folder runner choose the concrete folder and message-id types. The captured context,
    /// fetch settings and field are then forwarded to FetchMessagesAsync.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal sealed class EmailFetchAwaitable : AsyncTasks.IFolderRunner<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>
    {
        public Morph.Engine.EvaluationContext Context;
        public EmailFetchContext Fetch;
        public Morph.FSContracts.Field Folder;

        /// <summary>
        /// Uses the evaluation context's cancellation token for the whole fetch.
        /// </summary>
        Task<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>> AsyncTasks.IFolderRunner<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>.Run<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory) => EmailWorkflows.FetchMessagesAsync<TFolder, TMessageId, TMessageSimpleId>(this.Context.CancellationToken, factory, this.Fetch, this.Folder);
    }

    /// <summary>
    /// Moves one message to a fixed target folder. The service already returns a Result keyed by
    /// message id, so no mapping is needed.
    /// </summary>
    [Serializable]
    internal sealed class MoveToFolderInvoker<T0, T1> : OptimizedClosures.FSharpFunc<CancellationToken, T1, Task<FSharpResult<T1, Exception>>>
    {
        public IMessagesService<T0, T1> Service;

        public T0 Target;

        [DebuggerNonUserCode]
        internal MoveToFolderInvoker(IMessagesService<T0, T1> service, T0 target)
        {
            this.Service = service;
            this.Target = target;
        }

        /// <summary>
        /// Returns the service task directly; a cancelled or faulted task reaches the caller as it
        /// is.
        /// </summary>
        public override Task<FSharpResult<T1, Exception>> Invoke(CancellationToken token, T1 messageId) => this.Service.MoveToFolderAsync(token, this.Target, messageId);
    }

    [Serializable]
    internal sealed partial class EmailCommandActionRunner : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Keeps the action while the command output triple is awaited, so that ApplyEmailCommand
        /// can consume it later.
        /// </summary>
        public Morph.CSContracts.Actions.EmailCommandAction Action;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>> Awaiter;

        [DebuggerNonUserCode]
        internal EmailCommandActionRunner(Morph.CSContracts.Actions.EmailCommandAction action, TaskAwaiter<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>> awaiter)
        {
            this.Action = action;
            this.Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Produces a column label from a zero-based index, built the same way as ColumnLabelFormatter.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal static class ColumnLabelFormatterAlt
    {
        /// <summary>
        /// The label is a looked-up prefix followed by the lowercased row label.
        /// </summary>
        internal static string FormatColumnLabelAlt(int index) => StringLookup.LookupString(-1667697313) + Morph.CSContracts.Util.ContractsUtil.RowNumberFromIndex(index).ToLower();
    }

    /// <summary>
    /// Builds the sequential map as a Ply: the loop inside a try/finally, then a step that returns
    /// the filled array.
    /// </summary>
    [Serializable]
    internal sealed class ArrayMapAsyncBody<T0, T1> : FSharpFunc<Unit, Ply.Ply<T1[]>>
    {
        public CancellationToken Token;

        public FSharpFunc<int, FSharpFunc<T0, Task<T1>>> Operation;

        public T0[] Items;

        [DebuggerNonUserCode]
        internal ArrayMapAsyncBody(CancellationToken token, FSharpFunc<int, FSharpFunc<T0, Task<T1>>> operation, T0[] items)
        {
            this.Token = token;
            this.Operation = operation;
            this.Items = items;
        }

        /// <summary>
        /// Cancellation is checked once, before any item runs.
        /// </summary>
        public override Ply.Ply<T1[]> Invoke(Unit unit)
        {
            this.Token.ThrowIfCancellationRequested();
            T1[] array = new T1[this.Items.Length];
            // The range runs from 0 to Length-1 with step 1. Example: 3 items give 0, 1, 2, and an
            // empty array gives 0 to -1, which yields no indices, so the result is an empty array.
            IEnumerable<int> source = Operators.OperatorIntrinsics.RangeInt32(0, 1, this.Items.Length - 1);
            IEnumerator<int> iEnumerator = source.GetEnumerator();
            // tryFinally disposes the enumerator whether or not the loop throws. combine then runs
            // ArrayResultThunk only after the loop completes.
            return Ply.TplPrimitives.combine<T1[]>(Ply.TplPrimitives.tryFinally<Unit>(new EmailWorkflows.ArrayMapLoopBody<T0, T1>(this.Token, this.Operation, this.Items, array, iEnumerator), new EmailWorkflows.EnumeratorDisposer(iEnumerator)), new EmailWorkflows.ArrayResultThunk<T1>(array));
        }
    }

    /// <summary>
    /// Marks one message as read. The unit success is mapped to the message id to keep the shared
    /// Result shape.
    /// </summary>
    [Serializable]
    internal sealed class MarkAsReadInvoker<T0, T1> : OptimizedClosures.FSharpFunc<CancellationToken, T1, Task<FSharpResult<T1, Exception>>>
    {
        public IMessagesService<T0, T1> Service;

        [DebuggerNonUserCode]
        internal MarkAsReadInvoker(IMessagesService<T0, T1> service)
        {
            this.Service = service;
        }

        /// <summary>
        /// ReadValueThunk supplies the id on success. Failures keep their exception.
        /// </summary>
        public override Task<FSharpResult<T1, Exception>> Invoke(CancellationToken token, T1 messageId) => Morph.FSContracts.Result.mapAsync<Unit, T1, Exception>(new EmailWorkflows.ReadValueThunk<T1>(messageId), this.Service.MarkAsReadAsync(token, messageId));
    }

    /// <summary>
    /// Moves one message to the trash. The service already returns a Result carrying the id, so it
    /// is returned without mapping.
    /// </summary>
    [Serializable]
    internal sealed class MoveToTrashInvoker<T0, T1> : OptimizedClosures.FSharpFunc<CancellationToken, T1, Task<FSharpResult<T1, Exception>>>
    {
        public IMessagesService<T0, T1> Service;

        [DebuggerNonUserCode]
        internal MoveToTrashInvoker(IMessagesService<T0, T1> service)
        {
            this.Service = service;
        }

        /// <summary>
        /// Returns the service task directly with no further wrapping.
        /// </summary>
        public override Task<FSharpResult<T1, Exception>> Invoke(CancellationToken token, T1 messageId) => this.Service.MoveToTrashAsync(token, messageId);
    }

    [Serializable]
    internal sealed partial class EmailCommandContinuation<T0, T1, T2> : FSharpFunc<Unit, Ply.Ply<Tuple<string[], Morph.FSContracts.Field, FSharpOption<Morph.FSContracts.Field>>>>
    {
        /// <summary>
        /// Captures FetchMessagesAsync's arguments: the token, the service factory, the fetch
        /// settings and the source field.
        /// </summary>
        public CancellationToken Token;

        public IEmailServiceFactory<T0, T1, T2> Target;

        public EmailFetchContext Fetch;

        public Morph.FSContracts.Field Folder;

        [DebuggerNonUserCode]
        internal EmailCommandContinuation(CancellationToken token, IEmailServiceFactory<T0, T1, T2> target, EmailFetchContext fetch, Morph.FSContracts.Field folder)
        {
            this.Token = token;
            this.Target = target;
            this.Fetch = fetch;
            this.Folder = folder;
        }
    }

    /// <summary>
    /// Reads a field cell as text. It has no state, so one shared instance serves every call.
    /// </summary>
    [Serializable]
    internal sealed class CellTextFormatter : OptimizedClosures.FSharpFunc<int, Morph.FSContracts.Cell, string>
    {
        [DebuggerNonUserCode]
        internal CellTextFormatter()
        {
        }

        internal static readonly CellTextFormatter Instance = new CellTextFormatter();

        /// <summary>
        /// Text cells return their string. Any other cell kind raises an exception whose message
        /// names the lowercased row of the offending index.
        /// </summary>
        public override string Invoke(int index, Morph.FSContracts.Cell cell)
        {
            bool flag = cell.Tag == Morph.FSContracts.Cell.Tags.Text;
            string result;
            if (flag)
            {
                result = ((Morph.FSContracts.Cell.Text)cell).Item;
            }
            else
            {
                string rowNumber = Morph.CSContracts.Util.ContractsUtil.RowNumberFromIndex(index).ToLower();
                // PrintFormatToStringThenFail throws once it is given its argument, so the
                // assignment below never completes for a non-text cell.
                FSharpFunc<string, string> failFormat = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, string>, string>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667697293)));
                result = failFormat.Invoke(rowNumber);
            }
            return result;
        }
    }
}
