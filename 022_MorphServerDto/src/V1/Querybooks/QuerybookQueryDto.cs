/*
 * One saved query in a querybook: id, name, position, SQL text, auto-run flag and optional prompt
 * and selected table.
 */
using System;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookQueryDto
    {
        public Guid QueryId { get; set; }

        public string Name { get; set; } = null!;

        public int OrderIndex { get; set; }

        public string SqlText { get; set; } = null!;

        public bool AutoRun { get; set; }

        public string? Prompt { get; set; }

        public string? SelectedTable { get; set; }
    }
}
