/*
 * Turns a MessagesFilter into an IMAP search query and runs message lookups in an IMAP folder as
 * tasks, keyed by UniqueId. Each lookup builds a function object from ImapQueryFactory, gives it
 * the folder, filters, mode and token, and runs it through TplPrimitives.runAsTask. The explicit
 * IMessagesFinder members pass their calls on to the public and internal methods.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;


namespace Morph.Engine.Email.Imap
{
    [Serializable]
    public partial class ImapMessagesFinder : IMessagesFinder<ImapFolder, UniqueId>
    {
        internal static SearchQuery BuildSearchQuery(MessagesFilter filters)
        {
            // IsSeen is checked before IsNotSeen, so if both are set the query asks for seen
            // messages; if neither is set the search starts from all messages.
            SearchQuery baseQuery = (filters.SeenFilter.IsSeen ? SearchQuery.Seen : 
                (filters.SeenFilter.IsNotSeen ? SearchQuery.NotSeen : SearchQuery.All));
            // The function that ApplyIf returns is invoked on the seen-based query, and its result
            // feeds the subject step below. This builds the query in a fixed order: seen state,
            // then sender, then subject.
            var q2 = ImapQueryFactory.ApplyIf(filters.FromFilter != null, new ImapQueryFactory.FromSearchFunc(filters)).Invoke(baseQuery);
            return ImapQueryFactory.ApplyIf(filters.SubjectFilter != null, new ImapQueryFactory.SubjectSearchFunc(filters)).Invoke(q2);
        }

        internal Task<IMessageSummary[]> FindMessagesAsync(ImapFolder folder, MessagesFilter filters, 
            MessagesSearchMode mode,  CancellationToken token)
        {
            return TplPrimitives.runAsTask<IMessageSummary[]>(
                new ImapQueryFactory.SearchMessagesFunc(folder, filters, mode, token));
        }

        public Task<UniqueId[]> FindMessagesInternal(ImapFolder folder, MessagesFilter filters, 
            MessagesSearchMode mode, CancellationToken token)
        {
            // Unlike SearchMessagesFunc, this function and the dated one are given this finder
            // instance along with the call arguments.
            return TplPrimitives.runAsTask<UniqueId[]>(
                new ImapQueryFactory.FindMessagesFunc(this, folder, filters, mode, token));
        }

        internal Task<Tuple<UniqueId, DateTime>[]> FindMessagesWithReceivedDateAsync(ImapFolder folder, 
            MessagesFilter filters, AttachmentsFilter attachmentsFilter, IMessageFetcher<UniqueId> fetcher, 
            MessagesSearchMode mode, CancellationToken token)
        {
            return TplPrimitives.runAsTask<Tuple<UniqueId, DateTime>[]>(
                new ImapQueryFactory.FindDatedMessagesFunc(this, folder, filters, attachmentsFilter, fetcher, mode, token));
        }

        #region IMessagesFinder<ImapFolder, UniqueId>

        bool IMessagesFinder<ImapFolder, UniqueId>.SupportAttachmentsFilter
        {
            // Callers are told attachment filters are unsupported, though the dated search still
            // takes one and passes it on.
            get { return false; }
        }

        Task<UniqueId[]> IMessagesFinder<ImapFolder, UniqueId>.FindMessages(ImapFolder folder, MessagesFilter filters, 
            MessagesSearchMode mode, CancellationToken token)
        {
            return FindMessagesInternal(folder, filters, mode, token);
        }

        Task<Tuple<UniqueId, DateTime>[]> IMessagesFinder<ImapFolder, UniqueId>.FindMessagesWithReceivedDate(ImapFolder folder, 
            MessagesFilter filters, AttachmentsFilter attachmentsFilter, IMessageFetcher<UniqueId> fetcher, 
            MessagesSearchMode mode, CancellationToken token)
        {
            return FindMessagesWithReceivedDateAsync(folder, filters, attachmentsFilter, fetcher, mode, token);
        }

        string IMessagesFinder<ImapFolder, UniqueId>.MessageIdToString(UniqueId messageId)
        {
            // Validity and Id are written with the invariant culture so the key does not change
            // with the locale. For example, validity 5 and id 42 give "5", then the looked-up
            // separator, then "42".
            return messageId.Validity.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667703247) + 
                messageId.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        System.DateTime IMessagesFinder<ImapFolder, UniqueId>.GetCurrentTime()
        {
            // Returns local time, not UTC.
            return System.DateTime.Now;
        }

        #endregion
    }
}
