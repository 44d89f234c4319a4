/*
 * Sends a simple email as a transformation step. Run builds an EmailMsg from the transformation's
 * recipients, subject expression, message text and optional file attachment, resolves the
 * configured data connector, and hands both to Send. Send picks the SMTP or Exchange sender by the
 * connector's runtime type and rejects any other connector.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Serialization;
using Morph.CSContracts.Util;
using Morph.CSContracts.Logging;


namespace Morph.Engine
{
    /// <summary>
    /// Functions for sending simple emails
    /// </summary>
    public static class Email
    {
        /// <summary>
        /// Send an email
        /// </summary>
        /// <param name="connector">Email configuration</param>
        public static void Send(EmailMsg email, DataConnectorBase connector)
        {
            // An SMTP match returns at once, so the Exchange check and the final throw are
            // skipped.
            EmailDataConnector emailConnector = connector as EmailDataConnector;
            if (emailConnector != null)
            {
                var typedConnector = emailConnector;
                SmtpEmail.send(email, typedConnector);
                return;
            }

            ExchangeDataConnector exchConnector = connector as ExchangeDataConnector;
            if (exchConnector != null)
            {
                var typedConnector = exchConnector;
                ExchangeEmail.send(email, typedConnector);
                return;
            }

            // Reached for any connector that is neither SMTP nor Exchange, including null, since
            // both as-casts then yield null.
            throw new Exception("Cannot send email via a database table or view.");
        }

        public static Field[] Run(EvaluationContext context, bool isFree, SendEmailTransformation tran)
        {
            // Free mode allows plain-text mail only; this check runs before any file or connector
            // work.
            if (isFree && tran.IsMessageHtml)
            {
                var ex = new Morph.CSContracts.LicenseException("Sending HTML emails requires TelvoTra paid license.");
                throw ex;
            }

            // A null FSharpOption is F#'s None, so with AttachFile off the message carries no
            // attachment.
            FSharpOption<EmailAttachment> attachment = null;
            if (tran.AttachFile)
            {
                var path = MorphUtil.GetTypifiedPathValue(tran.AttachmentFileName, context.ats, true);
                // The path is resolved through the context and checked before the message is
                // built, so a bad path fails before anything is sent.
                FileSystemUtil.CheckFile(path, true);
                attachment = FSharpOption<EmailAttachment>.Some(new EmailAttachment(path));
            }

            var parameters = context.ats.Parameters;
            // In free mode the limitation note is appended before parameters are substituted into
            // the text.
            var email = new EmailMsg(
                     tran.Recipients.GetTextValue(parameters),
                     Expression.EvaluateTypifiedExpressionOrFail(tran.Subject, context),
                     parameters.InsertInText((isFree ? tran.Message + "  " + CSContracts.Constants.FreeEditionLimitationNote
                                                       : tran.Message)
                                                       , false, null),
                     tran.IsMessageHtml,
                     attachment);

            var connector = tran.DataConnectorDefinition.GetDataConnector(context.ats);
            Send(email, connector);
            // Returns the first input's fields unchanged, so this step passes the dataset's fields
            // through.
            return tran.FirstInput.Dataset.Fields;
        }


    }
}
