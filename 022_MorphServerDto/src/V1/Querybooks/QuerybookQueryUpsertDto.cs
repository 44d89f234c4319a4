/*
 * Query entry sent when updating a querybook's queries; unlike QuerybookQueryDto, its QueryId and
 * Name may be null and it has no OrderIndex.
 */
using System;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookQueryUpsertDto
    {
        public Guid? QueryId { get; set; }

        public string? Name { get; set; }

        public string SqlText { get; set; } = null!;

        public bool AutoRun { get; set; }

        public string? Prompt { get; set; }

        public string? SelectedTable { get; set; }
    }
}
