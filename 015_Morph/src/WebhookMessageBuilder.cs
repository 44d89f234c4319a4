/*
 * Turns incoming webhook messages into table columns and runs the webhook receive, confirm and
 * message-listing operations as tasks. ReceiveWebhookAsync, ConfirmWebhookAsync and
 * GetWebhookMessagesAsync each wrap a plan object and run it through Ply's task runner.
 * ReceiveWebhookAction checks the data connector and then continues in ReceiveWebhookPlan.
 * WebhookMessageWriter adds one message per row to a shared set of ProtoColumns, and
 * HeaderColumnAdder and ColumnLengthPadder grow and fill the header and query-parameter column
 * lists. WebhookColumnSequence then yields the columns the command asks for in a fixed order.
 * Padding and new-column offsets both compare against the row index, so rows are written one at a
 * time in index order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GatewayInteraction;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class WebhookMessageBuilder
{
    /// <summary>
    /// Builds the per-entry callback that writes one header or query-parameter entry into the
    /// matching column for the given row, creating that column if the name is new.
    /// </summary>
    internal static FSharpFunc<KeyValuePair<string, string[]>, Unit> MakeRowAppender(int rowIndex, List<ProtoColumn> columns)
    {
        return new HeaderColumnAdder(rowIndex, columns);
    }

    /// <summary>
    /// Run after the entries of a row are appended, so that every column this row left untouched
    /// still gets an entry and stays the same length as the others.
    /// </summary>
    internal static void PadShortColumns(int rowIndex, List<ProtoColumn> columns)
    {
        SeqModule.Iterate(new ColumnLengthPadder(rowIndex), columns);
    }

    /// <summary>
    /// Runs the receive plan as a Task; all of the work, including the connector check, happens
    /// inside ReceiveWebhookAction when the runner invokes it.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1, 1})]
    internal static Task<ActionResult> ReceiveWebhookAsync(EvaluationContext context, IncomingWebhooksCommandReceive command, IncomingWebhooksAction action)
    {
        return TplPrimitives.runAsTask(new ReceiveWebhookAction(context, command, action));
    }

    /// <summary>
    /// Runs the confirm plan as a Task; the context, command and action are captured unchanged in
    /// ConfirmWebhookPlan.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1, 1})]
    internal static Task<ActionResult> ConfirmWebhookAsync(EvaluationContext context, IncomingWebhooksCommandConfirm command, IncomingWebhooksAction action)
    {
        return TplPrimitives.runAsTask(new ConfirmWebhookPlan(context, command, action));
    }

    /// <summary>
    /// Runs the listing plan for the action as a Task; no command object is involved, only the
    /// context and the action.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1})]
    internal static Task<ActionResult> GetWebhookMessagesAsync(EvaluationContext context, IncomingWebhooksAction action)
    {
        return TplPrimitives.runAsTask(new WebhookActionPlan(context, action));
    }

    /// <summary>
    /// Adapts message processing to a function of the run-session state that returns a Task, so a
    /// caller holding only a RunSessionState can start the work.
    /// </summary>
    [Serializable]
    internal sealed class GatewayMessagesRunner : FSharpFunc<RunSessionState, Task>
    {
        public EvaluationContext Context;
        public GatewayEndpointMessagesRetriever Retriever;
        /// <summary>
        /// Ids of the messages to process; they are passed through to ProcessMessagesPlan on each
        /// call.
        /// </summary>
        public string[] MessageIds;

        [DebuggerNonUserCode]
        internal GatewayMessagesRunner(EvaluationContext context, GatewayEndpointMessagesRetriever retriever, string[] messageIds)
        {
            Context = context;
            Retriever = retriever;
            MessageIds = messageIds;
        }

        public override Task Invoke(RunSessionState runState)
        {
            // A fresh plan is built on every Invoke, so each run-session state gets its own
            // ProcessMessagesPlan around the same context, retriever and ids.
            FSharpFunc<Unit, Ply<Unit>> plan = new ProcessMessagesPlan(Context, Retriever, MessageIds, runState);
            ValueTask<Unit> pending = TplPrimitives.run(plan);
            // When the plan finished synchronously, the shared completed task is returned instead
            // of allocating one from the ValueTask; faulted, cancelled or still-running results go
            // through AsTask so their outcome is kept.
            if (pending.IsCompletedSuccessfully)
            {
                return Task.CompletedTask;
            }
            return pending.AsTask();
        }
    }

    /// <summary>
    /// Fills the gap left in a column that received no value for the current row. With
    /// ExpectedLength 2, a column of length 2 gets an empty entry and one of length 3 is left
    /// alone.
    /// </summary>
    [Serializable]
    internal sealed class ColumnLengthPadder : FSharpFunc<ProtoColumn, Unit>
    {
        /// <summary>
        /// The row index being finished, which is also the length a column has when it missed this
        /// row.
        /// </summary>
        public int ExpectedLength;

        [DebuggerNonUserCode]
        internal ColumnLengthPadder(int expectedLength)
        {
            ExpectedLength = expectedLength;
        }

        public override Unit Invoke(ProtoColumn column)
        {
            // Only columns exactly at the row index are padded; a column already longer or shorter
            // is not changed.
            if (column.Length == ExpectedLength)
            {
                column.AddNothing();
                return null;
            }
            return null;
        }
    }

    [Serializable]
    internal sealed partial class ActionResultWait : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Pending result of an awaited ActionResult task, kept so the wait can resume from the
        /// awaiter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<ActionResult> Awaiter;

        [DebuggerNonUserCode]
        internal ActionResultWait(TaskAwaiter<ActionResult> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ReceiveMessagesContinuation : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// State kept across the wait for the get-messages response: the receive inputs, the
        /// connector, the collected message ids, the acknowledge flag and the retriever.
        /// </summary>
        public EvaluationContext Context;
        public IncomingWebhooksCommandReceive Command;
        public IncomingWebhooksAction Action;
        public WebhookEndpointDataConnector Connector;
        public List<string> MessageIds;
        /// <summary>
        /// Whether acknowledgement is enabled for this receive, carried into the code that runs
        /// after the response arrives.
        /// </summary>
        public bool IsAcknowledgeEnabled;
        public GatewayEndpointMessagesRetriever Retriever;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<WebHookGetMessagesResponse> ResponseAwaiter;

        [DebuggerNonUserCode]
        internal ReceiveMessagesContinuation(EvaluationContext context, IncomingWebhooksCommandReceive command, IncomingWebhooksAction action, WebhookEndpointDataConnector connector, List<string> messageIds, bool isAcknowledgeEnabled, GatewayEndpointMessagesRetriever retriever, TaskAwaiter<WebHookGetMessagesResponse> responseAwaiter)
        {
            Context = context;
            Command = command;
            Action = action;
            Connector = connector;
            MessageIds = messageIds;
            IsAcknowledgeEnabled = isAcknowledgeEnabled;
            Retriever = retriever;
            ResponseAwaiter = responseAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class AcknowledgeContinuation : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Action that is kept until the acknowledge result arrives, together with the awaiter for
        /// that result.
        /// </summary>
        public IncomingWebhooksAction Action;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<AcknowledgeMessagesResult> AcknowledgeAwaiter;

        [DebuggerNonUserCode]
        internal AcknowledgeContinuation(IncomingWebhooksAction action, TaskAwaiter<AcknowledgeMessagesResult> acknowledgeAwaiter)
        {
            Action = action;
            AcknowledgeAwaiter = acknowledgeAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class WebhookActionPlan : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Inputs for the listing operation that GetWebhookMessagesAsync runs.
        /// </summary>
        public EvaluationContext Context;
        public IncomingWebhooksAction Action;

        [DebuggerNonUserCode]
        internal WebhookActionPlan(EvaluationContext context, IncomingWebhooksAction action)
        {
            Context = context;
            Action = action;
        }
    }

    [Serializable]
    internal sealed partial class ReceiveWebhookPlan : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Built by ReceiveWebhookAction once the connector check passes. It holds the connector,
        /// the token read from the context and the message-id list that starts out empty.
        /// </summary>
        public EvaluationContext Context;
        public IncomingWebhooksCommandReceive Command;
        public IncomingWebhooksAction Action;
        /// <summary>
        /// Cancellation token taken from the evaluation context when the receive started.
        /// </summary>
        public CancellationToken CancelToken;
        public WebhookEndpointDataConnector Connector;
        /// <summary>
        /// Starts empty and is shared with the later steps of the receive.
        /// </summary>
        public List<string> MessageIds;

        [DebuggerNonUserCode]
        internal ReceiveWebhookPlan(EvaluationContext context, IncomingWebhooksCommandReceive command, IncomingWebhooksAction action, CancellationToken cancelToken, WebhookEndpointDataConnector connector, List<string> messageIds)
        {
            Context = context;
            Command = command;
            Action = action;
            CancelToken = cancelToken;
            Connector = connector;
            MessageIds = messageIds;
        }
    }

    [Serializable]
    internal sealed partial class ConfirmWebhookPlan : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Captures the inputs for the confirm operation exactly as ConfirmWebhookAsync received
        /// them.
        /// </summary>
        public EvaluationContext Context;
        public IncomingWebhooksCommandConfirm Command;
        public IncomingWebhooksAction Action;

        [DebuggerNonUserCode]
        internal ConfirmWebhookPlan(EvaluationContext context, IncomingWebhooksCommandConfirm command, IncomingWebhooksAction action)
        {
            Context = context;
            Command = command;
            Action = action;
        }
    }

    /// <summary>
    /// Writes one webhook message as one row. Each fixed column gets exactly one entry per call,
    /// and the header and query lists get one entry per column, existing or new.
    /// </summary>
    [Serializable]
    internal sealed class WebhookMessageWriter : OptimizedClosures.FSharpFunc<int, WebHookMessageEnvelope, Unit>
    {
        public ProtoColumn IdColumn;
        public ProtoColumn PushTimeColumn;
        public ProtoColumn BodyColumn;
        public ProtoColumn PathColumn;
        public ProtoColumn MethodColumn;
        /// <summary>
        /// Header columns, one per distinct header name seen so far; the list grows as new names
        /// appear.
        /// </summary>
        public List<ProtoColumn> HeaderColumns;
        /// <summary>
        /// Query-parameter columns, kept in the same way as HeaderColumns.
        /// </summary>
        public List<ProtoColumn> QueryColumns;

        [DebuggerNonUserCode]
        internal WebhookMessageWriter(ProtoColumn idColumn, ProtoColumn pushTimeColumn, ProtoColumn bodyColumn, ProtoColumn pathColumn, ProtoColumn methodColumn, List<ProtoColumn> headerColumns, List<ProtoColumn> queryColumns)
        {
            IdColumn = idColumn;
            PushTimeColumn = pushTimeColumn;
            BodyColumn = bodyColumn;
            PathColumn = pathColumn;
            MethodColumn = methodColumn;
            HeaderColumns = headerColumns;
            QueryColumns = queryColumns;
        }

        public override Unit Invoke(int rowIndex, WebHookMessageEnvelope envelope)
        {
            WebHookMessageContent content;
            Dictionary<string, string[]> parameters;
            byte[] bodyBytes;

            // Tag 0 is the Ok case of an F# Result. Any other tag carries an exception, which is
            // rethrown before any column is touched, so a failed message leaves no partial row
            // behind.
            FSharpResult<WebHookMessageContent, Exception> result = envelope.WebHookMessageContent;
            if (result.Tag != 0)
            {
                throw result.ErrorValue;
            }
            content = result.ResultValue;
            IdColumn.Add(envelope.Id);
            ProtoColumn pushTimeColumn = PushTimeColumn;
            DateTime pushTime = envelope.PushDateTime;
            // The push time is stored as an OLE Automation date (days since 30 Dec 1899 as a
            // double) converted to decimal, so the column holds a number rather than a DateTime.
            pushTimeColumn.Add(Convert.ToDecimal(pushTime.ToOADate()));
            MethodColumn.Add(content.HttpMethod);
            PathColumn.Add(content.Path);
            // An F# None option is null at runtime, so this pattern matches only when a body is
            // present.
            if (content.BodyBase64 is FSharpOption<string> body)
            {
                string bodyBase64 = body.Value;
                ProtoColumn bodyColumn = BodyColumn;
                // The body arrives base64 encoded; a malformed string makes FromBase64String throw
                // FormatException, and the columns already written for this row are not rolled
                // back.
                bodyBytes = Convert.FromBase64String(bodyBase64);
                // The decoded bytes are read as UTF-8 text; invalid sequences become replacement
                // characters instead of raising an error.
                bodyColumn.Add(Encoding.UTF8.GetString(bodyBytes));
            }
            else
            {
                // A missing body still takes up a cell so the body column keeps one entry per row.
                BodyColumn.AddNothing();
            }
            parameters = content.Headers;
            // Appending comes first and padding second: after a header is appended its column is
            // longer than the row index, so the pad step only hits columns that this message did
            // not carry.
            SeqModule.Iterate(WebhookMessageBuilder.MakeRowAppender(rowIndex, HeaderColumns), parameters);
            WebhookMessageBuilder.PadShortColumns(rowIndex, HeaderColumns);
            parameters = content.QueryStringParameters;
            // Query-string parameters go through the same append-then-pad steps, each into its own
            // column list.
            SeqModule.Iterate(WebhookMessageBuilder.MakeRowAppender(rowIndex, QueryColumns), parameters);
            WebhookMessageBuilder.PadShortColumns(rowIndex, QueryColumns);
            return null;
        }
    }

    /// <summary>
    /// Lazily yields the columns selected by the command flags in a fixed order: body, then each
    /// header column, then each query-parameter column, then the metadata columns. It is driven by
    /// GenerateNext through the State field.
    /// </summary>
    [Serializable]
    [SpecialName]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class WebhookColumnSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<ProtoColumn>
    {
        public IncomingWebhooksCommandReceive Command;
        public ProtoColumn IdColumn;
        public ProtoColumn PushTimeColumn;
        public ProtoColumn BodyColumn;
        public ProtoColumn MethodColumn;
        public ProtoColumn PathColumn;
        public List<ProtoColumn> Headers;
        public List<ProtoColumn> QueryParameters;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ProtoColumn> HeaderEnumerator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ProtoColumn> QueryEnumerator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int State;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ProtoColumn Current;

        public WebhookColumnSequence(IncomingWebhooksCommandReceive command, ProtoColumn idColumn, ProtoColumn pushTimeColumn, ProtoColumn bodyColumn, ProtoColumn methodColumn, ProtoColumn pathColumn, List<ProtoColumn> headers, List<ProtoColumn> queryParameters, IEnumerator<ProtoColumn> headerEnumerator, IEnumerator<ProtoColumn> queryEnumerator, int state, ProtoColumn current)
        {
            Command = command;
            IdColumn = idColumn;
            PushTimeColumn = pushTimeColumn;
            BodyColumn = bodyColumn;
            MethodColumn = methodColumn;
            PathColumn = pathColumn;
            Headers = headers;
            QueryParameters = queryParameters;
            HeaderEnumerator = headerEnumerator;
            QueryEnumerator = queryEnumerator;
            State = state;
            Current = current;
        }

        /// <summary>
        /// Returns 1 when Current holds a new column, 2 when the caller should continue with the
        /// sequence placed in next, and 0 when done. The local state lets a single call run through
        /// several phases when a flag is off or a list is empty.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<ProtoColumn> next)
        {
            int state = State;
            // After the metadata hand-off (6) or completion (7), every later call reports the end.
            if (state == 6 || state == 7)
            {
                State = 7;
                Current = null;
                return 0;
            }
            // First call: yield the body column if it was requested, otherwise fall through to
            // headers as though the body had been handled.
            if (state < 1 || state > 7)
            {
                if (Command.RequestBody)
                {
                    State = 1;
                    Current = BodyColumn;
                    return 1;
                }
                state = 1;
            }
            // Only entered straight after the body phase; setting the local state to 3 makes the
            // next check pull the first header right away.
            if (state == 1 && Command.Headers)
            {
                HeaderEnumerator = Headers.GetEnumerator();
                State = 2;
                state = 3;
            }
            // When the header list is empty, MoveNext fails at once and control moves on to the
            // disposal step below.
            if (state == 3 && HeaderEnumerator.MoveNext())
            {
                State = 3;
                Current = HeaderEnumerator.Current;
                return 1;
            }
            // Headers are exhausted, so the enumerator is released and the state marked finished
            // in case no later phase applies.
            if (state == 2 || state == 3)
            {
                State = 7;
                LanguagePrimitives.IntrinsicFunctions.Dispose(HeaderEnumerator);
                HeaderEnumerator = null;
            }
            // Any state up to 3 means the query phase has not started yet. A resumed call in state
            // 5 skips this, so the query enumerator is not opened twice.
            if (state <= 3 && Command.UrlParameters)
            {
                QueryEnumerator = QueryParameters.GetEnumerator();
                State = 4;
                state = 5;
            }
            if (state == 5 && QueryEnumerator.MoveNext())
            {
                State = 5;
                Current = QueryEnumerator.Current;
                return 1;
            }
            // Query parameters are exhausted; the enumerator is released as with the headers.
            if (state == 4 || state == 5)
            {
                State = 7;
                LanguagePrimitives.IntrinsicFunctions.Dispose(QueryEnumerator);
                QueryEnumerator = null;
            }
            if (Command.Metadata)
            {
                State = 6;
                // Returning 2 hands the rest of the iteration to a new metadata sequence, which
                // yields method, path, id and push time.
                next = new MetadataColumnSequence(IdColumn, PushTimeColumn, MethodColumn, PathColumn, 0, null);
                return 2;
            }
            // No metadata was requested, so the sequence ends here.
            State = 7;
            Current = null;
            return 0;
        }

        /// <summary>
        /// Disposes whichever enumerator is still open when iteration stops early. If disposal
        /// throws, the error is kept, the loop runs again with State already 7, and the last error
        /// is rethrown after the loop.
        /// </summary>
        public override void Close()
        {
            Exception error = null;
            while (State != 7)
            {
                try
                {
                    switch (State)
                    {
                        case 2:
                        case 3:
                            State = 7;
                            LanguagePrimitives.IntrinsicFunctions.Dispose(HeaderEnumerator);
                            break;
                        case 4:
                        case 5:
                            State = 7;
                            LanguagePrimitives.IntrinsicFunctions.Dispose(QueryEnumerator);
                            break;
                    }
                    // Forced to 7 whatever the state was, so the loop always ends after one pass
                    // even for states with nothing to dispose.
                    State = 7;
                    Current = null;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// True only while a header or query enumerator is open, the states in which Close has
        /// something to dispose.
        /// </summary>
        public override bool CheckClose
        {
            get
            {
                switch (State)
                {
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        return true;
                    default:
                        return false;
                }
            }
        }

        [DebuggerNonUserCode]
        public override ProtoColumn LastGenerated
        {
            get { return Current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ProtoColumn> GetFreshEnumerator()
        {
            // Each new enumeration starts at state 0 with no open enumerators but shares the same
            // column objects, so every pass yields the same ProtoColumn instances.
            return new WebhookColumnSequence(Command, IdColumn, PushTimeColumn, BodyColumn, MethodColumn, PathColumn, Headers, QueryParameters, null, null, 0, null);
        }
    }

    /// <summary>
    /// Puts one name/values pair into the column with the same name, creating the column when the
    /// name is new.
    /// </summary>
    [Serializable]
    internal sealed class HeaderColumnAdder : FSharpFunc<KeyValuePair<string, string[]>, Unit>
    {
        /// <summary>
        /// Row index the entry belongs to; a new column is offset by it.
        /// </summary>
        public int Offset2;
        public List<ProtoColumn> Columns;

        [DebuggerNonUserCode]
        internal HeaderColumnAdder(int offset, List<ProtoColumn> columns)
        {
            Offset2 = offset;
            Columns = columns;
        }

        public override Unit Invoke(KeyValuePair<string, string[]> entry)
        {
            string name = entry.Key;
            string[] values = entry.Value;
            // Duplicate values are removed before joining, keeping first-seen order, so values
            // ["a","a","b"] become "a" and "b" joined by the looked-up separator.
            string joined = String.Join(StringLookup.LookupString(-1667696506), values.Distinct());
            // Matching is by exact, case-sensitive name, so names differing only in case end up in
            // separate columns.
            ProtoColumn column = Columns.FirstOrDefault(existing => existing.Name == name);

            if (column == null)
            {
                ProtoColumn created = new ProtoColumn(name);
                Columns.Add(created);
                // A column first seen at row 0 is not offset; one first seen at row 3 gets
                // Offset(3) before its first value is added.
                if (Offset2 > 0)
                {
                    created.Offset(Offset2);
                }
                column = created;
            }
            // New and existing columns alike get the joined value as this row's entry.
            column.Add(joined);
            return null;
        }
    }

    /// <summary>
    /// Yields the four metadata columns in the fixed order method, path, id, push time, and then
    /// ends.
    /// </summary>
    [Serializable]
    [SpecialName]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class MetadataColumnSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<ProtoColumn>
    {
        public ProtoColumn IdColumn;
        public ProtoColumn PushTimeColumn;
        public ProtoColumn MethodColumn;
        public ProtoColumn PathColumn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int State;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ProtoColumn Current;

        public MetadataColumnSequence(ProtoColumn idColumn, ProtoColumn pushTimeColumn, ProtoColumn methodColumn, ProtoColumn pathColumn, int state, ProtoColumn current)
        {
            IdColumn = idColumn;
            PushTimeColumn = pushTimeColumn;
            MethodColumn = methodColumn;
            PathColumn = pathColumn;
            State = state;
            Current = current;
        }

        public override int GenerateNext(ref IEnumerable<ProtoColumn> next)
        {
            // State 0 (or any value not listed) yields the method column; states 1–3 yield path,
            // id and push time in turn; 4 and 5 end the sequence.
            switch (State)
            {
                case 1:
                    State = 2;
                    Current = PathColumn;
                    return 1;
                case 2:
                    State = 3;
                    Current = IdColumn;
                    return 1;
                case 3:
                    State = 4;
                    Current = PushTimeColumn;
                    return 1;
                // State 5 is the terminal state that later calls keep returning.
                case 4:
                case 5:
                    State = 5;
                    Current = null;
                    return 0;
                default:
                    State = 1;
                    Current = MethodColumn;
                    return 1;
            }
        }

        /// <summary>
        /// Nothing here holds resources, so closing only moves the state to the end.
        /// </summary>
        public override void Close()
        {
            State = 5;
        }

        /// <summary>
        /// Always false because this sequence never holds anything that needs disposal.
        /// </summary>
        public override bool CheckClose
        {
            get { return false; }
        }

        [DebuggerNonUserCode]
        public override ProtoColumn LastGenerated
        {
            get { return Current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ProtoColumn> GetFreshEnumerator()
        {
            // A fresh enumeration starts again from the method column.
            return new MetadataColumnSequence(IdColumn, PushTimeColumn, MethodColumn, PathColumn, 0, null);
        }
    }

    [Serializable]
    internal sealed partial class ProcessMessagesPlan : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Inputs for processing the given message ids within one run-session state;
        /// GatewayMessagesRunner creates one per invocation.
        /// </summary>
        public EvaluationContext Context;
        public GatewayEndpointMessagesRetriever Retriever;
        public string[] MessageIds;
        public RunSessionState RunState;

        [DebuggerNonUserCode]
        internal ProcessMessagesPlan(EvaluationContext context, GatewayEndpointMessagesRetriever retriever, string[] messageIds, RunSessionState runState)
        {
            Context = context;
            Retriever = retriever;
            MessageIds = messageIds;
            RunState = runState;
        }
    }

    /// <summary>
    /// Predicate that selects a column by exact, case-sensitive name equality.
    /// </summary>
    [Serializable]
    internal sealed class ColumnNameMatcher : FSharpFunc<ProtoColumn, bool>
    {
        public string ColumnName;

        [DebuggerNonUserCode]
        internal ColumnNameMatcher(string columnName)
        {
            ColumnName = columnName;
        }

        public override bool Invoke(ProtoColumn column)
        {
            return column.Name == ColumnName;
        }
    }

    [Serializable]
    internal sealed partial class AcknowledgeWait : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Awaiter for the acknowledge result, kept so the wait can resume from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<AcknowledgeMessagesResult> Awaiter;

        [DebuggerNonUserCode]
        internal AcknowledgeWait(TaskAwaiter<AcknowledgeMessagesResult> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Entry step of the receive operation, created by ReceiveWebhookAsync. It checks the connector
    /// and then hands the remaining work to ReceiveWebhookPlan.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveWebhookAction : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public IncomingWebhooksCommandReceive Command;
        public IncomingWebhooksAction Action;

        [DebuggerNonUserCode]
        internal ReceiveWebhookAction(EvaluationContext context, IncomingWebhooksCommandReceive command, IncomingWebhooksAction action)
        {
            Context = context;
            Command = command;
            Action = action;
        }

        public override Ply<ActionResult> Invoke(Unit unit)
        {
            // The token comes from the evaluation context, so cancelling the evaluation reaches
            // the later steps through ReceiveWebhookPlan.
            CancellationToken cancelToken = Context.CancellationToken;
            // The connector is resolved from the context for this action before anything else is
            // started.
            WebhookEndpointDataConnector connector = Context.GetConnector<WebhookEndpointDataConnector>(Action);
            List<string> messageIds = new List<string>();
            // Only a connector whose MessageIds is null can proceed; if it already holds ids, the
            // looked-up error is thrown and nothing is received.
            if (connector.MessageIds is null)
            {
                // Combining with zero runs ReceiveWebhookPlan as the next step of the same Ply
                // computation, which gets the fresh empty id list.
                return TplPrimitives.combine(TplPrimitives.zero, new ReceiveWebhookPlan(Context, Command, Action, cancelToken, connector, messageIds));
            }
            throw new Exception(StringLookup.LookupString(-1667721230));
        }
    }
}
