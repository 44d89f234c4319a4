/*
 * Sends an EmailMsg through Exchange Web Services. send configures an ExchangeService from the
 * connector's service type, credentials and optional impersonation. It then builds an HTML message
 * with a length-capped subject, an escaped body, recipients from a semicolon-separated list and
 * the optional attachment. The attachment stream is disposed after sending, even when sending
 * throws.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Serialization;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using System.Net;

namespace Morph.Engine
{
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static class ExchangeEmail
    {
        internal static void send(EmailMsg email, ExchangeDataConnector typedConnector)
        {
            ExchangeService exchService;
            // Office 365 uses web credentials and the shared default service URL, and on-premise
            // uses network credentials; any other value throws before a message is built.
            switch (typedConnector.ServiceType)
            {
                case Morph.CSContracts.DataConnectors.ExchangeDataConnector.ServiceTypes.Office365:
                    exchService = new ExchangeService(ExchangeVersion.Exchange2010_SP2, TimeZoneInfo.Local);
                    exchService.Credentials = new WebCredentials(typedConnector.Username, typedConnector.Password);
                    exchService.Url = new Uri(Morph.CSContracts.Constants.Exchange.DefaultServiceUrl);
                    break;
                case Morph.CSContracts.DataConnectors.ExchangeDataConnector.ServiceTypes.Onpremise:
                    exchService = new ExchangeService(ExchangeVersion.Exchange2010, TimeZoneInfo.Local);
                    exchService.Credentials = new NetworkCredential(typedConnector.Username, typedConnector.Password);
                    exchService.Url = new Uri("http://localhost/EWS/Exchange.asmx");
                    break;
                default:
                    throw new Exception(string.Format("Exchange service type '{0}' is not implemented.", typedConnector.ServiceType));
            }

            // Without an impersonated user, the mail is sent as the authenticating account.
            if (typedConnector.ImpersonatedUser != null)
            {
                exchService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, typedConnector.ImpersonatedUser);
            }
            exchService.TraceEnabled = true;


            var msg = new EmailMessage(exchService);
            var subject = email.Subject;
            LogHelper.context(subject);
            // An over-long subject is cut so that the result, tail included, is exactly the
            // maximum: with maximum M and tail length T, the first M − T characters are kept and
            // the tail is appended. Existing tail occurrences are removed first so the tail is not
            // doubled.
            if (subject.Length > Morph.CSContracts.Constants.Exchange.MaxEmailSubjectLen)
            {
                var v = subject.Replace(Morph.CSContracts.Constants.EllipsoidTail, "");
                v = v.Substring(0, Morph.CSContracts.Constants.Exchange.MaxEmailSubjectLen -
                                   Morph.CSContracts.Constants.EllipsoidTail.Length);
                subject = v + Morph.CSContracts.Constants.EllipsoidTail;
            }
            msg.Subject = subject;
            // The body is always sent as HTML; the angle-quote markers become entities and line
            // delimiters become line breaks.
            msg.Body = new MessageBody(email.GetHtmlText().Replace(Constants.Email.AngleQuoteRt, "&gt;")
                                                          .Replace(Constants.Email.AngleQuoteLt, "&lt;")
                                                          .Replace(Constants.Email.LineDelim, "<br />"))
            {
                BodyType = BodyType.HTML
            };

            // The list is split on semicolons and each address is trimmed; a blank list adds no
            // recipients.
            var recipients = email.Recipients.Trim();
            if (recipients.IsNotBlank())
            {
                foreach (var address in recipients.Split(';').Select(a => new EmailAddress(a.Trim())))
                {
                    msg.ToRecipients.Add(address);
                }
            }

            var attachment = email.Attachment;
            // A null option is F#'s None, meaning there is no attachment.
            if (attachment != null)
            {
                msg.Attachments.AddFileAttachment(attachment.Value.Name, attachment.Value.Content);
            }

            try
            {
                msg.Send();
            }
            finally
            {
                // The stream is owned here: it is disposed whether Send succeeds or throws, so
                // callers cannot reuse it afterwards.
                if (attachment != null && attachment.Value.Content != null)
                {
                    attachment.Value.Content.Dispose();
                }
            }
        }


    }

}
