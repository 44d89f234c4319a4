using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Collects a user-actions filter plus the paging state kept by the base builder, then yields
    /// one prepared query.
    /// </summary>
    public sealed class UserActionsJournalQueryBuilder : JournalQueryBuilder
    {
        private UserActionsFilter? _userActionsFilter;

        public IJournalQueryBuilder WithFilter(UserActionsFilter filter)
        {
            _userActionsFilter = filter ?? throw new ArgumentNullException(nameof(filter));
            return this;
        }

        public PreparedJournalQuery Build()
        {
            IJournallerEventsFilter query = JournalFiltersMappers.mapUserActionsFilter(_userActionsFilter);

            var paging = parsePaging(_parsedContinuationToken, _directionDto, _itemsCount);

            return new PreparedJournalQuery(query, paging, _continuationToken, _directionDto);
        }
    }
}
