/*
 * Implements the send-email action. SendEmailActionAsync starts a Ply computation whose first
 * step, RequireConnectorThunk, resolves one of four connector kinds and rejects HTML messages when
 * its flag is set. It then hands off to a continuation that carries the context, the flag, the
 * action and the connector. BuildMessageBody assembles the text and substitutes parameters,
 * ValidateAttachmentSize enforces the connector's size limit, and SendAsync routes the finished
 * message to the sender for the connector's case. Function objects hold the state each step needs,
 * AttachmentDisposer releases attachment content, and BuildActionResult produces the result.
 */
using Ply;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine.Email
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Send
    {
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        internal static string BuildMessageBody(ParameterCollection pars, bool isTestMode, SendEmailAction action, CancellationToken cancellationToken)
        {
            // Fails fast if the operation was already cancelled, before any text is built; the
            // token is also passed on to the table writer for long datasets.
            cancellationToken.ThrowIfCancellationRequested();
            StringBuilder stringBuilder = new StringBuilder();
            // The cast requires FirstInput to be a MetaDataset and throws InvalidCastException
            // otherwise, even when no table is requested.
            Dataset dataset = ((MetaDataset)action.FirstInput).Dataset;
            stringBuilder.Append(action.Message);
            // The table and footer are only added for HTML messages; a plain-text message keeps
            // just its message text plus any test-mode suffix.
            if (action.IsMessageHtml)
            {
                if (action.InsertInputDatasetAsHtmlTable)
                {
                    HtmlTableWriter.AppendTableHtml(dataset, stringBuilder, cancellationToken);
                }
                if (action.UseFooter)
                {
                    // AppendLine adds a line break after the footer, so any test-mode text starts
                    // on a new line.
                    stringBuilder.AppendLine(action.Footer);
                }
            }
            // The test-mode text is appended last, after the table and footer, whatever the
            // message format.
            if (isTestMode)
            {
                stringBuilder.Append(StringLookup.LookupString(-1667699242));
            }
            // Parameter substitution runs over the whole assembled body, so placeholders inside
            // the message, footer or table cells are all replaced.
            return pars.InsertInText(stringBuilder.ToString(), true, null);
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static Task<Unit> SendAsync(EmailMsg email, FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, ISslCertificateValidator sslCertificateValidator, CancellationToken cancellationToken)
        {
            // Each branch tests one case of the four-way choice, and the matching item is
            // unwrapped before dispatch; anything that is not choice 1, 2 or 3 is treated as the
            // Exchange case.
            if (connector.IsChoice1Of4)
            {
                FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of4 amazonSesChoice = (FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of4)connector;
                AmazonSesDataConnector amazonSesConnector = amazonSesChoice.Item;
                return EmailSender.SendEmailAsync(cancellationToken, sslCertificateValidator, amazonSesConnector, email);
            }
            if (connector.IsChoice2Of4)
            {
                FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of4 gmailChoice = (FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of4)connector;
                GmailDataConnector gmailConnector = gmailChoice.Item;
                // Gmail connectors set to OAuth2 use the dedicated Gmail sender, which takes no
                // certificate validator; any other authentication type goes through the generic
                // sender, like the other non-Exchange connectors.
                if (gmailConnector.AuthenticationType == GmailAuthenticationType.OAuth2)
                {
                    return GmailEmailSender.SendEmailAsync(cancellationToken, gmailConnector, email);
                }
                return EmailSender.SendEmailAsync(cancellationToken, sslCertificateValidator, gmailConnector, email);
            }
            if (connector.IsChoice3Of4)
            {
                FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of4 emailChoice = (FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of4)connector;
                EmailDataConnector emailConnector = emailChoice.Item;
                return EmailSender.SendEmailAsync(cancellationToken, sslCertificateValidator, emailConnector, email);
            }
            FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice4Of4 exchangeChoice = (FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice4Of4)connector;
            ExchangeDataConnector exchangeConnector = exchangeChoice.Item;
            // The Exchange send is a blocking call, so the send is already finished when the
            // completed task is returned.
            EmailRecipientConverter.SendExchangeEmail(cancellationToken, exchangeConnector, email);
            // F# unit is represented as null, so this is an already completed Task<Unit>.
            return Task.FromResult<Unit>(null);
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static void ValidateAttachmentSize(EmailAttachment[] files, int attachmentSizeLimitMegabytes)
        {
            // The multiplication is done in long, so a large megabyte count cannot overflow int;
            // for example, a limit of 10 gives 10485760 bytes.
            long limitBytes = 1048576L * attachmentSizeLimitMegabytes;
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }
            long totalSize = 0L;
            foreach (EmailAttachment attachment in files)
            {
                // Checked arithmetic throws OverflowException rather than wrapping if the summed
                // lengths exceed long range.
                totalSize = checked(totalSize + attachment.Content.Length);
            }
            // A limit of zero or less turns the check off; otherwise, with a limit of 10 MB,
            // attachments totalling 11000000 bytes exceed 10485760 and fail.
            if (attachmentSizeLimitMegabytes > 0 && totalSize > limitBytes)
            {
                // Formats the limit into the message and raises an exception, as failwithf does,
                // so the send is aborted.
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>("Email message attachment size exceeds limit of %d megabytes configured in Connector.")).Invoke(attachmentSizeLimitMegabytes);
            }
        }

        internal static Ply<ActionResult> BuildActionResult(SendEmailAction act, string[] emailMessageAttachmentPaths, Unit _unit)
        {
            // Returns an already completed Ply that passes the input dataset's fields through
            // unchanged, lists the attachment paths, and carries an empty warning array.
            return new Ply<ActionResult>(new ActionResult(act.FirstInput.Dataset.Fields, emailMessageAttachmentPaths, Array.Empty<Warning>(), null));
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static Task<ActionResult> SendEmailActionAsync(EvaluationContext evaluationContext, bool isTestMode, SendEmailAction act)
        {
            // Runs the Ply chain as a Task; RequireConnectorThunk is the first step, and its
            // isTestMode flag becomes CheckLicense there.
            return TplPrimitives.runAsTask<ActionResult>(new RequireConnectorThunk(evaluationContext, isTestMode, act));
        }

        [Serializable]
        internal sealed partial class SendEmailContinuation : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Captured state for the step that runs after the connector has been resolved; these
            /// fields are set once in the constructor.
            /// </summary>
            public EvaluationContext Context;
            public bool AppendSignature;
            public SendEmailAction Action;
            /// <summary>
            /// One of the four connector kinds, as resolved by RequireConnectorThunk.
            /// </summary>
            public FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> Connector;

            [DebuggerNonUserCode]
            internal SendEmailContinuation(EvaluationContext context, bool appendSignature, SendEmailAction action, FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector)
            {
                Context = context;
                AppendSignature = appendSignature;
                Action = action;
                Connector = connector;
            }
        }

        [Serializable]
        internal sealed class AttachmentDisposer : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// The attachments whose content is released when this function is invoked.
            /// </summary>
            public EmailAttachment[] Attachments;

            [DebuggerNonUserCode]
            internal AttachmentDisposer(EmailAttachment[] attachments)
            {
                Attachments = attachments;
            }

            public override Unit Invoke(Unit unit)
            {
                // Disposes the Content of every attachment in order, using the shared stateless
                // AttachmentDisposeAction.
                SeqModule.Iterate<EmailAttachment>(AttachmentDisposeAction.Instance, Attachments);
                return null;
            }
        }

        [Serializable]
        internal sealed partial class SendEmailAwaitState : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Captured state for resuming after the send task: the action, the output field names,
            /// and the awaiter of the Task&lt;Unit&gt; returned by the send.
            /// </summary>
            public SendEmailAction Action;
            public string[] FieldNames;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Unit> Awaiter;

            [DebuggerNonUserCode]
            internal SendEmailAwaitState(SendEmailAction action, string[] fieldNames, TaskAwaiter<Unit> awaiter)
            {
                Action = action;
                FieldNames = fieldNames;
                Awaiter = awaiter;
            }
        }

        [Serializable]
        internal sealed class AttachmentDisposeAction : FSharpFunc<EmailAttachment, Unit>
        {
            [DebuggerNonUserCode]
            internal AttachmentDisposeAction()
            {
            }

            /// <summary>
            /// A single shared instance is enough because the function holds no state.
            /// </summary>
            internal static readonly AttachmentDisposeAction Instance = new AttachmentDisposeAction();

            public override Unit Invoke(EmailAttachment attachment)
            {
                // The Content is disposed; reading it after this call is not expected.
                attachment.Content.Dispose();
                return null;
            }
        }

        [Serializable]
        internal sealed class RequireConnectorThunk : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext Context;
            /// <summary>
            /// Carries the isTestMode value from SendEmailActionAsync and is passed on as
            /// AppendSignature to the continuation.
            /// </summary>
            public bool CheckLicense;
            public SendEmailAction Action;

            [DebuggerNonUserCode]
            internal RequireConnectorThunk(EvaluationContext context, bool checkLicense, SendEmailAction action)
            {
                Context = context;
                CheckLicense = checkLicense;
                Action = action;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                // The connector is resolved before the flag check, so a missing or unsuitable
                // connector is reported ahead of the license error.
                FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector = Context.RequireConnector<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector>(Action);
                // When the flag is set, HTML messages are refused with a LicenseException;
                // plain-text messages continue.
                if (CheckLicense && Action.IsMessageHtml)
                {
                    throw new LicenseException(StringLookup.LookupString(-1667699608));
                }
                // Sequences an empty first step with the continuation, so the continuation runs
                // next within the same Ply computation.
                return TplPrimitives.combine<ActionResult>(TplPrimitives.zero, new SendEmailContinuation(Context, CheckLicense, Action, connector));
            }
        }

        [Serializable]
        internal sealed partial class SendAttachmentsThunk : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// The state for the step that sends with attachments: everything SendEmailContinuation
            /// holds, plus the loaded attachments.
            /// </summary>
            public EvaluationContext Context;
            public bool AppendSignature;
            public SendEmailAction Action;
            public FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> Connector;
            public EmailAttachment[] Attachments;

            [DebuggerNonUserCode]
            internal SendAttachmentsThunk(EvaluationContext context, bool appendSignature, SendEmailAction action, FSharpChoice<AmazonSesDataConnector, GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, EmailAttachment[] attachments)
            {
                Context = context;
                AppendSignature = appendSignature;
                Action = action;
                Connector = connector;
                Attachments = attachments;
            }
        }

        [Serializable]
        internal sealed class TypifiedPathResolver : FSharpFunc<TypifiedPath, string>
        {
            public EvaluationContext Context;
            public SendEmailAction Action;

            [DebuggerNonUserCode]
            internal TypifiedPathResolver(EvaluationContext context, SendEmailAction action)
            {
                Context = context;
                Action = action;
            }

            public override string Invoke(TypifiedPath path)
            {
                // Resolves the typified path against the project, the action module's parameters
                // and the first input.
                return MorphUtil.GetTypifiedPathValue(path, Context.Project, Action.Module.Parameters, true, Action.FirstInput);
            }
        }
    }
}
