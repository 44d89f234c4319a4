/*
 * Immutable quick-search result: the matching folders with their files, plus a flag for whether
 * more results exist.
 */
using System;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FilesQuickSearchResponseDto
    {
        public FoundSpaceFolderItemDto[] Values { get; }

        public bool HasMore { get; }

        public FilesQuickSearchResponseDto(FoundSpaceFolderItemDto[] values, bool hasMore)
        {
            // A null array throws, while an empty array is accepted.
            this.Values = values ?? throw new ArgumentNullException(nameof(values));
            this.HasMore = hasMore;
        }
    }
}
