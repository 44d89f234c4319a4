/*
 * Opens an authenticated SMTP connection with MailKit, using the connector's server, port,
 * encryption setting and credentials. It returns the connected client, and the caller then owns it
 * and must dispose it. If connecting or authenticating fails, the client is disposed and the
 * original exception is rethrown.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.Engine.Email.Smtp
{
    internal static class Connection
    {
        internal static async Task<SmtpClient> Open(CancellationToken cancellationToken, EmailDataConnector connector)
        {
            // Cancellation is checked before any client is created, so nothing needs cleanup on
            // this path.
            cancellationToken.ThrowIfCancellationRequested();

            SecureSocketOptions secureSocketOptions;
            // Both SSL and TLS (STARTTLS) map to StartTls, so the server must offer the STARTTLS
            // upgrade; any other setting throws before connecting.
            switch (connector.SmtpEncryption)
            {
                case EmailEncryption.None:
                    secureSocketOptions = SecureSocketOptions.None;
                    break;
                case EmailEncryption.SSL:
                case EmailEncryption.TLS:
                    secureSocketOptions = SecureSocketOptions.StartTls;
                    break;
                default:
                    throw new Exception("Unsupported");
            }

            var client = new SmtpClient();
            try
            {
                await client.ConnectAsync(
                    connector.SmtpServerAddress,
                    connector.SmtpPort,
                    secureSocketOptions,
                    cancellationToken);

                // This callback is set on the process-wide ServicePointManager. It replaces any
                // callback set elsewhere in the process, not only for this client.
                ServicePointManager.ServerCertificateValidationCallback =
                    (sender, x509, x509Chain, sslPolicyErrors) =>
                        NetworkUtil.ServerCertificateValidationCallback(sender, x509, x509Chain, sslPolicyErrors);

                // This is the synchronous Authenticate call. It still observes the cancellation
                // token.
                client.Authenticate(connector.LoginEmail, connector.Password, cancellationToken);
            }
            catch (Exception ex)
            {
                client.Dispose();
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace after
                // the client has been disposed.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            return client;
        }
    }
}
