/*
 * Builds a prepared journal query for finished workflows. It combines the filter set through
 * WithFilter with the paging state held in the JournalQueryBuilder base, and WithFilter is meant
 * to be called before Build.
 */
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.WebConsole.Helper
{
    public sealed class WorkflowsJournalQueryBuilder : JournalQueryBuilder, IWorkflowsJournalQueryBuilder
    {
        private FinishedWorkflowsFilter? _finishedWorkflowsFilter;

        /// <summary>
        /// Rejects null and returns the builder for chaining. Calling it again replaces the earlier
        /// filter.
        /// </summary>
        public IJournalQueryBuilder WithFilter(FinishedWorkflowsFilter filter)
        {
            _finishedWorkflowsFilter = filter ?? throw new ArgumentNullException(nameof(filter));
            return this;
        }

        public PreparedJournalQuery Build()
        {
            IJournallerEventsFilter query = JournalFiltersMappers.mapFinishedWorkflowsFilter(_finishedWorkflowsFilter);

            // Paging is derived from the base class's parsed continuation token, direction and
            // item count. The raw token and direction are also kept on the prepared query.
            var paging = parsePaging(_parsedContinuationToken, _directionDto, _itemsCount);

            var queryObject = new PreparedJournalQuery(query, paging, _continuationToken, _directionDto);

            return queryObject;
        }

    }
}
