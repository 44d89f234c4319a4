/*
 * Summary row for a querybook in a list; it mirrors QuerybookDto but carries QueryCount instead of
 * the queries themselves.
 */
using System;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookListItemDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = null!;

        public string ConnectorName { get; set; } = null!;

        public QuerybookTypeDto Type { get; set; }

        public int QueryCount { get; set; }

        public DateTime? UpdatedUtc { get; set; }

        public string? LastEditedBy { get; set; }
    }
}
