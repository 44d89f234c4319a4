/*
 * Turns an address-list string into Exchange Web Services email addresses, and provides small F#
 * function objects for recipients and attachments. AddParsedAddresses parses the input with
 * MailUtilities.ParseAddressList. It passes every parsed entry through MailboxAddressFilter so
 * that only single mailboxes remain, then hands each one to MailboxToEmailConverter, which builds
 * an EWS EmailAddress and calls the caller's callback. The adder classes hold an EWS collection or
 * message that is set at construction and add each value they are invoked with. They return null
 * because F# represents unit as null.
 */
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using MimeKit;
using Morph.Engine.Email;

internal static class Patterns
{
    /// <summary>
    /// Matches the start of the input together with any line breaks directly after it, and
    /// elsewhere each run of consecutive line breaks; in "a\r\n\nb" the run "\r\n\n" is a single
    /// match.
    /// </summary>
    internal static readonly Regex Pattern = new Regex(@"(^|\r?\n)+", RegexOptions.Compiled);
}

internal static partial class EmailRecipientConverter
{
    /// <summary>
    /// The callback runs once per mailbox, in list order. Group entries contribute nothing, and a
    /// group's members are not expanded into separate addresses.
    /// </summary>
    internal static void AddParsedAddresses(
            string input,
            FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit> callback
        )
    {
        var converter = new MailboxToEmailConverter(callback);
        InternetAddressList addresses = MailUtilities.ParseAddressList(input);
        // Seq.choose drops every entry the filter maps to None, so the converter only ever
        // receives MailboxAddress values.
        SeqModule.Iterate(
            converter,
            SeqModule.Choose(MailboxAddressFilter.Instance, addresses));
    }

    internal sealed class AttachmentDisposer : FSharpFunc<EmailAttachment, Unit>
    {
        internal static readonly AttachmentDisposer Instance = new AttachmentDisposer();

        internal AttachmentDisposer()
        {
        }

        public override Unit Invoke(EmailAttachment attachment)
        {
            // Once disposed, the content stream can no longer be read through this attachment, so
            // apply this only when the content is no longer needed.
            attachment.Content.Dispose();
            return null;
        }
    }

    internal sealed class EmailAddressAdder : FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit>
    {
        public Microsoft.Exchange.WebServices.Data.EmailAddressCollection Collection;

        internal EmailAddressAdder(Microsoft.Exchange.WebServices.Data.EmailAddressCollection collection)
        {
            Collection = collection;
        }

        public override Unit Invoke(Microsoft.Exchange.WebServices.Data.EmailAddress address)
        {
            // Each invocation adds one entry to the collection given at construction, with no
            // check for an address that is already present.
            Collection.Add(address);
            return null;
        }
    }

    internal sealed class EmailAddressAppender : FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit>
    {
        public Microsoft.Exchange.WebServices.Data.EmailAddressCollection Collection;

        internal EmailAddressAppender(Microsoft.Exchange.WebServices.Data.EmailAddressCollection collection)
        {
            Collection = collection;
        }

        public override Unit Invoke(Microsoft.Exchange.WebServices.Data.EmailAddress address)
        {
            Collection.Add(address);
            return null;
        }
    }

    internal sealed class EmailAddressIncluder : FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit>
    {
        public Microsoft.Exchange.WebServices.Data.EmailAddressCollection Collection;

        internal EmailAddressIncluder(Microsoft.Exchange.WebServices.Data.EmailAddressCollection collection)
        {
            Collection = collection;
        }

        public override Unit Invoke(Microsoft.Exchange.WebServices.Data.EmailAddress address)
        {
            Collection.Add(address);
            return null;
        }
    }

    internal sealed class AttachmentFileAdder : FSharpFunc<EmailAttachment, Unit>
    {
        public Microsoft.Exchange.WebServices.Data.EmailMessage Message;

        internal AttachmentFileAdder(Microsoft.Exchange.WebServices.Data.EmailMessage message)
        {
            Message = message;
        }

        public override Unit Invoke(EmailAttachment attachment)
        {
            // Adds to the message stored at construction, so one instance serves every attachment
            // for that message.
            Message.Attachments.AddFileAttachment(attachment.Name, attachment.Content);
            return null;
        }
    }

    internal sealed class MailboxAddressFilter : FSharpFunc<InternetAddress, FSharpOption<MailboxAddress>>
    {
        internal static readonly MailboxAddressFilter Instance = new MailboxAddressFilter();

        internal MailboxAddressFilter()
        {
        }

        public override FSharpOption<MailboxAddress> Invoke(InternetAddress address)
        {
            // Only the MailboxAddress case yields Some. Any other InternetAddress, such as a
            // MimeKit GroupAddress, returns null, which F# reads as None.
            switch (address)
            {
                case MailboxAddress mailboxAddress:
                    return FSharpOption<MailboxAddress>.Some(mailboxAddress);
                default:
                    return null;
            }
        }
    }

    internal sealed class MailboxToEmailConverter : FSharpFunc<MailboxAddress, Unit>
    {
        public FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit> Callback;

        internal MailboxToEmailConverter(FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailAddress, Unit> callback)
        {
            Callback = callback;
        }

        public override Unit Invoke(MailboxAddress mailboxAddress)
        {
            // The EWS address takes the mailbox's display name and address string, and the
            // callback's unit result is passed straight back.
            return Callback.Invoke(
                new Microsoft.Exchange.WebServices.Data.EmailAddress(
                    mailboxAddress.Name,
                    mailboxAddress.Address
                ));
        }
    }
}
