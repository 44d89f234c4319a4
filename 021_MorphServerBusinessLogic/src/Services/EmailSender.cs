using System;
using System.Linq;
using System.Net;
using System.Threading.Channels;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.FSharp.Core;
using MimeKit;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Mail;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The server's own e-mail (notifications, the mail settings' test message): sent to the default recipients of
    /// the mail settings, the subject after their prefix, through the mail server the settings name. Queued e-mail
    /// goes out one at a time in the background, through the settings active when it is sent; with no mail server
    /// set it is dropped. An SMTP server is reached with MailKit; sending through Exchange or an imported connector
    /// is refused (no file says how: ICanSendEmail names only the attachment size of a connector).
    /// </summary>
    public class EmailSender : IEmailSender
    {
        private readonly IEmailSendingSettingsResolver _settingsResolver;
        private readonly IServerLogger _logger;
        private readonly Channel<Email> _queue = Channel.CreateUnbounded<Email>();

        public EmailSender(IEmailSendingSettingsResolver settingsResolver, IServerLogger logger)
        {
            _settingsResolver = settingsResolver;
            _logger = logger;
            Task.Run(SendQueuedAsync);
        }

        public void EnqueueEmail(Email email) => _queue.Writer.TryWrite(email);

        private async Task SendQueuedAsync()
        {
            await foreach (var email in _queue.Reader.ReadAllAsync())
            {
                try
                {
                    if (!_settingsResolver.IsMailConfigured)
                        continue;
                    var settings = _settingsResolver.EmailSendingSettings;
                    await SendDirect(email, settings.ActiveProviderConfig, FSharpOption<EmailSendingCommon>.Some(settings.Common));
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Sending the e-mail '{email.Subject}' failed: {ex.Message}");
                }
            }
        }

        public async Task SendDirect(Email email, EmailProviderConfigBase providerConfig, FSharpOption<EmailSendingCommon> common)
        {
            if (email == null) throw new ArgumentNullException(nameof(email));
            var recipients = OptionModule.IsSome(common) ? common.Value.DefaultRecipients ?? Array.Empty<string>() : Array.Empty<string>();
            if (recipients.Length == 0)
                throw new InvalidOperationException("No default recipients are set in the mail settings.");
            var subject = OptionModule.IsSome(common) && !string.IsNullOrWhiteSpace(common.Value.SubjectPrefix)
                ? common.Value.SubjectPrefix + " " + email.Subject
                : email.Subject;

            switch (providerConfig)
            {
                case SmtpEmailProviderConfig smtp:
                    await SendSmtpAsync(smtp, recipients, subject, email.Html).ConfigureAwait(false);
                    break;
                case NoneProviderConfig:
                    throw new InvalidOperationException("No mail server is set in the mail settings.");
                default:
                    throw new NotSupportedException($"Sending e-mail through {providerConfig?.ProviderName} is not supported on this server.");
            }
        }

        private static async Task SendSmtpAsync(SmtpEmailProviderConfig smtp, string[] recipients, string subject, string html)
        {
            var credentials = smtp.Credentials;
            var from = smtp.SendersEmail is SendersEmail.Other other ? other.email : credentials.Account;
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            foreach (var recipient in recipients)
                message.To.Add(MailboxAddress.Parse(recipient));
            message.Subject = subject;
            message.Body = new TextPart("html") { Text = html ?? string.Empty };

            var endpoint = smtp.SMTP;
            // Secure: TLS from the start on the SMTPS port, else through STARTTLS.
            var options = endpoint.Encryption.IsSecure
                ? (endpoint.Port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls)
                : SecureSocketOptions.None;
            using var client = new SmtpClient();
            await client.ConnectAsync(endpoint.ServerAddress, endpoint.Port, options).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(credentials.Password) && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                await client.AuthenticateAsync(new NetworkCredential(credentials.Account, credentials.Password, credentials.Domain)).ConfigureAwait(false);
            await client.SendAsync(message).ConfigureAwait(false);
            await client.DisconnectAsync(true).ConfigureAwait(false);
        }
    }
}
