/*
 * Builds one email from an EmailMsg and sends it over SMTP using an EmailDataConnector's server
 * settings. EmailAddress turns each address string into a MailAddress and replaces any parse
 * failure with the caller's message. Send fills in the message, configures the client and sends,
 * then disposes the attachment stream and client whether or not sending succeeded.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Settings.EngineSettings;
using Morph.CSContracts.Settings.ObjectsSettings.Types;

namespace Morph.Engine
{
    internal static class SmtpEmail
    {
        internal static MailAddress EmailAddress(string email, string errorMsg)
        {
            if (email == null) { throw new ArgumentNullException("email is null"); }
            MailAddress adr;
            try { adr = new MailAddress(email); }
            catch (Exception firstEx) { throw new Exception(errorMsg); }
            return adr;
        }
        internal static void Send(EmailMsg msg, EmailDataConnector data)
        {
            var mailMsg = new MailMessage();
            var attachment = msg.attachment;
            // Starts null so the finally block can tell whether the client was ever created.
            SmtpClient client = null;
            try
            {
            mailMsg.Subject = msg.subject;
            mailMsg.Body = msg.body;
            mailMsg.IsBodyHtml = msg.isBodyHtml;
            // The error text names which connection setting was used for From.
            mailMsg.From = data.IsAccountSender ? EmailAddress(data.LoginEmail, "Connection 'Login Email' is not a valid email address.") : EmailAddress(data.SenderEmail, "Connection 'Sender Email' is not a valid email address.");
            string[] emails = msg.toEmails.Split(',');
            // Select is lazy, so addresses are parsed only as Iterate walks them, and an invalid
            // one throws after earlier ones were added.
            var mailToAddresses = emails.Select(email => EmailAddress(email, "Email message's TO '" + email + "' value is not a valid email address."));
            mailToAddresses.Iterate(a => mailMsg.To.Add(a));

            // An F# option's None is null at runtime, so this check guards Value.
            if (attachment != null)
            {
                var postedAttachment = attachment.Value;
                mailMsg.Attachments.Add(new Attachment(postedAttachment.stream, postedAttachment.name));
            }

            client = new SmtpClient(data.SmtpServerAddress, data.SmtpPort);
            // SSL and TLS both only turn on EnableSsl; any other unrecognized value throws
            // before sending.
            client.EnableSsl = data.SmtpEncryption == EmailEncryption.None ? false : data.SmtpEncryption == EmailEncryption.SSL || data.SmtpEncryption == EmailEncryption.TLS ? true : Helper.ImpossibleLambdaExFunc<bool>("SmtpEncryption value '" + data.SmtpEncryption + "' not recognized.");
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.UseDefaultCredentials = false;
            // Domain is passed only when it is not blank.
            client.Credentials = string.IsNullOrWhiteSpace(data.Domain) ? new NetworkCredential(data.LoginEmail, data.Password) : new NetworkCredential(data.LoginEmail, data.Password, data.Domain);
            client.Send(mailMsg);
            }
            finally
            {
                // Runs even when validation or sending throws, so the stream is always released.
                if (attachment != null)
                {
                    var postedAttachment = attachment.Value;
                    postedAttachment.stream.Dispose();
                }
                if (client != null) client.Dispose();
            }
        }
    }
}
