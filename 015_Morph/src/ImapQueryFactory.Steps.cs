// The search steps of the IMAP message finder (Morph/Engine/Email/Imap/ImapMessagesFinder.cs) that
// ImapQueryFactory.cs names but the tree never had: the sender and subject query parts, the search and
// its narrowing by the search mode, and the finder's id and id-with-date results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using Microsoft.FSharp.Core;
using Morph.Engine.Email;
using Morph.Engine.Email.Imap;
using Ply;

internal static partial class ImapQueryFactory
{
    /// <summary>
    /// Runs the search and fetches the found messages' UIDs and delivery dates, then keeps those the
    /// search mode asks for: the Limit latest, or those delivered within the last hours, or after the
    /// cutoff (the search itself reaches 48 hours further back, see FetchMessages).
    /// </summary>
    internal static Ply<IMessageSummary[]> FetchMatchingMessages(ImapFolder folder, MessagesSearchMode searchMode, SearchQuery searchQuery, CancellationToken cancellationToken)
    {
        TaskAwaiter<IMessageSummary[]> awaiter = SearchAndFetchAsync(folder, searchMode, searchQuery, cancellationToken).GetAwaiter();
        return TplPrimitives.Binder<IMessageSummary[]>.Await<TaskAwaiter<IMessageSummary[]>, IMessageSummary[]>(ref awaiter, new AwaitResult<IMessageSummary[]>(awaiter));
    }

    private static async Task<IMessageSummary[]> SearchAndFetchAsync(ImapFolder folder, MessagesSearchMode searchMode, SearchQuery searchQuery, CancellationToken cancellationToken)
    {
        IList<UniqueId> uids = await folder.SearchAsync(searchQuery, cancellationToken);
        if (uids.Count == 0)
        {
            return Array.Empty<IMessageSummary>();
        }
        IList<IMessageSummary> summaries = await folder.FetchAsync(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate, cancellationToken);
        IEnumerable<IMessageSummary> dated = summaries.Where(s => s.InternalDate.HasValue).OrderBy(s => s.InternalDate.Value);
        switch (searchMode)
        {
            case MessagesSearchMode.LastMessages lastMessages:
                int limit = Math.Max(lastMessages.Item, 0);
                return dated.Skip(Math.Max(dated.Count() - limit, 0)).ToArray();
            case MessagesSearchMode.LastHours lastHours:
                if (lastHours.Hours <= 0)
                {
                    return dated.ToArray();
                }
                DateTime since = DateTime.Now.AddHours(-lastHours.Hours);
                return dated.Where(s => s.InternalDate.Value.LocalDateTime >= since).ToArray();
            case MessagesSearchMode.AfterDateTime afterDateTime:
                DateTime cutoff = afterDateTime.Cutoff;
                return dated.Where(s => s.InternalDate.Value.LocalDateTime > cutoff).ToArray();
            default:
                return dated.ToArray();
        }
    }

    [Serializable]
    internal sealed class AwaitResult<T> : FSharpFunc<Unit, Ply<T>>
    {
        public TaskAwaiter<T> Awaiter;

        internal AwaitResult(TaskAwaiter<T> awaiter)
        {
            Awaiter = awaiter;
        }

        public override Ply<T> Invoke(Unit unit)
        {
            return new Ply<T>(Awaiter.GetResult());
        }
    }

    /// <summary>Messages whose From contains the filter's text.</summary>
    [Serializable]
    internal sealed class FromSearchFunc : FSharpFunc<Unit, SearchQuery>
    {
        public MessagesFilter Filters;

        internal FromSearchFunc(MessagesFilter filters)
        {
            Filters = filters;
        }

        public override SearchQuery Invoke(Unit unit)
        {
            return SearchQuery.FromContains(Filters.FromFilter.Value);
        }
    }

    /// <summary>Messages whose Subject contains the filter's text.</summary>
    [Serializable]
    internal sealed class SubjectSearchFunc : FSharpFunc<Unit, SearchQuery>
    {
        public MessagesFilter Filters;

        internal SubjectSearchFunc(MessagesFilter filters)
        {
            Filters = filters;
        }

        public override SearchQuery Invoke(Unit unit)
        {
            return SearchQuery.SubjectContains(Filters.SubjectFilter.Value);
        }
    }

