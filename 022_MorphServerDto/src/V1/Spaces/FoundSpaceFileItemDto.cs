/*
 * Immutable file entry in a quick-search result, set only through its constructor: name,
 * extension, size, modification time, highlights and a hidden flag.
 */
using System;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FoundSpaceFileItemDto
    {
        public string Name { get; }

        /// <summary>
        /// File extension, eg '.txt' or ''.
        /// </summary>
        public string Extension { get; }

        public long FileSizeBytes { get; }

        /// <summary>
        /// Local date-time.
        /// </summary>
        public DateTime LastModified { get; }

        /// <summary>
        /// Serialized under the short key "hl" instead of the property name.
        /// </summary>
        [JsonProperty("hl")]
        public int[] Highlights { get; }

        public bool IsHidden { get; }

        public FoundSpaceFileItemDto(string name, string extension, long fileSizeBytes,
            DateTime lastModified, int[] highlights, bool isHidden)
        {
            // The null checks run in this order, so if both highlights and name are null, the
            // exception names highlights; an empty extension is accepted.
            this.Highlights = highlights ?? throw new ArgumentNullException(nameof(highlights));
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Extension = extension ?? throw new ArgumentNullException(nameof(extension));
            this.FileSizeBytes = fileSizeBytes;
            this.LastModified = lastModified;
            this.IsHidden = isHidden;
        }
    }
}
