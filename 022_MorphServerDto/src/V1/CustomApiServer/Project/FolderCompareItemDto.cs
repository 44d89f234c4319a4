using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents a file with its difference type.
    /// </summary>
    public sealed class FolderCompareItemDto
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderCompareItemDto" /> class.
        /// </summary>
        public FolderCompareItemDto([JsonProperty("path")] string relativePath, [JsonProperty("diff")] DifferenceTypeDto differenceType)
        {
            // Null is rejected, while an empty path is accepted.
            RelativePath = relativePath ?? throw new ArgumentNullException(nameof(relativePath));
            DifferenceType = differenceType;
        }

        /// <summary>
        /// Gets or sets a relative path from workspace root.
        /// </summary>
        [JsonProperty("path")]
        public string RelativePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file belongs to one or another or both environments and its state.
        /// </summary>
        [JsonProperty("diff")]
        public DifferenceTypeDto DifferenceType { get; set; }
    }
}
