// The Invoke bodies of the IMAP connect closures of ImapConnector declared in Program.cs: connect with
// the caller's certificate check, sign in, then turn on UTF-8 where the server accepts it.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;

internal static partial class ImapConnector
{
    /// <summary>Signs in with the connector's network credential (connectors other than the e-mail connector).</summary>
    private static async Task<Unit> AuthenticateWithCredential(ImapClient client, IImapDataConnector connector, CancellationToken token)
    {
        await client.AuthenticateAsync(connector.GetNetworkCredential(), token);
        return null;
    }

    internal sealed partial class ImapConnectStart
    {
        /// <summary>Connects without a protocol log.</summary>
        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            TaskAwaiter<ImapClient> awaiter = ConnectImapAsync(Token, new NullProtocolLogger(), Validator, Connector).GetAwaiter();
            return Ply.TplPrimitives.Binder<ImapClient>.Await<TaskAwaiter<ImapClient>, ImapClient>(ref awaiter, new ImapConnectAwaiterState(awaiter));
        }
    }

    internal sealed partial class ImapConnectAwaiterState
    {
        public override Ply.Ply<ImapClient> Invoke(Unit unit)
        {
            return new Ply.Ply<ImapClient>(Awaiter.GetResult());
        }
    }

    internal sealed partial class ImapAuthenticateFlow
    {
        /// <summary>
        /// Connects to the connector's IMAP server and port. None connects in plain text, SSL
        /// encrypts from the start, TLS upgrades the plain connection. The validator checks the
        /// server certificate.
        /// </summary>
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            SecureSocketOptions options;
            switch (Connector.ImapEncryption)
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
                    throw new Exception("Unexpected value of EmailEncryption: " + Connector.ImapEncryption.ToString());
            }
            Client.ServerCertificateValidationCallback = new CertificateValidationHandler(Validator).ValidateCertificate;
            TaskAwaiter awaiter = Client.ConnectAsync(Connector.ImapServerAddress, Connector.ImapPort, options, Token).GetAwaiter();
            return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new ImapDisconnectState(Token, Connector, Client, awaiter));
        }
    }

    internal sealed partial class ImapDisconnectState
    {
        /// <summary>Once connected, signs in (with the e-mail connector's credentials or OAuth2 session).</summary>
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            Task<Unit> signIn = Connector is EmailDataConnector emailConnector
                ? Authenticator.authenticate(Token, emailConnector, Client)
                : AuthenticateWithCredential(Client, Connector, Token);
            TaskAwaiter<Unit> awaiter = signIn.GetAwaiter();
            return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new ImapEnableUtf8State(Client, awaiter));
        }
    }

    internal sealed partial class ImapEnableUtf8State
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return EnableUtf8IfSupported(Client, null);
        }
    }
}
