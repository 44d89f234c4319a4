/*
 * Fetches one page of user-action journal records and shapes it into a
 * JournalUserActionsResponseDto.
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
    public sealed class UserActionsJournalRecordsFetcher : JournalRecordsFetcherBase
    {
        public UserActionsJournalRecordsFetcher(IActionsJournalService actionsJournalService)  : base(actionsJournalService) 
        { 
        }
        
        /// <summary>
        /// Delegates the query and paging to the base FetchNavigableData. It then maps each record
        /// through JournalUserActionsItemDtoBuilder.ToDto into an array and passes the next and
        /// previous continuation tokens through unchanged. Callers see only the base response type,
        /// although the object returned is always the user-actions DTO.
        /// </summary>
        public async Task<BaseContinuationResponseDto> FetchData(PreparedJournalQuery journalQuery, CancellationToken cancellationToken)
        {
            var recordsResult = await FetchNavigableData(journalQuery, cancellationToken);

            var response = new JournalUserActionsResponseDto
            {
                Values = recordsResult.Values.Select(JournalUserActionsItemDtoBuilder.ToDto).ToArray(),
                NextPageContinuationToken = recordsResult.NextPageContinuationToken,
                PreviousPageContinuationToken = recordsResult.PreviousPageContinuationToken
            };

            return response;
        }

    }
}
