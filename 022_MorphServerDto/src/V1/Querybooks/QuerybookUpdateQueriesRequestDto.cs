/*
 * Request updating a querybook's queries, with an optional expected update time and an Overwrite
 * flag that defaults to false.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookUpdateQueriesRequestDto
    {
        public DateTime? ExpectedUpdatedUtc { get; set; }

        public bool Overwrite { get; set; }

        public List<QuerybookQueryUpsertDto> Queries { get; set; } = new List<QuerybookQueryUpsertDto>();
    }
}
