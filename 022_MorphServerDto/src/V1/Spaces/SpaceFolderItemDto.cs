/*
 * Mutable folder entry in a listing: name, modification time and hidden flag.
 */
using System;

namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceFolderItemDto
    {
        public SpaceFolderItemDto(string name, DateTime lastModified, bool isHidden)
        {
            this.Name = name;
            this.LastModified = lastModified;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// The parameterless constructor is for serializers; the properties are set afterwards.
        /// </summary>
        public SpaceFolderItemDto()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// Local date-time.
        /// </summary>
        /// <see cref="DateTimeOffset"/> >

        public DateTime LastModified { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Uses the round-trip "O" format for LastModified.
        /// </summary>
        public override string ToString()
        {
            return $"SpaceFolderItemDto({this.Name}, {this.LastModified:O}, {this.IsHidden})";
        }
    }
}
