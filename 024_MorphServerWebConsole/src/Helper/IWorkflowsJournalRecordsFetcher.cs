/*
 * Runs a prepared journal query and returns one continuation-style response page, honouring
 * cancellation.
 */
using Morph.Server.Dto.V1.Journal;

namespace Morph.Server.WebConsole.Helper;

public interface IWorkflowsJournalRecordsFetcher
{
    Task<BaseContinuationResponseDto> FetchData(PreparedJournalQuery journalQuery, CancellationToken cancellationToken);
}
