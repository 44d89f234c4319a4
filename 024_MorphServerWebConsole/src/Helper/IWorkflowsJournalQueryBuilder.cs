/*
 * Adds a finished-workflows filter to the journal builder; Build then yields the prepared query.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Helper;

public interface IWorkflowsJournalQueryBuilder : IJournalQueryBuilder
{
    IJournalQueryBuilder WithFilter(FinishedWorkflowsFilter filter);
    
    PreparedJournalQuery Build();
}
