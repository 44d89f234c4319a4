// The Exchange send of the e-mail module (Send.SendAsync): the message goes out over the connector's
// EWS service with the recipients, copies and attachments the converters beside it add.
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;

internal static partial class EmailRecipientConverter
{
    internal static void SendExchangeEmail(CancellationToken cancellationToken, ExchangeDataConnector connector, EmailMsg email)
    {
        ExchangeService service = ExchangeFolderSource.Connect(connector, cancellationToken).Service;
        EmailMessage message = new EmailMessage(service);
        message.Subject = email.Subject;
        message.Body = new MessageBody(email.IsBodyHtml ? BodyType.HTML : BodyType.Text, email.Body);
        AddParsedAddresses(email.Recipients, new EmailAddressAdder(message.ToRecipients));
        AddParsedAddresses(email.CcRecipients, new EmailAddressAppender(message.CcRecipients));
        AddParsedAddresses(email.BccRecipients, new EmailAddressIncluder(message.BccRecipients));
        SeqModule.Iterate(new AttachmentFileAdder(message), email.Attachments);
        cancellationToken.ThrowIfCancellationRequested();
        message.Send();
    }
}
