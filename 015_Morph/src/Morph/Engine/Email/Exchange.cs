/*
 * Reads email from an Exchange mailbox folder through the EWS Managed API and feeds it to the
 * engine's fetch pipeline. create resolves the target folder: the Inbox, or a slash-separated path
 * that FindFolder walks from the message-folder root. FetchMessageIdentities then pages through
 * that folder with a search filter built from the fetch options and returns lightweight messages,
 * newest first. Each of these is later bound again with a fuller property set by FetchMessage or
 * FetchMessageAndStoreAttachments and turned into a FetchedMessage. AfterFetch finally marks the
 * listed messages read or deletes them, and listing restarts, up to three times, when the folder
 * shifts between page requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;
using static Morph.Engine.EmailConnections;
using static Morph.FSContracts.Helper;

namespace Morph.Engine.Email
{
    static partial class Exchange
    {
        /// <summary>
        /// Named extended property used as the second target of the sender substring search,
        /// alongside the From field.
        /// </summary>
        static ExtendedPropertyDefinition senderSmtpAddress =
            new ExtendedPropertyDefinition(
            new Guid("{00020386-0000-0000-C000-000000000046}"),
            32789,
            MapiPropertyType.String);

        /// <summary>
        /// Extended property read in place of the text body when isTextBodyPropertySupported is
        /// false; the property set and getTextBody must both make that same choice.
        /// </summary>
        static ExtendedPropertyDefinition internetMessageHeaders =
            new ExtendedPropertyDefinition(
                0x7D,
                MapiPropertyType.String);

        /// <summary>
        /// Walks a '/'-separated path one segment at a time, starting from baseFolderId. Each
        /// segment must exactly equal a display name among the children of the folder found so far.
        /// For example, "A/B" finds A under the base and then B under A. An empty segment, as in
        /// "A//B", is searched for as an empty display name.
        /// </summary>
        static FolderId FindFolder(ExchangeService service, FolderId baseFolderId, CancellationToken token, string folderPath)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            if (folderPath == null)
                throw new ArgumentNullException("folderPath");
            if (folderPath.Length == 0)
                throw new ArgumentException("cannot find folder: empty folder path", "folderPath");

            // Aggregate threads the folder id found for one segment into the search for the next,
            // so a single missing segment stops the walk.
            return
                folderPath
                .Split('/')
                .Aggregate(
                    baseFolderId,
                    (parentFolderId, folderName) =>
                    {
                        token.ThrowIfCancellationRequested();

                        // FolderView(1) asks for one match, so when siblings share a name the
                        // server's first result wins.
                        var resultFolders = 
                            service.FindFolders(
                                parentFolderId: parentFolderId,
                                searchFilter: new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName),
                                view: new FolderView(1));

                        // The error message gives the whole path, not the segment that failed.
                        if (resultFolders.TotalCount == 0)
                        {
                            var message = $"cannot find folder: '{folderPath}' folder doesn't exist";
                            throw new Exception(message);
                        }
                        else
                            return resultFolders.Folders[0].Id;
                    });
        }

        partial class EmailFetcher
            : IEmailFetcher<EmailMessage>
        {
            /// <summary>
            /// Both are fixed at construction; every find, bind, update and delete in this class
            /// goes through this service and folder.
            /// </summary>
            ExchangeService service;
            FolderId folderId;

            /// <summary>
            /// Chooses between ItemSchema.TextBody and the internetMessageHeaders property, both
            /// when building property sets and when reading the text body back.
            /// </summary>
            bool isTextBodyPropertySupported;

            /// <summary>
            /// The first set is used by FetchMessage. The second also requests attachments and is
            /// used by FetchMessageAndStoreAttachments.
            /// </summary>
            PropertySet messagePropertySet;
            PropertySet messagePropertySetWithAttachments;

            /// <summary>
            /// options.folder is an F# option, where null means None. Cancellation is checked
            /// before any server work starts.
            /// </summary>
            internal static EmailFetcher create(ExchangeDataConnector dataConnector, FetchEmailOptions options, CancellationToken token)
            {
                if (dataConnector == null)
                    throw new ArgumentNullException(nameof(dataConnector));

                token.ThrowIfCancellationRequested();

                var service = createExchangeService(dataConnector, token);

                // With no folder given, the Inbox is used. Otherwise the path is searched from the
                // message-folder root. In both cases the folder belongs to dataConnector.Mailbox
                // when UseCustomMailbox is set, and to the service's own mailbox otherwise.
                var folderId = options.folder == null ?
                    dataConnector.UseCustomMailbox ?
                            new FolderId(WellKnownFolderName.Inbox, new Mailbox(dataConnector.Mailbox)) :
                            new FolderId(WellKnownFolderName.Inbox) :
                    FindFolder(
                        service,
                        dataConnector.UseCustomMailbox ?
                            new FolderId(WellKnownFolderName.MsgFolderRoot, new Mailbox(dataConnector.Mailbox)) :
                            new FolderId(WellKnownFolderName.MsgFolderRoot),
                        token,
                        options.folder.Value);

                return new EmailFetcher(service, folderId);
            }

            /// <summary>
            /// Every restriction is ANDed together, and an option that is absent adds nothing. When
            /// no option applies, the collection stays empty and the getMessages overloads then
            /// call FindItems without a filter.
            /// </summary>
            static SearchFilter.SearchFilterCollection convertOptionsToSearchFilter(FetchEmailOptions options)
            {
                var searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);

                if (options.onlyUnread)
                {
                    var isReadRestriction = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false);
                    searchFilter.Add(isReadRestriction);
                }

                // The date restriction only applies in DaysToReceive mode with a positive day
                // count. It is strict, so a message received exactly at daysAgo(n) is excluded.
                if (options.mode == FetchEmailMode.DaysToReceive)
                {
                    if (options.daysToReceive > 0)
                    {
                        var receiveDateRestriction = new SearchFilter.IsGreaterThan(ItemSchema.DateTimeReceived, daysAgo(options.daysToReceive));

                        searchFilter.Add(receiveDateRestriction);
                    }
                }

                {
                    // Each block is scoped in its own braces so both can declare their own q.
                    var query = options.queryInSenderNameAndSenderMailAddress;

                    if (query != null)
                    {
                        var q = query.Value;

                        // A message matches when the query occurs in either the From field or the
                        // senderSmtpAddress property.
                        var queryInSenderNameAndSenderMailAddress =
                            new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                new SearchFilter.ContainsSubstring(EmailMessageSchema.From, q),
                                new SearchFilter.ContainsSubstring(senderSmtpAddress, q));

                        searchFilter.Add(queryInSenderNameAndSenderMailAddress);
                    }
                }

                {
                    var querySubject = options.querySubject;

                    if (querySubject != null)
                    {
                        var q = querySubject.Value;

                        searchFilter.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, q));
                    }
                }

                return searchFilter;
            }

            /// <summary>
            /// Maps a fully bound message to a FetchedMessage. Missing values become None, which is
            /// null for FSharpOption.
            /// </summary>
            static FetchedMessage convertMessageToFetchedMessage(bool isTextBodyPropertySupported, EmailMessage message)
            {
                // A name of "N" with an address of "A" gives "N [A]". An empty name, or a name
                // equal to the address, gives just "A".
                Func<EmailAddress, string> emailAddressToString = emailAddress =>
                    string.IsNullOrEmpty(emailAddress.Name) || string.Equals(emailAddress.Name, emailAddress.Address) ?
                        emailAddress.Address :
                        emailAddress.Name + " [" + emailAddress.Address + "]";

                // Addresses are joined with newlines. An empty list yields None rather than an
                // empty string.
                Func<IEnumerable<EmailAddress>, FSharpOption<string>> emailAddressEnumerableToString = emailAddresses =>
                    emailAddresses.Any() ?
                        FSharpOption<string>.Some(string.Join(Environment.NewLine, emailAddresses.Select(emailAddressToString))) :
                        null;

                Func<EmailMessage, PropertyDefinitionBase, FSharpOption<string>> getExtendedProperty = (m, propertyDefinition) =>
                    m.TryGetProperty<string>(propertyDefinition, out var value) ?
                        FSharpOption<string>.Some(value) :
                        null;

                // The property read here must match the one requested by createMessagePropertySet
                // for the same flag, or the value is simply absent.
                Func<EmailMessage, FSharpOption<string>> getTextBody = m =>
                {
                    if (isTextBodyPropertySupported)
                    {
                        return m.TextBody != null && m.TextBody.Text != null ?
                            FSharpOption<string>.Some(m.TextBody.Text) :
                            null;
                    }
                    else
                    {
                        return getExtendedProperty(m, internetMessageHeaders);
                    }
                };

                // Cc and Bcc recipients are merged into one field of the result.
                var allRecipients = message.CcRecipients.Concat(message.BccRecipients);

                // The subject is copied as given, while the body text is the HTML form because the
                // property set requests BodyType.HTML.
                return new FetchedMessage(
                    message.From == null ? null : FSharpOption<string>.Some(emailAddressToString(message.From)),
                    emailAddressEnumerableToString(message.ToRecipients),
                    emailAddressEnumerableToString(allRecipients),
                    FSharpOption<DateTime>.Some(message.DateTimeReceived),
                    message.Subject == null ? null : FSharpOption<string>.Some(message.Subject.ToString()),
                    getTextBody(message),
                    message.Body == null ? null : message.Body.Text == null ? null : FSharpOption<string>.Some(message.Body.Text),
                    message.Id == null ? null : FSharpOption<string>.Some(message.Id.ToString()),
                    FSharpOption<decimal>.Some(Convert.ToDecimal(message.Size)));
            }

            /// <summary>
            /// Lists every message matching the filter, for DaysToReceive mode. Each request asks
            /// for 1001 items but keeps only 1000. The 1001st item is the first item of the next
            /// page, so it can serve as a check that the folder did not shift between requests.
            /// </summary>
            EmailMessage[] getMessages(
                SearchFilter.SearchFilterCollection searchFilter,
                CancellationToken token)
            {
                // Only HasAttachments is requested, which is why the later HasAttachments call can
                // read it without binding the message again.
                var view = new ItemView(1001, 0) // ItemView(pageSize, offset)
                {
                    PropertySet = new PropertySet(ItemSchema.HasAttachments),
                    OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Ascending } },
                    Traversal = ItemTraversal.Shallow
                };

                // Items are consed onto the head of the list in ascending received order, so the
                // final array runs newest first. For example, A, B, C become C, B, A.
                FSharpList<EmailMessage> result = FSharpList<EmailMessage>.Empty;

                var moreItemsAvailable = true;
                ItemId newestItemId = null;
                
                token.ThrowIfCancellationRequested();

                while (moreItemsAvailable)
                {
                    token.ThrowIfCancellationRequested();

                    // An empty filter collection is not sent; the unfiltered FindItems overload is
                    // used instead.
                    var foundItems =
                        searchFilter.Count > 0 ?
                            service.FindItems(folderId, searchFilter, view) :
                            service.FindItems(folderId, view);

                    // The page starts at the offset of the previous page's overlap item. If its
                    // first item is not that item, messages were added or removed between
                    // requests, and the caller's retry loop catches the exception.
                    if (newestItemId != null && !foundItems.Items.First().Id.Equals(newestItemId))
                        throw new MailFolderChangedException();

                    // Anything past index 999 is the overlap item, which the next page reads
                    // again.
                    var maxItemCountToRead = foundItems.Items.Count > 1000 ? 1000 : foundItems.Items.Count;

                    for (var i = 0; i < maxItemCountToRead; i++)
                    {
                        var item = (EmailMessage)foundItems.Items[i];

                        result = FSharpList<EmailMessage>.Cons(item, result);
                    }

                    // Receiving all 1001 items means there is at least one more page, even when
                    // MoreAvailable disagrees.
                    moreItemsAvailable = foundItems.Items.Count > 1000 || foundItems.MoreAvailable;

                    if (moreItemsAvailable)
                    {
                        view.Offset += 1000;

                        newestItemId = foundItems.Items.Last().Id;
                    }
                }

                // Converting the F# list keeps its newest-first order.
                return result.ToArray();
            }

            /// <summary>
            /// Returns the newest maxCount matching messages, newest first, for MaxCount mode. It
            /// reads only the range starting at TotalCount - maxCount, in pages of pageSize plus
            /// one overlap item.
            /// </summary>
            EmailMessage[] getMessages(SearchFilter.SearchFilterCollection searchFilter, int maxCount, CancellationToken token)
            {
                if (maxCount <= 0)
                    throw new ArgumentException($"The value should be positive: {nameof(maxCount)}", nameof(maxCount));

                const int windowSize = 1000;

                // With a maxCount of 300, pageSize is 300; with 2500 it is capped at 1000.
                var pageSize = maxCount < windowSize ? maxCount : windowSize;

                var first = true;
                var loop = true;

                ItemId newestItemId = null;
                var count = 0;

                // The extra item is the overlap that the folder-change check compares against on
                // the next page.
                var view = new ItemView(pageSize + 1, 0) // ItemView(pageSize, offset)
                {
                    PropertySet = new PropertySet(ItemSchema.HasAttachments),
                    OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Ascending } },
                    Traversal = ItemTraversal.Shallow
                };

                token.ThrowIfCancellationRequested();

                FSharpList<EmailMessage> result = FSharpList<EmailMessage>.Empty;

                Func<FindItemsResults<Item>> getFoundItems = () =>
                    searchFilter.Count > 0 ?
                        service.FindItems(folderId, searchFilter, view) :
                        service.FindItems(folderId, view);

                // This first request always runs. When the whole folder fits in it, its items are
                // used directly; otherwise only its TotalCount is used, to place the starting
                // offset.
                var initialFoundItems = getFoundItems();

                while (loop)
                {
                    token.ThrowIfCancellationRequested();

                    Tuple<FindItemsResults<Item>, int, int, bool> page;

                    // Everything came back in one response, so the newest maxCount items are the
                    // last ones. With maxCount 5 and 6 items, from is 1 and to is 5. With 3 items,
                    // from is 0 and to is 2. With 0 items, to is -1 and nothing is read.
                    if (first && initialFoundItems.TotalCount == initialFoundItems.Items.Count)
                    {
                        page =
                            initialFoundItems.Items.Count <= maxCount ?
                                new Tuple<FindItemsResults<Item>, int, int, bool>(initialFoundItems, 0, initialFoundItems.Items.Count - 1, false) :
                                new Tuple<FindItemsResults<Item>, int, int, bool>(initialFoundItems, initialFoundItems.Items.Count - maxCount, initialFoundItems.Items.Count - 1, false);
                    }
                    else
                    {
                        // The first fetched page jumps to the oldest of the newest maxCount. With
                        // maxCount 2500 and TotalCount 3000, the offset becomes 500.
                        if (first)
                            view.Offset = Math.Max(0, initialFoundItems.TotalCount - maxCount);

                        var foundItems = getFoundItems();

                        // The first case stops once maxCount is reached, the second takes a final
                        // short page, and the third drops the overlap item and continues. Tracing
                        // maxCount 2500 over 3000 items gives pages at offsets 500 and 1500 that
                        // add 1000 each, then a page at 2500 that returns 500 items and keeps
                        // indexes 0 to 499, for a count of 2500.
                        page =
                            count + foundItems.Items.Count >= maxCount ?
                                new Tuple<FindItemsResults<Item>, int, int, bool>(foundItems, 0, maxCount - count - 1, false) :
                            !foundItems.MoreAvailable ?
                                new Tuple<FindItemsResults<Item>, int, int, bool>(foundItems, 0, foundItems.Items.Count - 1, false) :
                                new Tuple<FindItemsResults<Item>, int, int, bool>(foundItems, 0, foundItems.Items.Count - 2, true);
                    }

                    (FindItemsResults<Item> _foundItems, int from, int to, bool hasMoreItems) = page;

                    // Same overlap check as the other overload. The next page's first item must be
                    // the one kept back from this page.
                    if (newestItemId != null && !_foundItems.Items.First().Id.Equals(newestItemId))
                        throw new MailFolderChangedException();

                    for (int i = from; i <= to; i++)
                    {
                        var item = (EmailMessage)_foundItems.Items[i];

                        result = FSharpList<EmailMessage>.Cons(item, result);
                    }

                    // count tracks how many items were taken, which decides when the maxCount case
                    // above ends the loop.
                    count += to - from + 1;

                    loop = hasMoreItems;

                    if (loop)
                    { 
                        // The offset advances by pageSize, so the next page starts exactly at the
                        // overlap item at index pageSize.
                        view.Offset += pageSize;

                        newestItemId = _foundItems.Items.Last().Id;
                    }

                    first = false;
                }

                return result.ToArray();
            }

            /// <summary>
            /// Tries the full listing up to three times. Select is lazy, so FirstOrDefault stops at
            /// the first attempt that does not hit MailFolderChangedException. Each attempt
            /// rebuilds the filter and starts again from the first page.
            /// </summary>
            EmailMessage[] IEmailFetcher<EmailMessage>.FetchMessageIdentities(FetchEmailOptions options, CancellationToken token)
            {
                var identities = Enumerable.Range(1, 3)
                    .Select(index =>
                    {
                        try
                        {
                            return FSharpOption<EmailMessage[]>.Some(this.getMessages(options, token));
                        }
                        catch (MailFolderChangedException)
                        {
                            return null;
                        }
                    })
                    .FirstOrDefault(attempt => attempt != null);

                // A null here means all three attempts saw the folder change.
                if (identities == null)
                    throw new Exception("Many attempts to get email messages because of many messages arrived while recieving messages.");
                else
                    return identities.Value;
            }

            /// <summary>
            /// Reads the value requested in the listing property set, without another server call.
            /// </summary>
            bool IEmailFetcher<EmailMessage>.HasAttachments(EmailMessage message)
            {
                return message.HasAttachments;
            }

            /// <summary>
            /// Binds the message again with messagePropertySet to load the full content. A server
            /// ErrorCorruptData response yields None, so that message is skipped; any other error
            /// propagates.
            /// </summary>
            FSharpOption<FetchedMessage> IEmailFetcher<EmailMessage>.FetchMessage(EmailMessage message, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                try
                {
                    var bindedMessage = EmailMessage.Bind(service, message.Id, messagePropertySet);

                    return FSharpOption<FetchedMessage>.Some(convertMessageToFetchedMessage(isTextBodyPropertySupported, bindedMessage));
                }
                catch (ServiceResponseException exc)
                {
                    // Only this error code is turned into None.
                    if (exc.ErrorCode == ServiceError.ErrorCorruptData)
                        return null;
                    else
                        throw;
                }
            }

            /// <summary>
            /// Binds the message with its attachments, writes each kept attachment into
            /// destinationFolder, and returns the converted message along with the written paths.
            /// Images are skipped unless fetchImages is set.
            /// </summary>
            FSharpOption<System.Tuple<FetchedMessage, string[]>> IEmailFetcher<EmailMessage>.FetchMessageAndStoreAttachments(EmailMessage message, string destinationFolder, bool fetchImages, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();

                // The deduplicator starts empty on every call, so file names are made unique only
                // among this message's attachments.
                var existingfileNames = SeqModule.Empty<string>();

                var deduplicate = Sanitizer.createFilenameDeduplicator(existingfileNames);

                // Names are assigned only to attachments that pass the image filter, in attachment
                // order, so skipped images do not take a name.
                Func<Attachment, string> getAttachmentFileName = attachment =>
                {
                    switch (attachment)
                    {
                        case FileAttachment a:
                            return deduplicate.Invoke(a.Name);
                        case ItemAttachment a:
                            // Item attachments such as attached messages get a random GUID name
                            // with an .eml extension.
                            return deduplicate.Invoke(Guid.NewGuid().ToString() + ".eml");
                        default:
                            return systemfail<string>("Unexpected type of attachment" + attachment.GetType().FullName);
                    }
                };

                // An attachment counts as an image if its content type starts with "image/", or if
                // it is a file attachment whose lowercased extension, including the dot, is in
                // imageFileExtensions.
                Func<Attachment, bool> isImageAttachment =
                    (attachment) =>
                    {
                        var isImageContentType = attachment.ContentType != null && attachment.ContentType.StartsWith("image/");

                        var isImageAttachmentFileType = attachment is FileAttachment fileAttachment &&
                            SetModule.Contains(Path.GetExtension(fileAttachment.Name).ToLower(), imageFileExtensions);

                        return isImageContentType || isImageAttachmentFileType;
                    };

                try
                {
                    var bindedMessage = EmailMessage.Bind(service, message.Id, messagePropertySetWithAttachments);

                    token.ThrowIfCancellationRequested();

                    var partialMessage = convertMessageToFetchedMessage(isTextBodyPropertySupported, bindedMessage);

                    // The chain is lazy. ToArray runs it, so the files are written one by one
                    // while the array is built, and a failure partway leaves the earlier files on
                    // disk.
                    string[] attachmentFileNames = bindedMessage.Attachments.
                                    Where(attachment => fetchImages || !isImageAttachment(attachment)).
                                    Select(attachment => new System.Tuple<Attachment, string>(attachment, getAttachmentFileName(attachment))).
                                    Select((attachmentAndFileName) =>
                                    {
                                        var attachment = attachmentAndFileName.Item1;
                                        var fileName = attachmentAndFileName.Item2;

                                        token.ThrowIfCancellationRequested();

                                        var destinationFileName = Path.Combine(destinationFolder, fileName);

                                        try
                                        {
                                            // File attachments load straight to the path. Item
                                            // attachments first load their MIME content, whose
                                            // bytes are then written to the path.
                                            switch (attachment)
                                            {
                                                case FileAttachment a:
                                                    a.Load(destinationFileName);
                                                    break;

                                                case ItemAttachment a:
                                                    a.Load(ItemSchema.MimeContent);
                                                    File.WriteAllBytes(destinationFileName, a.Item.MimeContent.Content);
                                                    break;

                                                default:
                                                    systemfail<Unit>("Unexpected type of attachment" + attachment.GetType().FullName);
                                                    break;
                                            }

                                            return destinationFileName;
                                        }
                                        catch (Exception exc)
                                        {
                                            // Cancellation passes through unchanged. Any other
                                            // failure is wrapped together with the message subject
                                            // and the attachment file name.
                                            if (exc is OperationCanceledException)
                                                throw;
                                            else
                                            {
                                                var ex = new FetchAttachmentException(bindedMessage.Subject, fileName, exc);
                                                throw ex;
                                            }
                                        }
                                    }).
                                    ToArray();

                    return FSharpOption<System.Tuple<FetchedMessage, string[]>>.Some(new System.Tuple<FetchedMessage, string[]>(
                        partialMessage,
                        attachmentFileNames));
                }
                catch (ServiceResponseException exc)
                {
                    if (exc.ErrorCode == ServiceError.ErrorCorruptData)
                        return null;
                    else
                        throw;
                }
            }

            /// <summary>
            /// Applies the after-fetch action to every listed message in one batch call. Nothing is
            /// done when the list is empty.
            /// </summary>
            void IEmailFetcher<EmailMessage>.AfterFetch(EmailMessage[] identities, FetchEmailOptions options, CancellationToken token)
            {
                try
                {
                    // With no messages, the switch is skipped, including its default branch.
                    if (identities.Length > 0)
                    {
                        switch (options.afterFetchAction)
                        {
                            case AfterFetchEmailOption.LeaveAsIt:
                                break;

                            case AfterFetchEmailOption.MarkAsRead:
                                if (identities == null)
                                    throw new ArgumentNullException(nameof(identities));
                                else
                                {
                                    var items = new Item[identities.Length];
                                    for (var i = 0; i < items.Length; i++)
                                    {
                                        var item = identities[i];
                                        // IsRead is set on the listing objects, and UpdateItems
                                        // then sends the changes for all of them in one request.
                                        item.IsRead = true;
                                        items[i] = item;
                                    }

                                    // SaveOnly stores the change without sending anything, and
                                    // AutoResolve resolves edit conflicts on the server side.
                                    service.UpdateItems(
                                        items,
                                        folderId,
                                        ConflictResolutionMode.AutoResolve,
                                        MessageDisposition.SaveOnly,
                                        null);
                                }
                                break;

                            case AfterFetchEmailOption.Delete:
                                {
                                    if (identities == null)
                                        throw new ArgumentNullException(nameof(identities));
                                    else
                                    {
                                        var itemIds = new ItemId[identities.Length];
                                        for (var i = 0; i < itemIds.Length; i++)
                                        {
                                            itemIds[i] = identities[i].Id;
                                        }

                                        // HardDelete removes the items permanently rather than
                                        // moving them to Deleted Items.
                                        service.DeleteItems(
                                            itemIds,
                                            DeleteMode.HardDelete,
                                            null,
                                            AffectedTaskOccurrence.AllOccurrences
                                        );
                                    }
                                }
                                break;

                            default:
                                systemfail<Unit>("Unknown after fetch email option: " + options.afterFetchAction.ToString());
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            void IDisposable.Dispose()
            {
            }

            /// <summary>
            /// Both overloads take the same filter; only the paging strategy differs by mode.
            /// </summary>
            EmailMessage[] getMessages(FetchEmailOptions options, CancellationToken token)
            {
                var searchFilter = convertOptionsToSearchFilter(options);

                switch (options.mode)
                {
                    case FetchEmailMode.MaxCount:
                        return this.getMessages(searchFilter, options.maxCount, token);
                    case FetchEmailMode.DaysToReceive:
                        return this.getMessages(searchFilter, token);
                    default:
                        return systemfail<EmailMessage[]>("Unexpected value of FetchEmailMode: " + options.mode.ToString());
                }
            }

            /// <summary>
            /// Builds the property set used when binding a message. It holds the fields
            /// convertMessageToFetchedMessage reads, plus attachments when requested.
            /// </summary>
            internal PropertySet createMessagePropertySet(bool isTextBodyPropertySupported, bool hasAttachmentsPropertySetToBeAdded)
            {
                // The cast gives the conditional a common type for the two property definitions.
                var bodyPropertyDefinition = isTextBodyPropertySupported ? (PropertyDefinitionBase)ItemSchema.TextBody : internetMessageHeaders;

                var prpertySet =
                    new PropertySet(
                        EmailMessageSchema.From,
                        EmailMessageSchema.ToRecipients,
                        EmailMessageSchema.CcRecipients,
                        EmailMessageSchema.BccRecipients,
                        ItemSchema.DateTimeReceived,
                        ItemSchema.Subject,
                        bodyPropertyDefinition,
                        ItemSchema.Body,
                        ItemSchema.Id,
                        ItemSchema.Size,
                        ItemSchema.HasAttachments);

                // This makes Body.Text arrive as HTML, while the text form comes from the separate
                // property chosen above.
                prpertySet.RequestedBodyType = BodyType.HTML;

                // Only FetchMessageAndStoreAttachments needs the attachments collection, so
                // FetchMessage binds without it.
                if (hasAttachmentsPropertySetToBeAdded)
                    prpertySet.Add(ItemSchema.Attachments);

                return prpertySet;
            }
        }
    }
}