    [Serializable]
    internal sealed class SearchMessagesFunc : FSharpFunc<Unit, Ply<IMessageSummary[]>>
    {
        public ImapFolder Folder;
        public MessagesFilter Filters;
        public MessagesSearchMode Mode;
        public CancellationToken Token;

        internal SearchMessagesFunc(ImapFolder folder, MessagesFilter filters, MessagesSearchMode mode, CancellationToken token)
        {
            Folder = folder;
            Filters = filters;
            Mode = mode;
            Token = token;
        }

        public override Ply<IMessageSummary[]> Invoke(Unit unit)
        {
            return FetchMessages(Folder, Filters, Mode, Token);
        }
    }

    /// <summary>The UIDs of the found messages.</summary>
    [Serializable]
    internal sealed class FindMessagesFunc : FSharpFunc<Unit, Ply<UniqueId[]>>
    {
        public ImapMessagesFinder Finder;
        public ImapFolder Folder;
        public MessagesFilter Filters;
        public MessagesSearchMode Mode;
        public CancellationToken Token;

        internal FindMessagesFunc(ImapMessagesFinder finder, ImapFolder folder, MessagesFilter filters, MessagesSearchMode mode, CancellationToken token)
        {
            Finder = finder;
            Folder = folder;
            Filters = filters;
            Mode = mode;
            Token = token;
        }

        public override Ply<UniqueId[]> Invoke(Unit unit)
        {
            TaskAwaiter<IMessageSummary[]> awaiter = Finder.FindMessagesAsync(Folder, Filters, Mode, Token).GetAwaiter();
            return TplPrimitives.Binder<UniqueId[]>.Await<TaskAwaiter<IMessageSummary[]>, IMessageSummary[]>(ref awaiter, new ToUniqueIdsStep(awaiter));
        }
    }

    [Serializable]
    internal sealed class ToUniqueIdsStep : FSharpFunc<Unit, Ply<UniqueId[]>>
    {
        public TaskAwaiter<IMessageSummary[]> Awaiter;

        internal ToUniqueIdsStep(TaskAwaiter<IMessageSummary[]> awaiter)
        {
            Awaiter = awaiter;
        }

        public override Ply<UniqueId[]> Invoke(Unit unit)
        {
            return ToUniqueIds(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// The UIDs of the found messages with their delivery dates. This finder applies no attachments
    /// filter (SupportAttachmentsFilter is false), so attachmentsFilter and fetcher are kept unused.
    /// </summary>
    [Serializable]
    internal sealed class FindDatedMessagesFunc : FSharpFunc<Unit, Ply<Tuple<UniqueId, DateTime>[]>>
    {
        public ImapMessagesFinder Finder;
        public ImapFolder Folder;
        public MessagesFilter Filters;
        public AttachmentsFilter AttachmentsFilter;
        public IMessageFetcher<UniqueId> Fetcher;
        public MessagesSearchMode Mode;
        public CancellationToken Token;

        internal FindDatedMessagesFunc(ImapMessagesFinder finder, ImapFolder folder, MessagesFilter filters, AttachmentsFilter attachmentsFilter, IMessageFetcher<UniqueId> fetcher, MessagesSearchMode mode, CancellationToken token)
        {
            Finder = finder;
            Folder = folder;
            Filters = filters;
            AttachmentsFilter = attachmentsFilter;
            Fetcher = fetcher;
            Mode = mode;
            Token = token;
        }

        public override Ply<Tuple<UniqueId, DateTime>[]> Invoke(Unit unit)
        {
            TaskAwaiter<IMessageSummary[]> awaiter = Finder.FindMessagesAsync(Folder, Filters, Mode, Token).GetAwaiter();
            return TplPrimitives.Binder<Tuple<UniqueId, DateTime>[]>.Await<TaskAwaiter<IMessageSummary[]>, IMessageSummary[]>(ref awaiter, new ToUniqueIdDatesStep(awaiter));
        }
    }

    [Serializable]
    internal sealed class ToUniqueIdDatesStep : FSharpFunc<Unit, Ply<Tuple<UniqueId, DateTime>[]>>
    {
        public TaskAwaiter<IMessageSummary[]> Awaiter;

        internal ToUniqueIdDatesStep(TaskAwaiter<IMessageSummary[]> awaiter)
        {
            Awaiter = awaiter;
        }

        public override Ply<Tuple<UniqueId, DateTime>[]> Invoke(Unit unit)
        {
            return ToUniqueIdDates(Awaiter.GetResult());
        }
    }
}
