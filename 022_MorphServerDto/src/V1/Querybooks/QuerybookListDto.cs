/*
 * List result pairing Values with TotalItemsCount and HasMore; nothing here keeps those two in
 * step with Values.Count.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookListDto
    {
        public int TotalItemsCount { get; set; }

        public bool HasMore { get; set; }

        public List<QuerybookListItemDto> Values { get; set; } = new List<QuerybookListItemDto>();
    }
}
