// The Invoke bodies of the IMAP connect closures declared in Connection.cs.
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using MailKit.Security;
using Ply;

namespace Morph.Engine.Email.Imap
{
    internal static partial class Connection
    {
        internal sealed partial class ConnectClient
        {
            /// <summary>
            /// Connects to the connector's IMAP server and port. None connects in plain text, SSL
            /// encrypts from the start, TLS upgrades the plain connection. The server certificate is
            /// checked by the shared callback.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                SecureSocketOptions options;
                switch (connector.ImapEncryption)
                {
                    case EmailEncryption.None:
                        options = SecureSocketOptions.None;
                        break;
                    case EmailEncryption.SSL:
                        options = SecureSocketOptions.SslOnConnect;
                        break;
                    case EmailEncryption.TLS:
                        options = SecureSocketOptions.StartTls;
                        break;
                    default:
                        throw new Exception("Unexpected value of EmailEncryption: " + connector.ImapEncryption.ToString());
                }
                client.ServerCertificateValidationCallback = CertificateValidation.ValidateServerCertificate;
                TaskAwaiter awaiter = client.ConnectAsync(connector.ImapServerAddress, connector.ImapPort, options, cancellationToken).GetAwaiter();
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new ConnectContinuation(cancellationToken, connector, client, awaiter));
            }
        }

        internal sealed partial class ConnectContinuation
        {
            /// <summary>
            /// Once connected, signs in with the connector's credentials or OAuth2 session.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                awt.GetResult();
                TaskAwaiter<Unit> awaiter = Authenticator.authenticate(cancellationToken, connector, client).GetAwaiter();
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new AuthenticateContinuation(client, awaiter));
            }
        }

        internal sealed partial class AuthenticateContinuation
        {
            /// <summary>
            /// Once signed in, turns on UTF-8 where the server accepts it.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                awt.GetResult();
                return EnableUtf8(client, null);
            }
        }
    }
}
