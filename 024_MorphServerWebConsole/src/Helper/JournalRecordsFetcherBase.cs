using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Reads one page of journal records for a prepared query and works out the continuation tokens
    /// of the pages beside it. A page is shown newest first; its next page holds older records (read
    /// backward from its last record) and its previous page newer ones (read forward from its first).
    /// </summary>
    public abstract class JournalRecordsFetcherBase
    {
        private readonly IActionsJournalService _actionsJournalService;

        protected JournalRecordsFetcherBase(IActionsJournalService actionsJournalService)
        {
            _actionsJournalService = actionsJournalService;
        }

        protected sealed class NavigableRecords
        {
            public JournalEventFullRecord[] Values { get; init; } = Array.Empty<JournalEventFullRecord>();
            public string? NextPageContinuationToken { get; init; }
            public string? PreviousPageContinuationToken { get; init; }
        }

        protected async Task<NavigableRecords> FetchNavigableData(PreparedJournalQuery journalQuery, CancellationToken cancellationToken)
        {
            var paging = journalQuery.Paging;
            // The query builder asks for one record more than a page shows: that one tells whether
            // the records go on past the page in the direction read.
            var pageSize = Math.Max(0, paging.ItemsCount - 1);
            var records = await _actionsJournalService.GetEventsAsync(journalQuery.Filter, paging, cancellationToken);
            var readOnward = records.Length > pageSize;
            var page = records.Take(pageSize).ToArray();
            var readForward = paging.SortOrder == JournalSortOrder.Ascending;
            if (readForward)
            {
                Array.Reverse(page);
            }
            // Going backward from a token, newer records lie behind it; going forward, older ones.
            var cameFromToken = paging.ContinuationToken != null;
            var hasOlder = readForward ? cameFromToken : readOnward;
            var hasNewer = readForward ? readOnward : cameFromToken;
            return new NavigableRecords
            {
                Values = page,
                NextPageContinuationToken = hasOlder && page.Length > 0 ? NavigationContinuationTokenHelper.EncodeContinuationToken(page[^1].EventMetadata) : null,
                PreviousPageContinuationToken = hasNewer && page.Length > 0 ? NavigationContinuationTokenHelper.EncodeContinuationToken(page[0].EventMetadata) : null
            };
        }
    }
}
