/*
 * Fetches one page of finished-workflow journal records and converts it into a
 * FinishedWorkflowsResponseDto, mirroring the user-actions fetcher.
 */
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Helper
{
    public sealed class WorkflowsJournalRecordsFetcher : JournalRecordsFetcherBase, IWorkflowsJournalRecordsFetcher
    {

        public WorkflowsJournalRecordsFetcher(IActionsJournalService actionsJournalService) : base(actionsJournalService)
        {}

        /// <summary>
        /// Runs the prepared query, such as one from WorkflowsJournalQueryBuilder.Build, through
        /// the base FetchNavigableData. It maps each record with
        /// FinishedWorkflowItemDtoBuilder.ToDto into an array and copies the next and previous
        /// continuation tokens unchanged, so the caller can page in either direction.
        /// </summary>
        public async Task<BaseContinuationResponseDto> FetchData(PreparedJournalQuery journalQuery, CancellationToken cancellationToken)
        {
            var recordsResult = await FetchNavigableData(journalQuery, cancellationToken);

            var response = new FinishedWorkflowsResponseDto
            {
                Values = recordsResult.Values.Select(FinishedWorkflowItemDtoBuilder.ToDto).ToArray(),
                NextPageContinuationToken = recordsResult.NextPageContinuationToken,
                PreviousPageContinuationToken = recordsResult.PreviousPageContinuationToken
            };

            return response;
        }
    }
}
