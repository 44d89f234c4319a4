/*
 * Request to run a saved query by id with an optional row limit.
 */
using System;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookRunSavedQueryRequestDto
    {
        public Guid QueryId { get; set; }

        public int? MaxRows { get; set; }
    }
}
