/*
 * Builds a MIME message from an EmailMsg and sends it over SMTP. The three-argument Send opens a
 * client through Connection.Open and passes it to the four-argument Send, which disposes it after
 * SendMessage. SendMessage builds the message and sends it. Whether that succeeds or fails, it
 * then disposes every attachment stream and disconnects. Attachment streams are read during the
 * send, so they must stay open until it ends, and they are unusable afterwards.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MimeKit;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine.Email.Smtp
{
    internal static class Sender
    {
        internal static MimeMessage CreateMessage(EmailMsg email, EmailDataConnector connector)
        {
            var message = new MimeMessage();

            message.Subject = email.subject;

            var messageFrom = message.From;
            MailboxAddress sender;
            // The From address is the login account. When IsAccountSender is false, it is the
            // separate SenderEmail instead.
            if (connector.IsAccountSender)
                sender = Addresses.Parse(connector.LoginEmail, "Account sender");
            else
                sender = Addresses.Parse(connector.SenderEmail, "Override sender");
            messageFrom.Add(sender);

            var toAddresses = Addresses.Parse(email.toList);
            message.To.AddRange(toAddresses);

            var ccAddresses = Addresses.Parse(email.ccList);
            message.Cc.AddRange(ccAddresses);

            var bccAddresses = Addresses.Parse(email.bccList);
            message.Bcc.AddRange(bccAddresses);

            TextPart body;
            // The subtype gives a text/html or a text/plain part.
            if (email.isBodyHtml)
                body = new TextPart("html", email.body);
            else
                body = new TextPart("plain", email.body);

            // With no attachments, the text part is the whole body. Otherwise the text part
            // becomes the first child of a multipart/mixed, followed by one part per attachment in
            // order. For example, two attachments give a mixed body with three parts.
            switch (email.attachments.Length)
            {
                case 0:
                    message.Body = body;
                    break;
                default:
                    var multipart = new Multipart("mixed", body);
                    // Select is lazy, so the parts are created only as the foreach below
                    // enumerates them.
                    var attachmentParts = email.attachments
                        .Select(attachment =>
                        {
                            var msgPart = new MimePart();
                            // ContentEncoding.Default takes the stream as is. The Base64 transfer
                            // encoding set below is applied when the message is written out.
                            msgPart.Content = new MimeContent(attachment.stream, ContentEncoding.Default);
                            msgPart.ContentDisposition = new ContentDisposition("attachment");
                            msgPart.ContentTransferEncoding = ContentEncoding.Base64;
                            msgPart.FileName = attachment.name;
                            return msgPart;
                        });
                    foreach (var attachmentPart in attachmentParts)
                        multipart.Add(attachmentPart);

                    message.Body = multipart;
                    break;
            }

            return message;
        }

        internal static async Task Send(CancellationToken cancellationToken, EmailDataConnector connector, EmailMsg email, SmtpClient client)
        {
            // The using disposes the client after SendMessage has disconnected it, even when
            // sending throws.
            using (client)
            {
                await SendMessage(cancellationToken, connector, email, client);
            }
        }

        internal static async Task SendMessage(CancellationToken cancellationToken, EmailDataConnector connector, EmailMsg email, SmtpClient client)
        {
            try
            {
                // The message is built inside the try, so the streams are still disposed if
                // building it fails.
                await client.SendAsync(CreateMessage(email, connector), cancellationToken);
            }
            finally
            {
                // Close all streams first before disconnecting
                foreach (var attachment in email.attachments)
                    attachment.stream.Dispose();

                // Disconnect(true) runs after the streams are closed, on success and on failure
                // alike.
                client.Disconnect(true, cancellationToken);
            }
        }

        internal static async Task Send(CancellationToken cancellationToken, EmailDataConnector connector, EmailMsg email)
        {
            // Open returns a connected, authenticated client, and the next call takes ownership of
            // it.
            var client = await Connection.Open(cancellationToken, connector);
            await Send(cancellationToken, connector, email, client);
        }
    }
}
