/*
 * Sends one email through a Gmail driver and makes sure the driver and the attachment streams are
 * disposed afterwards. SendAsync first checks for cancellation, then builds a GmailDriver from the
 * connector and runs Send inside a try/finally whose finalizer is a DisposeDriver holding that
 * driver. Send pairs each attachment's name with its stream and passes them, with the email,
 * driver and token, to a SendMessage function object. Send's own finally disposes every stream in
 * email.ctb, so the streams are released before the driver's finalizer runs, whether sending
 * succeeds or throws.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail;

namespace Morph.Engine.Email.Gmail
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Sender
    {
        internal static Ply<Unit> Send(CancellationToken cancellationToken, EmailMsg email, GmailDriver driver)
        {
            Tuple<string, Stream>[] attachments;
            EmailAttachment[] matchValue = email.ctb;
            // Each tuple holds a reference to the same Stream object as the attachment, not a
            // copy, so disposing the attachment streams later also closes what SendMessage read;
            // an empty ctb gives an empty array.
            attachments = SeqModule.ToArray<Tuple<string, Stream>>(SeqModule.Map<EmailAttachment, Tuple<string, Stream>>(FSharpFunc<EmailAttachment, Tuple<string, Stream>>.FromConverter(attachment => new Tuple<string, Stream>(attachment.name, attachment.stream)), matchValue));
            // The finalizer runs whether the send completes, throws or is cancelled, so the caller
            // never has to close attachment streams itself.
            return TplPrimitives.tryFinally<Unit>(new SendMessage(cancellationToken, email, driver, attachments), FSharpFunc<Unit, Unit>.FromConverter(unit => {
                EmailAttachment[] attachmentItems = email.ctb;
                SeqModule.Iterate<EmailAttachment>(FSharpFunc<EmailAttachment, Unit>.FromConverter(attachment => {
                    attachment.stream.Dispose();
                    return null;
                }), attachmentItems);
                return null;
            }));
        }

        /// <summary>
        /// Asynchronously sends an email with optional attachments through the Gmail API.
        /// </summary>
        /// <exception cref="OperationCanceledException">Thrown if the operation was cancelled and the email not sent.</exception>
        internal static Task<Unit> SendAsync(CancellationToken cancellationToken, GmailDataConnector connector, EmailMsg email)
        {
            return TplPrimitives.runAsTask<Unit>(FSharpFunc<Unit, Ply<Unit>>.FromConverter(unit => {
                // Checking here means a token that is already cancelled throws before any driver
                // is created, so nothing needs disposing.
                cancellationToken.ThrowIfCancellationRequested();
                GmailDriver disposable = new GmailDriver(connector);
                // Send's finally for the streams is nested inside this one, so the streams are
                // disposed first and the driver last.
                return TplPrimitives.tryFinally<Unit>(FSharpFunc<Unit, Ply<Unit>>.FromConverter(innerUnit => Send(cancellationToken, email, disposable)), new DisposeDriver(disposable));
            }));
        }

        internal sealed partial class DisposeDriver : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// The driver this finalizer is bound to, captured when SendAsync builds it.
            /// </summary>
            public GmailDriver disposable;

            internal DisposeDriver(GmailDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        internal sealed partial class SendMessage : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// These fields carry everything the send step needs, captured when Send builds it.
            /// </summary>
            public CancellationToken cancellationToken;
            public EmailMsg email;
            public GmailDriver driver;
            public Tuple<string, Stream>[] attachments;

            internal SendMessage(CancellationToken cancellationToken, EmailMsg email, GmailDriver driver, Tuple<string, Stream>[] attachments)
            {
                this.cancellationToken = cancellationToken;
                this.email = email;
                this.driver = driver;
                this.attachments = attachments;
            }
        }

        internal sealed partial class SendMessageContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Awaiter of an untyped task, kept so that work can resume once that task completes.
            /// </summary>
            public TaskAwaiter awt;

            internal SendMessageContinuation(TaskAwaiter awt)
            {
                this.awt = awt;
            }
        }
    }
}
