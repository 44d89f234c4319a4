/*
 * Full querybook: identity, connector, type, last-update information and its queries.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = null!;

        public string ConnectorName { get; set; } = null!;

        public QuerybookTypeDto Type { get; set; }

        public DateTime? UpdatedUtc { get; set; }

        public string? LastEditedBy { get; set; }

        /// <summary>
        /// Starts empty, so a querybook with no queries serializes as an empty list rather than
        /// null.
        /// </summary>
        public List<QuerybookQueryDto> Queries { get; set; } = new List<QuerybookQueryDto>();
    }
}
