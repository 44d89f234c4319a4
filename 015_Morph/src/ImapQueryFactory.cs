/*
 * Builds IMAP search queries for an opened folder and turns the message summaries it finds into
 * arrays of ids. FetchMessages starts from the query built from the messages filter, narrows it by
 * delivery date according to the search mode, and hands the result to FetchMatchingMessages. The
 * two conversion helpers return already completed Ply values. ApplyIf builds a reusable step that
 * adds a query only when a condition holds.
 */
using System;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;

using Ply;
using Microsoft.FSharp.Core;

using Morph.Engine.Email;
using Morph.Engine.Email.Imap;

/// <summary>
/// Search query helpers for IMAP folders
/// </summary>
internal static partial class ImapQueryFactory
{
    /// <summary>
    /// Adds the query produced by f to the given query when condition holds
    /// </summary>
    internal static FSharpFunc<MailKit.Search.SearchQuery, MailKit.Search.SearchQuery> ApplyIf(
      bool condition, FSharpFunc<Unit, MailKit.Search.SearchQuery> f)
    {
        // The condition is fixed when the function is created, but f is invoked again on every
        // application, with null as the unit argument.
        return FSharpFunc<MailKit.Search.SearchQuery, MailKit.Search.SearchQuery>.FromConverter(_ =>
        {
            if (condition)
                return MailKit.Search.SearchQuery.And(_, f.Invoke(null));
            // When the condition is false, the input query passes through unchanged.
            return _;
        });
    }

    /// <summary>
    /// fetchMessages
    /// </summary>
    internal static Ply<IMessageSummary[]> FetchMessages(MailKit.Net.Imap.ImapFolder folder,
      MessagesFilter messagesFilter, MessagesSearchMode searchMode, System.Threading.CancellationToken cancellationToken)
    {
        // The caller must open the folder before searching.
        if (!folder.IsOpen)
        {
            throw new Exception("Internal error. Unable to lookup messages on unopened folder.");
        }

        MailKit.Search.SearchQuery searchQuery = ImapMessagesFinder.BuildSearchQuery(messagesFilter);

        MailKit.Search.SearchQuery filterByResultedDate;
        // Any other search mode adds no date filter and keeps the filter's query as it is.
        switch (searchMode)
        {
            case MessagesSearchMode.LastHours lastHours:
                var hours = lastHours.Hours;
                // Zero or negative hours skip the date filter, so the search is not limited in
                // time.
                if (hours > 0)
                {
                    filterByResultedDate = MailKit.Search.SearchQuery.DeliveredAfter(MailUtilities.HoursAgoWithOverlap(hours));
                    searchQuery = searchQuery.And(filterByResultedDate);
                }
                break;
            case MessagesSearchMode.AfterDateTime afterDateTime:
                var dateTime = afterDateTime.Cutoff;
                // The filter reaches 48 hours before the cutoff. For example, a cutoff at noon on
                // day 5 searches from noon on day 3.
                filterByResultedDate = MailKit.Search.SearchQuery.DeliveredAfter(dateTime.AddHours(-48));
                searchQuery = searchQuery.And(filterByResultedDate);
                break;
        }

        return FetchMatchingMessages(folder, searchMode, searchQuery, cancellationToken);
    }

    /// <summary>
    /// Collects the unique ids of the messages
    /// </summary>
    internal static Ply<UniqueId[]> ToUniqueIds(MailKit.IMessageSummary[] msgs)
    {
        if (msgs == null)
            throw new ArgumentNullException("msgs");

        // Ids keep the order of msgs, and an empty input gives an empty array.
        UniqueId[] ids = new UniqueId[msgs.Length];

        for (int itr = 0; itr < ids.Length; itr++)
            ids[itr] = msgs[itr].UniqueId;

        return Ply.TplPrimitives.ret(ids);
    }

    /// <summary>
    /// Collects the unique ids of the messages with their internal dates
    /// </summary>
    internal static Ply<Tuple<UniqueId, DateTime>[]> ToUniqueIdDates(
      MailKit.IMessageSummary[] msgs)
    {
        if (msgs == null)
            throw new ArgumentNullException("msgs");

        Tuple<UniqueId, DateTime>[] tuples = new Tuple<UniqueId, DateTime>[msgs.Length];

        for (int itr = 0; itr < tuples.Length; itr++)
            tuples[itr] = new Tuple<UniqueId, DateTime>(msgs[itr].UniqueId, msgs[itr].InternalDate.Value.LocalDateTime);

        return Ply.TplPrimitives.ret(tuples);
    }
}
