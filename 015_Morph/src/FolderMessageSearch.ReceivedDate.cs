// The dated search of the Exchange messages finder (FolderMessageSearch.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Morph.CSContracts;
using Morph.Engine.Email;

#nullable disable

internal sealed partial class FolderMessageSearch
{
    /// <summary>
    /// The server search applies "has attachments" or "has none"; the image-aware filters are
    /// checked per message through the fetcher (HasNonImage keeps the messages with an attachment
    /// that is not an inline image, HasNoneOrOnlyImages the others).
    /// </summary>
    async Task<Tuple<ItemId, DateTime>[]> IMessagesFinder<Folder, ItemId>.FindMessagesWithReceivedDate(Folder folder, MessagesFilter filter, AttachmentsFilter attachmentsFilter, IMessageFetcher<ItemId> fetcher, MessagesSearchMode searchMode, CancellationToken cancellationToken)
    {
        EmailAttachmentsSimpleFilter simpleFilter = GmailMessageDates.ToSimpleFilter(attachmentsFilter);
        Item[] items = FindItemsWithRetries(folder, filter, simpleFilter, searchMode, cancellationToken);
        bool checkEach = attachmentsFilter.Equals(AttachmentsFilter.HasNonImage) || attachmentsFilter.Equals(AttachmentsFilter.HasNoneOrOnlyImages);
        bool wanted = attachmentsFilter.Equals(AttachmentsFilter.HasNonImage);
        var found = new List<Tuple<ItemId, DateTime>>(items.Length);
        foreach (Item item in items)
        {
            if (checkEach && await fetcher.CheckMessageHasAttachments(item.Id, false, cancellationToken).ConfigureAwait(false) != wanted)
            {
                continue;
            }
            found.Add(Tuple.Create(item.Id, item.DateTimeReceived));
        }
        return found.ToArray();
    }
}
