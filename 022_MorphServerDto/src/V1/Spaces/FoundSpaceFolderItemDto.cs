/*
 * Immutable folder entry in a quick-search result holding the folder's matching files; the
 * constructor rejects a null name, path or files array.
 */
using System;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FoundSpaceFolderItemDto
    {
        public string Name { get; }

        /// <summary>
        /// Local date-time.
        /// </summary>
        public DateTime LastModified { get; }

        public string Path { get; }

        public FoundSpaceFileItemDto[] Files { get; }

        public bool IsHidden { get; }

        /// <summary>
        /// Name is checked first, then path, then files; an empty files array is allowed, and
        /// lastModified and isHidden are stored as given.
        /// </summary>
        public FoundSpaceFolderItemDto(string name, string path,
            DateTime lastModified, FoundSpaceFileItemDto[] files, bool isHidden)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.LastModified = lastModified;
            this.Path = path ?? throw new ArgumentNullException(nameof(path));
            this.Files = files ?? throw new ArgumentNullException(nameof(files));
            this.IsHidden = isHidden;
        }
    }
}
