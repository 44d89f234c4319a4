/*
 * Implements IMessageFetcher for Exchange item ids. Each interface method builds a job object from
 * EmailAttachmentHelpers, passes it this instance and the call's arguments, and runs it through
 * Ply's TplPrimitives to get a task. The fields hold the Exchange service, a folder item service,
 * an attachment flag and two property sets; nothing in this file assigns them, and each job
 * receives the whole instance. BuildMessageSummary turns one EmailMessage into a FetchedMessage,
 * and IsInlineAttachment classifies a single attachment.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Engine.Email;

[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed partial class ExchangeMessagesFetcher : IMessageFetcher<ItemId>
{
    internal ExchangeService Service;

    internal IMessagesService<Folder, ItemId> FolderItems;

    internal bool IncludeAttachments;

    internal PropertySet ItemProperties;

    internal PropertySet MessageProperties;

    // Methods
    internal static FetchedMessage BuildMessageSummary(bool bodyAsText, EmailMessage message)
    {
        // The same formatter instance formats both the To list and the combined copy list.
        FSharpFunc<EmailAddress, string> addressFormatter = EmailAttachmentHelpers.EmailAddressFormatter.Instance;
        // Cc and Bcc are merged into one sequence, Cc first, so the copies value covers both kinds
        // of recipient.
        IEnumerable<EmailAddress> copyRecipients = Enumerable.Concat(message.CcRecipients, message.BccRecipients);
        FSharpOption<string> from;
        // A null sender becomes None, because a null FSharpOption is None.
        if (message.From != null)
        {
            from =
                new FSharpOption<string>(
                    EmailAttachmentHelpers.FormatEmailAddress(message.From));
            }
        else
        {
            from = null;
        }

        EmailAddressCollection toRecipients = message.ToRecipients;

        FSharpOption<string> to =
            EmailAttachmentHelpers.FormatEmailAddresses(addressFormatter, toRecipients);

        FSharpOption<string> copies =
            EmailAttachmentHelpers.FormatEmailAddresses(addressFormatter, copyRecipients);

        // The received time is always wrapped as Some and is never checked for a missing value.
        FSharpOption<DateTime> received = FSharpOption<DateTime>.Some(message.DateTimeReceived);
        FSharpOption<string> subject;
        if (message.Subject != null)
        {
            subject = new FSharpOption<string>(message.Subject.ToString());
        }
        else
        {
            subject = null;
        }

        // bodyAsText is passed only to the helper; rawBody below always keeps Body.Text exactly as
        // it is.
        FSharpOption<string> bodyText = EmailAttachmentHelpers.GetBodyText(bodyAsText, message);

        FSharpOption<string> rawBody;
        // Both Body and Body.Text are checked, so a null at either level gives None rather than an
        // exception.
        if (message.Body != null && message.Body.Text != null)
        {
            rawBody =
                new FSharpOption<string>(message.Body.Text);
        }
        else
        {
            rawBody = null;
        }

        FSharpOption<string> id;
        if (message.Id != null)
        {
            id =
                new FSharpOption<string>(
                    message.Id.ToString());
        }
        else
        {
            id = null;
        }

        // Size is converted to decimal and always set as Some.
        return new FetchedMessage(from, to, copies, received, subject, bodyText, rawBody, id, FSharpOption<decimal>.Some(Convert.ToDecimal(message.Size)));
    }

    /// <summary>
    /// Returns true when the content type starts with the looked-up prefix, or when the attachment
    /// is a FileAttachment whose name has an allowed extension. Other attachment types with no
    /// matching content type return false. Both checks run before the result is chosen, so the
    /// extension check runs even when the content type already matches.
    /// </summary>
    internal static bool IsInlineAttachment(Attachment attachment)
    {
        bool contentTypeMatches;
        if (attachment.ContentType != null)
        {
            contentTypeMatches = attachment.ContentType.StartsWith(StringLookup.LookupString(-1667696655));
        }
        else
        {
            contentTypeMatches = false;
        }

        bool hasAllowedExtension;

        FileAttachment fileAttachment = attachment as FileAttachment;
        if (fileAttachment != null)
        {
            hasAllowedExtension =
                MailUtilities.IsAllowedExtension(
                    fileAttachment.Name);
        }
        else
        {
            hasAllowedExtension = false;
        }

        if (contentTypeMatches)
        {
            return true;
        }

        return hasAllowedExtension;
    }

    Task<FSharpOption<FetchedMessage>> IMessageFetcher<ItemId>.FetchMessageAsync(ItemId itemId, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new EmailAttachmentHelpers.MessageFetchGuarded(this, itemId, cancellationToken));
    }

    Task<FSharpOption<Tuple<FetchedMessage, string[]>>> IMessageFetcher<ItemId>.FetchMessageAndStoreAttachmentsAsync(ItemId itemId,
        string folder, bool includeInline, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new EmailAttachmentHelpers.AttachmentSaveGuarded(this, itemId, folder, includeInline, cancellationToken));
    }

    Task<bool> IMessageFetcher<ItemId>.CheckMessageHasAttachments(ItemId itemId, bool includeInline, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new EmailAttachmentHelpers.AttachmentPresenceGuarded(this, itemId, includeInline, cancellationToken));
    }

    System.Threading.Tasks.Task IMessageFetcher<ItemId>.AfterFetchAsync(ItemId[] itemIds, AfterFetchContext context, CancellationToken cancellationToken)
    {
        // The job is run as a ValueTask, which must then be turned into a Task for the interface.
        FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<Microsoft.FSharp.Core.Unit>> job = new EmailAttachmentHelpers.ItemBatchJob(this, itemIds, context, cancellationToken);
        ValueTask<Microsoft.FSharp.Core.Unit> pending = TplPrimitives.run(job);
        // A ValueTask that already succeeded maps to CompletedTask, so no new Task is allocated. A
        // pending or faulted one goes through AsTask, so its exceptions still reach the caller.
        if (pending.IsCompletedSuccessfully)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        return pending.AsTask();
    }
}
