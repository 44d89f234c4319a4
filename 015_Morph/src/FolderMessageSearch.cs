/*
 * Searches an Exchange mail folder for messages that match a read state, whether they have
 * attachments, and sender and subject substrings, and returns their ids newest first. FindItems
 * turns the caller's criteria into one AND-ed EWS filter with BuildFilter, then picks a paged
 * finder based on the search mode: either messages received after a point in time, or the latest N
 * messages. Both finders sort ascending by receive time and ask for one item more than they
 * advance, so consecutive pages overlap by one item. If the overlap item differs from the last
 * item of the previous page, they throw MailFolderChangedException. Collected items are reversed
 * before they are returned, which puts the newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Engine.Email;

[Serializable]
internal sealed partial class FolderMessageSearch : IMessagesFinder<Folder, ItemId>
{
  /// <summary>
  /// Paging step. Each view asks for one item more, and that extra item becomes the first item of
  /// the next page for the overlap check.
  /// </summary>
  private const int PageSize = 1000;

  /// <summary>
  /// Must be assigned before FindItemsReceivedAfter runs, because that method calls FindItems on it
  /// directly.
  /// </summary>
  internal ExchangeService ExchangeService;

  internal static SearchFilter.SearchFilterCollection BuildFilter
    (MessagesFilter filter, EmailAttachmentsSimpleFilter attachmentsFilter)
  {
    // Every condition added below is joined with AND, so criteria that set nothing produce an
    // empty collection.
    var filters = new SearchFilter.SearchFilterCollection(LogicalOperator.And);

    // A read state that is neither read nor unread adds no condition.
    if (filter.ReadState.IsRead)
      filters.Add(new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true));
    else if (filter.ReadState.IsUnread)
      filters.Add(new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false));

    // Any adds no condition. An unrecognised enum value throws instead of matching everything.
    switch (attachmentsFilter)
    {
      case EmailAttachmentsSimpleFilter.Any:
        break;
      case EmailAttachmentsSimpleFilter.Present:
        filters.Add(new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true));
        break;
      case EmailAttachmentsSimpleFilter.NotPresent:
        filters.Add(new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false));
        break;
      default:
        throw new Morph.CSContracts.Exceptions.UnsupportedEnumValueException(attachmentsFilter);
    }

    if (filter.SenderContains != null)
    {
      var sender = filter.SenderContains.Value;
      // The sender matches if either the From property or the extended property contains the text,
      // so those two tests are OR-ed in a nested collection before being added to the AND list.
      var senderFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter[]
      {
        new SearchFilter.ContainsSubstring(EmailMessageSchema.From, sender),
        new SearchFilter.ContainsSubstring(MessagePropertySets.PrimaryExtendedProperty, sender)
      });
      filters.Add(senderFilter);
    }

    if (filter.SubjectContains != null)
    {
      var subject = filter.SubjectContains.Value;
      filters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, subject));
    }

    return filters;
  }

  /// <summary>
  /// Returns every matching item received strictly after receivedAfter, paging from the oldest
  /// forward.
  /// </summary>
  internal Item[] FindItemsReceivedAfter
    (FolderId folderId, SearchFilter.SearchFilterCollection filters, DateTime receivedAfter, CancellationToken cancel)
  {
    var receivedFilter = new SearchFilter.IsGreaterThan(ItemSchema.DateTimeReceived, receivedAfter);
    // Builds a new collection with the caller's operator and conditions, so adding the date
    // condition leaves the passed-in filters unchanged.
    var searchFilter = new SearchFilter.SearchFilterCollection(filters.LogicalOperator, filters);
    searchFilter.Add(receivedFilter);

    var found = new List<Item>();
    var hasMore = true;
    ItemId lastId = null;

    var view = new ItemView(PageSize + 1, 0)
    {
      PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.DateTimeReceived, ItemSchema.HasAttachments),
      Traversal = ItemTraversal.Shallow
    };
    view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Ascending);

    cancel.ThrowIfCancellationRequested();

    while (hasMore)
    {
      cancel.ThrowIfCancellationRequested();

      var page = searchFilter.Count > 0
        ? ExchangeService.FindItems(folderId, searchFilter, view)
        : ExchangeService.FindItems(folderId, view);

      // Pages overlap by one item to detect changes of the folder between requests.
      if (lastId != null && !Equals(page.Items.First().Id, lastId))
        throw new MailFolderChangedException();

      // With PageSize 1000, a page of 1001 items keeps the first 1000 and sets overflow. The
      // offset then moves by 1000, so item 1001 is fetched again as the next page's first item and
      // compared with lastId.
      var overflow = page.Items.Count > PageSize;
      var take = Math.Min(page.Items.Count, PageSize);
      for (var i = 0; i < take; i++)
        found.Add((EmailMessage)page.Items[i]);

      hasMore = overflow || page.MoreAvailable;
      if (hasMore)
      {
        view.Offset += PageSize;
        lastId = page.Items.Last().Id;
      }
    }

    // Ascending pages give oldest first, so reversing yields newest first.
    found.Reverse();
    return found.ToArray();
  }

  /// <summary>
  /// Returns up to count of the most recently received matching items, newest first. count must be
  /// positive.
  /// </summary>
  internal Item[] FindLatestItems
    (FolderId folderId, SearchFilter.SearchFilterCollection filters, int count, CancellationToken cancel)
  {
    if (count <= 0)
      throw new ArgumentException(StringLookup.LookupString(-1667696663), StringLookup.LookupString(-1667696887));

    // For example, count 50 gives pageSize 50 and a view of 51 items, while count 5000 is capped
    // at PageSize.
    var pageSize = count < PageSize ? count : PageSize;
    var firstPass = true;
    var hasMore = true;
    ItemId lastId = null;
    var collected = 0;

    var view = new ItemView(pageSize + 1, 0)
    {
      PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.DateTimeReceived, ItemSchema.HasAttachments),
      Traversal = ItemTraversal.Shallow
    };
    view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Ascending);

    cancel.ThrowIfCancellationRequested();

    var found = new List<Item>();
    // The first request, at offset 0, supplies TotalCount, which decides whether more requests are
    // needed.
    var firstPage = ItemSearch.SearchFolderItems(this, folderId, filters, view, null);

    while (hasMore)
    {
      cancel.ThrowIfCancellationRequested();

      FindItemsResults<Item> page;
      int first, last;
      var continues = false;

      // If every match fits in the first page, only its last count items are taken. For example,
      // 80 matches with count 50 gives first 30 and last 79.
      if (firstPass && firstPage.TotalCount == firstPage.Items.Count)
      {
        // All matching items fit into the first page.
        page = firstPage;
        first = firstPage.Items.Count <= count ? 0 : firstPage.Items.Count - count;
        last = firstPage.Items.Count - 1;
      }
      else
      {
        // Otherwise paging jumps to the oldest of the latest count items. For example, 5000
        // matches with count 50 starts at offset 4950.
        if (firstPass)
          view.Offset = Math.Max(0, firstPage.TotalCount - count);

        page = ItemSearch.SearchFolderItems(this, folderId, filters, view, null);
        first = 0;

        if (collected + page.Items.Count >= count)
        {
          // Trims the page so that collected reaches exactly count.
          last = count - collected - 1;
        }
        else if (!page.MoreAvailable)
        {
          last = page.Items.Count - 1;
        }
        else
        {
          // The final item is left out because it reappears as the first item of the next page.
          last = page.Items.Count - 2;
          continues = true;
        }
      }

      if (lastId != null && !Equals(page.Items.First().Id, lastId))
        throw new MailFolderChangedException();

      for (var i = first; i <= last; i++)
        found.Add((EmailMessage)page.Items[i]);

      collected += last - first + 1;
      hasMore = continues;
      if (hasMore)
      {
        view.Offset += pageSize;
        lastId = page.Items.Last().Id;
      }

      firstPass = false;
    }

    found.Reverse();
    return found.ToArray();
  }

  /// <summary>
  /// Any mode other than LastHours or AfterDateTime is cast to LastMessages, so any other mode
  /// fails with InvalidCastException.
  /// </summary>
  internal Item[] FindItems(Folder folder, MessagesFilter filter, EmailAttachmentsSimpleFilter attachmentsFilter,
    MessagesSearchMode mode, CancellationToken cancel)
  {
    var filters = BuildFilter(filter, attachmentsFilter);

    if (mode is MessagesSearchMode.LastHours lastHours)
      return FindItemsReceivedAfter(folder.Id, filters, MailUtilities.HoursAgo(lastHours.Item), cancel);

    if (mode is MessagesSearchMode.AfterDateTime afterDateTime)
      return FindItemsReceivedAfter(folder.Id, filters, afterDateTime.Item, cancel);

    var lastMessages = (MessagesSearchMode.LastMessages)mode;
    return FindLatestItems(folder.Id, filters, lastMessages.Item, cancel);
  }

  /// <summary>
  /// Seq.tryPick over the range 1..3 stops at the first attempt whose chooser yields Some. If none
  /// does, a generic Exception is thrown.
  /// </summary>
  internal TResult RetryUpToThreeTimes<TResult>(CancellationToken cancel, FSharpFunc<Unit, TResult> action)
  {
    var result = SeqModule.TryPick<int, TResult>(new ItemSearch.DeferredOption<TResult>(action),
      Operators.OperatorIntrinsics.RangeInt32(1, 1, 3));

    if (result != null)
      return result.Value;

    throw new Exception(StringLookup.LookupString(-1667696844));
  }

  bool IMessagesFinder<Folder, ItemId>.SupportAttachmentsFilter => true;

  /// <summary>
  /// Runs the search synchronously with no attachment condition and wraps the ids in an already
  /// completed task.
  /// </summary>
  System.Threading.Tasks.Task<ItemId[]> IMessagesFinder<Folder, ItemId>.FindMessages
    (Folder folder, MessagesFilter filter, MessagesSearchMode mode, CancellationToken cancel)
  {
    var items = FindItemsWithRetries(folder, filter, EmailAttachmentsSimpleFilter.Any, mode, cancel);
    if (items == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));

    var ids = new ItemId[items.Length];
    for (var i = 0; i < ids.Length; i++)
      ids[i] = items[i].Id;

    return System.Threading.Tasks.Task.FromResult(ids);
  }

  string IMessagesFinder<Folder, ItemId>.MessageIdToString(ItemId messageId)
  {
    return messageId.ToString();
  }

  DateTime IMessagesFinder<Folder, ItemId>.GetCurrentTime()
  {
    // Uses local time, not UTC.
    return DateTime.Now;
  }
}
