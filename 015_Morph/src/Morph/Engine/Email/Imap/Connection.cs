/*
 * Opens a MailKit IMAP connection for an email connector and returns the client as a task.
 * ConnectAsync checks for cancellation, creates an ImapClient and runs a ConnectClient step under
 * try/with. If that step throws, the client is disposed and the exception is rethrown with its
 * original stack trace. If it succeeds, the connected client is returned and the caller then owns
 * it and must dispose it. ConnectContinuation and AuthenticateContinuation carry the client and a
 * pending awaiter between steps. EnableUtf8 turns on UTF-8 only when the server offers it, and
 * CertificateValidation forwards certificate checks to NetworkUtil.
 */
using System;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using MailKit.Net.Imap;
using Ply;

namespace Morph.Engine.Email.Imap
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Connection
    {
        /// <summary>
        /// The Unit parameter is not used; this runs synchronously with a default token, so the
        /// caller's cancellation cannot interrupt it.
        /// </summary>
        internal static Ply<Unit> EnableUtf8(ImapClient client, Unit unit)
        {
            ImapCapabilities capabilities = client.Capabilities;
            CancellationToken cancellationToken = default(CancellationToken);
            // UTF-8 is enabled only if the server advertises UTF8=ACCEPT; otherwise nothing is
            // sent, and both branches return the empty result.
            if (capabilities.HasFlag(ImapCapabilities.UTF8Accept))
            {
                client.EnableUTF8(cancellationToken);
                return TplPrimitives.zero;
            }

            return TplPrimitives.zero;
        }

        /// <summary>
        /// Asynchronously creates an IMAP client connected with the settings of the specified connector.
        /// The client is disposed if connecting fails.
        /// </summary>
        /// <exception cref="OperationCanceledException">Thrown if the operation was cancelled.</exception>
        /// <returns>The ImapClient</returns>
        internal static Task<ImapClient> ConnectAsync(CancellationToken cancellationToken, EmailDataConnector connector)
        {
            return TplPrimitives.runAsTask<ImapClient>(FSharpFunc<Unit, Ply<ImapClient>>.FromConverter(unit => {
                // A token that is already cancelled throws before any client exists, so there is
                // nothing to dispose.
                cancellationToken.ThrowIfCancellationRequested();
                ImapClient client = new ImapClient();
                // combine runs the connect step first and reaches the function that returns the
                // client only if that step did not throw.
                return TplPrimitives.combine<ImapClient>(
                    TplPrimitives.tryWith<Unit>(
                        new ConnectClient(cancellationToken, connector, client),
                        FSharpFunc<Exception, Ply<Unit>>.FromConverter(exception => {
                            // Disposing here keeps a failed connection from leaking its socket,
                            // because the caller never receives this client.
                            client.Dispose();
                            // ExceptionDispatchInfo keeps the original stack trace; the return
                            // below cannot be reached and only satisfies the function's type.
                            ExceptionDispatchInfo.Capture(exception).Throw();
                            return TplPrimitives.zero;
                        })),
                    FSharpFunc<Unit, Ply<ImapClient>>.FromConverter(innerUnit => new Ply<ImapClient>(client)));
            }));
        }

        internal sealed partial class ConnectClient : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// The inputs the connect step needs; client is the same instance ConnectAsync disposes
            /// on failure or returns on success.
            /// </summary>
            public CancellationToken cancellationToken;
            public EmailDataConnector connector;
            public ImapClient client;

            internal ConnectClient(CancellationToken cancellationToken, EmailDataConnector connector, ImapClient client)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
            }
        }

        internal static class CertificateValidation
        {
            /// <summary>
            /// Its signature matches RemoteCertificateValidationCallback, and it passes all four
            /// arguments unchanged to NetworkUtil, whose result decides acceptance.
            /// </summary>
            internal static bool ValidateServerCertificate(object sender, X509Certificate x509Certificate, X509Chain x509Chain, SslPolicyErrors sslPolicyErrors)
            {
                return NetworkUtil.ServerCertificateValidationCallback(sender, x509Certificate, x509Chain, sslPolicyErrors);
            }
        }

        internal sealed partial class ConnectContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Besides the connect inputs, this holds the awaiter of the pending untyped task, so
            /// the step can resume once it finishes.
            /// </summary>
            public CancellationToken cancellationToken;
            public EmailDataConnector connector;
            public ImapClient client;
            public TaskAwaiter awt;

            internal ConnectContinuation(CancellationToken cancellationToken, EmailDataConnector connector, ImapClient client, TaskAwaiter awt)
            {
                this.cancellationToken = cancellationToken;
                this.connector = connector;
                this.client = client;
                this.awt = awt;
            }
        }

        internal sealed partial class AuthenticateContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            public ImapClient client;
            /// <summary>
            /// Awaiter for a task yielding Unit, kept with the client so the work can resume when
            /// that task completes.
            /// </summary>
            public TaskAwaiter<Unit> awt;

            internal AuthenticateContinuation(ImapClient client, TaskAwaiter<Unit> awt)
            {
                this.client = client;
                this.awt = awt;
            }
        }
    }
}
