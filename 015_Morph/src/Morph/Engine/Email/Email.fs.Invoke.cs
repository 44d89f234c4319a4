// The Invoke bodies of the send-e-mail steps declared in Email.fs.cs: open the action's attachment
// files, check their size against the connector's limit, build the message and send it; the files
// are closed whether or not the send succeeds.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Types;
using Ply;

namespace Morph.Engine.Email
{
    public static partial class Send
    {
        internal static int MaxAttachmentSize(FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector)
        {
            switch (connector)
            {
                case FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of4 ses:
                    return ses.Item.MaxAttachmentSize;
                case FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of4 gmail:
                    return gmail.Item.MaxAttachmentSize;
                case FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of4 email:
                    return email.Item.MaxAttachmentSize;
                default:
                    return ((FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice4Of4)connector).Item.MaxAttachmentSize;
            }
        }

        internal sealed partial class SendEmailContinuation
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                TypifiedPathResolver resolver = new TypifiedPathResolver(Context, Action);
                EmailAttachment[] attachments = Action.AttachmentFileNames.Select(path => resolver.Invoke(path))
                    .Select(file => new EmailAttachment { ContentStream = File.OpenRead(file), FileName = Path.GetFileName(file) })
                    .ToArray();
                return TplPrimitives.tryFinally(new SendAttachmentsThunk(Context, AppendSignature, Action, Connector, attachments), new AttachmentDisposer(attachments));
            }
        }

        internal sealed partial class SendAttachmentsThunk
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                ValidateAttachmentSize(Attachments, MaxAttachmentSize(Connector));
                Tuple<string, string[]> subject = ExpressionCompiler.EvaluateExpression(Action, Action.Subject, Context.Model);
                string body = BuildMessageBody(Action.Module.Parameters, AppendSignature, Action, Context.CancellationToken);
                EmailMsg email = new EmailMsg(Action.Recipients.GetTextValue(Action), Action.Cc.GetTextValue(Action), Action.Bcc.GetTextValue(Action), subject.Item1, body, Action.IsMessageHtml, Attachments);
                TaskAwaiter<Unit> awaiter = SendAsync(email, Connector, Context.RunSessionConfig.CertificateValidator, Context.CancellationToken).GetAwaiter();
                return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new SendEmailAwaitState(Action, subject.Item2, awaiter));
            }
        }

        internal sealed partial class SendEmailAwaitState
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return BuildActionResult(Action, FieldNames, Awaiter.GetResult());
            }
        }
    }
}
