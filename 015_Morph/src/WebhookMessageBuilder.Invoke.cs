// The Invoke bodies of the closures declared in WebhookMessageBuilder.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GatewayInteraction;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

internal static partial class WebhookMessageBuilder
{
    partial class WebhookActionPlan
    {
        /// <summary>Runs the action's command: receive the endpoint's messages, or confirm the listed ones.</summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            Task<ActionResult> run = Action.CommandType == IncomingWebhooksCommandType.Confirm
                ? ConfirmWebhookAsync(Context, Action.CommandConfirm, Action)
                : ReceiveWebhookAsync(Context, Action.CommandReceive, Action);
            TaskAwaiter<ActionResult> awaiter = run.GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref awaiter, new ActionResultWait(awaiter));
        }
    }

    partial class ActionResultWait
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return new Ply<ActionResult>(Awaiter.GetResult());
        }
    }

    partial class ReceiveWebhookPlan
    {
        /// <summary>
        /// Asks the endpoint (through the server the connector names) for up to MaxMessages messages; kept messages
        /// are only peeked at, received ones are acknowledged when the run session ends.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            var retriever = new GatewayEndpointMessagesRetriever(Connector);
            bool isAcknowledgeEnabled = !Command.DontDeleteMessages;
            var request = new WebHookGetMessagesRequest(Command.MaxMessages, Command.DontDeleteMessages, null);
            TaskAwaiter<WebHookGetMessagesResponse> awaiter = retriever.GetMessagesAsync(request, CancelToken).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<WebHookGetMessagesResponse>, WebHookGetMessagesResponse>(ref awaiter,
                new ReceiveMessagesContinuation(Context, Command, Action, Connector, MessageIds, isAcknowledgeEnabled, retriever, awaiter));
        }
    }

    partial class ReceiveMessagesContinuation
    {
        /// <summary>
        /// One row per message: the body, headers, query parameters and the message's id, push time, method and path,
        /// each part when the command asks for it.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            WebHookGetMessagesResponse response = ResponseAwaiter.GetResult();
            WebHookMessageEnvelope[] messages;
            var warnings = new List<string>();
            switch (response)
            {
                case WebHookGetMessagesResponse.OK ok:
                    messages = ok.values;
                    break;
                case WebHookGetMessagesResponse.PartialResultQuotaExceeded partial:
                    messages = partial.values;
                    warnings.Add("The webhook messages quota is exceeded; only part of the messages was received.");
                    break;
                default:
                    throw new Exception(response.IsQuotaExceeded ? "The webhook messages quota is exceeded." : "Too many requests for webhook messages; try again later.");
            }
            var idColumn = new ProtoColumn("MessageId");
            var pushTimeColumn = new ProtoColumn("PushDateTime");
            var bodyColumn = new ProtoColumn("RequestBody");
            var pathColumn = new ProtoColumn("Path");
            var methodColumn = new ProtoColumn("HttpMethod");
            var headerColumns = new List<ProtoColumn>();
            var queryColumns = new List<ProtoColumn>();
            var writer = new WebhookMessageWriter(idColumn, pushTimeColumn, bodyColumn, pathColumn, methodColumn, headerColumns, queryColumns);
            for (int row = 0; row < messages.Length; row++)
            {
                writer.Invoke(row, messages[row]);
                MessageIds.Add(messages[row].Id);
            }
            Field[] fields = new WebhookColumnSequence(Command, idColumn, pushTimeColumn, bodyColumn, methodColumn, pathColumn, headerColumns, queryColumns, null, null, 0, null)
                .Select(column => column.ToField()).ToArray();
            FSharpOption<ActionDisposal> acknowledgement = IsAcknowledgeEnabled && MessageIds.Count > 0
                ? FSharpOption<ActionDisposal>.Some(new ActionDisposal(new GatewayMessagesRunner(Context, Retriever, MessageIds.ToArray()), Action, FSharpOption<object>.None))
                : FSharpOption<ActionDisposal>.None;
            return new Ply<ActionResult>(new ActionResult(Action.NewFields(fields), warnings.ToArray(), Array.Empty<Morph.CSContracts.Errors.Warning>(), acknowledgement));
        }
    }

    partial class ProcessMessagesPlan
    {
        /// <summary>
        /// At the end of the run session: the received messages are acknowledged as handled when the session
        /// succeeded, and given back to the endpoint otherwise, to be received again.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit)
        {
            AcknowledgmentSignal signal = RunState.IsSuccess ? AcknowledgmentSignal.Ack : AcknowledgmentSignal.Nack;
            var request = new WebHookAcknowledgeMessagesRequest(MessageIds.Select(id => new WebHookMessageAcknowledgment(id, signal)).ToArray(), null);
            TaskAwaiter<AcknowledgeMessagesResult> awaiter = Retriever.AcknowledgeMessagesAsync(request, CancellationToken.None).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<AcknowledgeMessagesResult>, AcknowledgeMessagesResult>(ref awaiter, new AcknowledgeWait(awaiter));
        }
    }

    partial class AcknowledgeWait
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return new Ply<Unit>(null);
        }
    }

    partial class ConfirmWebhookPlan
    {
        /// <summary>
        /// Acknowledges the messages whose ids the input column holds: as processed (not delivered again) or as not
        /// processed (given back to the endpoint).
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            WebhookEndpointDataConnector connector = Context.RequireConnector<WebhookEndpointDataConnector>(Action);
            var retriever = new GatewayEndpointMessagesRetriever(connector);
            Field column = Action.FirstInput.Dataset.GetField(Command.MessageIdsColumnName);
            AcknowledgmentSignal signal = Command.MessagesConfirmationOption == WebhookMessagesConfirmationOption.Processed ? AcknowledgmentSignal.Ack : AcknowledgmentSignal.Nack;
            WebHookMessageAcknowledgment[] acknowledgments = Enumerable.Range(0, column.Length)
                .Select(row => column[row])
                .Where(cell => !cell.IsNothing)
                .Select(cell => cell.ToString())
                .Distinct()
                .Select(id => new WebHookMessageAcknowledgment(id, signal))
                .ToArray();
            TaskAwaiter<AcknowledgeMessagesResult> awaiter = retriever.AcknowledgeMessagesAsync(new WebHookAcknowledgeMessagesRequest(acknowledgments, null), Context.CancellationToken).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<AcknowledgeMessagesResult>, AcknowledgeMessagesResult>(ref awaiter, new AcknowledgeContinuation(Action, awaiter));
        }
    }

    partial class AcknowledgeContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            AcknowledgeAwaiter.GetResult();
            return new Ply<ActionResult>(new ActionResult(Action.FirstInput.Dataset.Fields, Array.Empty<string>(), Array.Empty<Morph.CSContracts.Errors.Warning>(), null));
        }
    }
}
