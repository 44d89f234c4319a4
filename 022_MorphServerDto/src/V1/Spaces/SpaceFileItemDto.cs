/*
 * Mutable file entry in a folder listing: name, extension, size, modification time, an optional
 * timestamp and a hidden flag.
 */
using System;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceFileItemDto
    {
        /// <summary>
        /// The parameterless constructor lets serializers create the object and fill its properties
        /// afterwards.
        /// </summary>
        public SpaceFileItemDto()
        {

        }

        /// <summary>
        /// Stores every argument as given without checks, so a null name or extension is kept.
        /// </summary>
        public SpaceFileItemDto(string name, string extension, long fileSizeBytes,
            DateTime lastModified, long? lastModifiedTimestamp, bool isHidden)
        {
            this.Name = name;
            this.Extension = extension;
            this.FileSizeBytes = fileSizeBytes;
            this.LastModified = lastModified;
            this.LastModifiedTimestamp = lastModifiedTimestamp;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// File name without extension.
        /// </summary>
        public string Name { get; set; }

        public string Extension { get; set; }

        public long FileSizeBytes { get; set; }

        /// <summary>
        /// Local date-time.
        /// </summary>
        /// <see cref="DateTimeOffset"/> >
        public DateTime LastModified { get; set; }

        public long? LastModifiedTimestamp { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Formats LastModified with the round-trip "O" pattern so its kind and fractional seconds
        /// stay visible; a null timestamp prints as nothing between its commas.
        /// </summary>
        public override string ToString()
        {
            return $"SpaceFileItemDto({this.Name}, {this.Extension}, {this.FileSizeBytes}, {this.LastModified:O}, {this.LastModifiedTimestamp}, {this.IsHidden})";
        }
    }
}
